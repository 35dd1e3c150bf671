using System;
using System.Reflection;
namespace Example
{
  // Does Civil 3D's part: creates the subassembly's class and calls each method named on the command line.
  internal class Program
  {
    private static void Main(string[] args)
    {
      // Passing true makes a missing type throw here instead of failing later on a null.
      Type subassemblyType = Assembly.Load("CH_DE_Variable_Schicht_V2020").GetType("Subassembly.CH_DE_Variable_Schicht_V2020", true);
      object subassembly = Activator.CreateInstance(subassemblyType);
      // Methods run in argument order; with none, only the instance is created.
      foreach (string methodName in args)
        subassemblyType.GetMethod(methodName).Invoke(subassembly, null);
    }
  }
}
