using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

public class ScanThread {
  public bool Working = false;
  string path;

  public void SetWork(string file){
    Working = true;
    path = file;
    Thread ScanNow = new Thread(new ThreadStart(Scan));
    ScanNow.Start();
  }

  void Scan(){
    string file = path;
    try {
      // clamdscan asks the daemon ThreadHub configured and moves what it finds into the quarantene folder.
      Directory.CreateDirectory(Module.localPath + "quarantene");
      Process ProcessCS = new Process();
      ProcessCS.StartInfo.FileName = Module.localPath + "clamdscan.exe";
      ProcessCS.StartInfo.Arguments = "--config-file=\"" + Module.localPath + "clamd.conf\" --no-summary --move=\"" + Module.localPath + "quarantene\" \"" + file + "\"";
      ProcessCS.StartInfo.CreateNoWindow = true;
      ProcessCS.StartInfo.RedirectStandardOutput = true;
      ProcessCS.StartInfo.UseShellExecute = false;
      ProcessCS.Start();
      string buffer = ProcessCS.StandardOutput.ReadToEnd().Trim();
      ProcessCS.WaitForExit();
      // Exit code 1: a virus was found, and the output holds its FOUND and moved lines.
      if(ProcessCS.ExitCode == 1) ThreadHub.VirusFound(buffer);
      else Console.WriteLine("[" + buffer + "]");
      ProcessCS.Close();
      ProcessCS.Dispose();
    } catch (Exception e) {
      Console.WriteLine(e.Message);
    }
    // Free before the hub looks for a thread to take the next queued file.
    Working = false;
    ThreadHub.EndScanThread(file);
  }
}
