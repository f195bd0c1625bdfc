/*
 * Starts the given executable with no window, redirected output and Module.localPath's directory
 * as the working directory, then disposes the handle without waiting for it to exit.
 */
using System.Diagnostics;
using System.IO;

public class RunExApp {
  public RunExApp(string exepath){
    ProcessStartInfo ProcessInfo = new ProcessStartInfo(exepath);
    ProcessInfo.WorkingDirectory = Path.GetDirectoryName(Module.localPath);
    ProcessInfo.UseShellExecute = false;
    ProcessInfo.RedirectStandardOutput = true;
    ProcessInfo.CreateNoWindow = true;
    using (Process Proc = Process.Start(ProcessInfo)){
    }
  }
}
