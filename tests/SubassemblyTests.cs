/*
 * Runs Example.exe under mono in a fresh temporary folder holding the host, the subassembly DLL
 * and a proxy template, then checks the combined output and exit code. The tests cover a first run
 * that produces the proxy DLL and prints one line per called method, a proxy rebuilt only when the
 * template's write time is later than its own, and a template that fails to compile.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;
namespace Tests
{
  // Each test lays out a host folder of its own, as the static constructor runs once a process.
  public class SubassemblyTests
  {
    private const string ProxyDll = "3ebc2743f1734dc0bacfc1b3fe8e5d5d_Proxy.dll";
    /// <summary>
    /// Every expected output line ends with this after the method name, and the leading space is
    /// the separator.
    /// </summary>
    private const string FilledInNames = " CH_DE_Variable_Schicht_V2020 3ebc2743f1734dc0bacfc1b3fe8e5d5d 13.0.613.0";
    private static readonly string StubTemplate = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProxyDllTemplate.tpl"));

    private static string HostFolder(string template)
    {
      // A GUID-named folder keeps one test's proxy DLL and template from affecting another.
      string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
      Directory.CreateDirectory(folder);
      foreach (string file in new[] { "Example.exe", "CH_DE_Variable_Schicht_V2020.dll" })
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, file));
      File.WriteAllText(Path.Combine(folder, "ProxyDllTemplate.tpl"), template);
      return folder;
    }

    private static string RunExample(string folder, string calls, int exitCode)
    {
      // Stream redirection needs UseShellExecute off.
      ProcessStartInfo start = new ProcessStartInfo("mono", "Example.exe " + calls) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
      using (Process run = Process.Start(start))
      {
        string output = run.StandardOutput.ReadToEnd() + run.StandardError.ReadToEnd();
        run.WaitForExit();
        // On a wrong exit code, the failure message shows the whole output.
        Assert.True(exitCode == run.ExitCode, output);
        // Dropping carriage returns lets expectations use plain newlines.
        return output.Replace("\r", "");
      }
    }

    [Fact]
    public void FirstLoadCompilesTheProxyAndHandsOnEachCall()
    {
      string folder = HostFolder(StubTemplate);
      string output = RunExample(folder, "GetLogicalNames GetInputParameters GetOutputParameters Draw", 0);
      Assert.True(File.Exists(Path.Combine(folder, ProxyDll)));
      Assert.Equal("GetLogicalNames" + FilledInNames + "\nGetInputParameters" + FilledInNames + "\nGetOutputParameters" + FilledInNames + "\nDraw" + FilledInNames + "\n", output);
    }

    [Fact]
    public void TheProxyIsKeptUntilTheTemplateIsNewer()
    {
      string folder = HostFolder(StubTemplate);
      // A run with no method names still leaves the proxy DLL, whose write time the next steps
      // compare against.
      RunExample(folder, "", 0);
      string proxyDll = Path.Combine(folder, ProxyDll), template = Path.Combine(folder, "ProxyDllTemplate.tpl");
      File.WriteAllText(template, StubTemplate.Replace("(\"Draw ", "(\"Edited "));
      // Dating the edited template a minute before the proxy keeps the old proxy, so Draw still
      // prints "Draw".
      File.SetLastWriteTime(template, File.GetLastWriteTime(proxyDll).AddMinutes(-1));
      Assert.Equal("Draw" + FilledInNames + "\n", RunExample(folder, "Draw", 0));
      // Once the template is newer, the proxy is rebuilt and prints "Edited".
      File.SetLastWriteTime(template, File.GetLastWriteTime(proxyDll).AddMinutes(1));
      Assert.Equal("Edited" + FilledInNames + "\n", RunExample(folder, "Draw", 0));
      File.Delete(template);
      Assert.Equal("Edited" + FilledInNames + "\n", RunExample(folder, "Draw", 0));
    }

    [Fact]
    public void ATemplateThatDoesNotCompileIsReported()
    {
      // Invalid source must end the run with exit code 1.
      Assert.Contains("Failed to compile assembly from source!", RunExample(HostFolder("not C#"), "Draw", 1));
    }
  }
}
