// Stand-in for Civil 3D's ProxyDllTemplate.tpl. The real proxy runs the subassembly's workflow in the
// Subassembly Composer runtime; this one writes each call's name and the three filled-in names.
using System;
namespace Autodesk.SubassemblyComposer.CivilRuntime
{
  public class %SubassemblyClassName_Proxy%
  {
    public void Draw()
    {
      Console.WriteLine("Draw %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
    }
    public void GetLogicalNames()
    {
      Console.WriteLine("GetLogicalNames %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
    }
    public void GetInputParameters()
    {
      Console.WriteLine("GetInputParameters %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
    }
    public void GetOutputParameters()
    {
      Console.WriteLine("GetOutputParameters %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
    }
  }
}
