/*
 * Builds a proxy assembly at run time from a text template beside the application executable,
 * writes it next to the executing assembly, loads it, and forwards four parameterless calls to one
 * instance of a type from it through reflection. The static constructor decides whether to
 * compile: when the DLL is missing, or when the template is newer than it. It then calls
 * InitializeMethods, which caches the MethodInfo objects and the instance in static fields shared
 * by every object of this class. The runtime runs the static constructor before any public method,
 * so the forwarding calls find these fields already filled.
 */
using System;
using System.IO;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.CSharp;
namespace Subassembly
{
  internal class CH_DE_Variable_Schicht_V2020
  {
    /// <summary>
    /// Single proxy instance shared by all objects of this class; every forwarding method invokes
    /// its cached MethodInfo on it.
    /// </summary>
    private static object _subassemblyProxy = null;
    private static MethodInfo _DrawMethod = null;
    private static MethodInfo _GetLogicalNamesMethod = null;
    private static MethodInfo _GetInputParametersMethod = null;
    private static MethodInfo _GetOutputParametersMethod = null;
  
    static CH_DE_Variable_Schicht_V2020()
    {
      string compiledAssemblyFileDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      string compiledAssemblyFile = Path.Combine(compiledAssemblyFileDirectory, "3ebc2743f1734dc0bacfc1b3fe8e5d5d_Proxy.dll");
      string proxyDllTemplateFileDirectory = Path.GetDirectoryName(Application.ExecutablePath);
      string proxyDllTemplateFile = Path.Combine(proxyDllTemplateFileDirectory, "ProxyDllTemplate.tpl");
      bool needsRecompile = false;
      // A missing DLL forces a compile; a present DLL is rebuilt only if the template also exists
      // and is newer; a present DLL without a template is loaded as it stands.
      if(false == File.Exists(compiledAssemblyFile))
      {
        needsRecompile = true;
      }
      else
      {
        if(File.Exists(proxyDllTemplateFile))
        {
          DateTime assemblyFileTimeStamp = File.GetLastWriteTime(compiledAssemblyFile);
          DateTime proxyDllTemplateFileTimeStamp = File.GetLastWriteTime(proxyDllTemplateFile);
          // Example: a DLL written before the template's last edit compares as earlier, so the
          // proxy is compiled again from the edited template.
          if(assemblyFileTimeStamp < proxyDllTemplateFileTimeStamp)
          {
            needsRecompile = true;
          }
        }
        else
        {
          InitializeMethods(compiledAssemblyFile);
          return;
        }
      }
      if(needsRecompile)
      {
        string proxyDllTemplate = File.ReadAllText(proxyDllTemplateFile);
        // Only these three placeholders are replaced: the class name, the DLL base name and the
        // version text.
        string codesToCompile = proxyDllTemplate.Replace("%SubassemblyClassName_Proxy%", "CH_DE_Variable_Schicht_V2020");
        codesToCompile = codesToCompile.Replace("%XamlFileName_Proxy%", "3ebc2743f1734dc0bacfc1b3fe8e5d5d");
        codesToCompile = codesToCompile.Replace("%Version_Proxy%", "13.0.613.0");
        string systemWindowsFormsDll = "System.Windows.Forms.dll";
        string microsoftCSharpDll = "Microsoft.CSharp.dll";
        string systemDll = "System.dll";
        string[] assembliesReferenced = new string[3] { systemWindowsFormsDll, microsoftCSharpDll, systemDll };
        // The old DLL is removed first so the compiler can write a fresh file at the same path.
        if (File.Exists(compiledAssemblyFile))
          File.Delete(compiledAssemblyFile);
        CompileCodes(codesToCompile, assembliesReferenced, compiledAssemblyFile);
      }
      InitializeMethods(compiledAssemblyFile);
    }

    private static void InitializeMethods(string dllFile)
    {
      try
      {
        // The true argument to GetType throws if the type is absent; any failure here is caught
        // and ignored, so fields assigned before it keep their values and later ones stay null.
        Assembly assembly = Assembly.LoadFrom(dllFile);
        Type proxyType = assembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.CH_DE_Variable_Schicht_V2020", true);
        _DrawMethod = proxyType.GetMethod("Draw");
        _GetLogicalNamesMethod = proxyType.GetMethod("GetLogicalNames");
        _GetInputParametersMethod = proxyType.GetMethod("GetInputParameters");
        _GetOutputParametersMethod = proxyType.GetMethod("GetOutputParameters");        
        _subassemblyProxy = Activator.CreateInstance(proxyType);
      }
      catch(Exception)
      {
      }
    }
    private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
    {
      // The third constructor argument asks the compiler to include debug information.
      System.CodeDom.Compiler.CompilerParameters cp = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
      cp.GenerateExecutable = false;
      using(CSharpCodeProvider provider = new CSharpCodeProvider())
      {
        CompilerResults cr = provider.CompileAssemblyFromSource(cp, sourceCodes);
        // Every compiler error is joined into one message; the thrown exception leaves the static
        // constructor, and the runtime wraps it in a TypeInitializationException.
        if (cr.Errors.HasErrors)
        {
          string errors = string.Empty;
          foreach (CompilerError error in cr.Errors)
            errors += Environment.NewLine + error.ToString();
          throw new ApplicationException("Failed to compile assembly from source!" + errors);
        }
      }
    }
    public void Draw()
    {
      // A null argument list fits the parameterless proxy method; an exception inside it arrives
      // wrapped in a TargetInvocationException.
      _DrawMethod.Invoke(_subassemblyProxy, null);
    }
    public void GetLogicalNames()
    {
      _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
    }
    public void GetOutputParameters()
    {
      _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
    }
    public void GetInputParameters()
    {
      _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
    }
  }
}
