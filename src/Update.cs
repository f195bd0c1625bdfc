/*
 * Refreshes the virus database by running freshclam.exe from Module.localPath, either at once or
 * when a schedule read from the conf/openav files says it is due. The constructor either forces a
 * reported run or, if enabledbupdate is true, compares the stored lastupdate with the updateday
 * interval and starts a silent run. In both cases lastupdate is rewritten with today's date as
 * soon as the thread is launched, not when freshclam finishes. Start does nothing while the static
 * Working flag is set, and UpdateNow clears that flag when it ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

public class Update {
  public static bool Working = false;
  /// <summary>
  /// Start sets this before launching the thread, and it chooses between a visible run with echoed
  /// output and a hidden, silent one.
  /// </summary>
  static bool reporting = false;

  public Update(bool startNow){
    // Dates are stored as yyyyMMdd integers; the schedule counts the days between them.
    int NowDay = Int32.Parse(DateTime.Now.ToString("yyyyMMdd"));
    if(startNow){
      Start(true);
      FileFS EVdate = new FileFS(Module.localPath + "conf" + Path.DirectorySeparatorChar + "openav" + Path.DirectorySeparatorChar + "lastupdate");
      EVdate.Write(NowDay.ToString());
    }else{
      if(Module.getConfBool(Module.localPath + "conf" + Path.DirectorySeparatorChar + "openav" + Path.DirectorySeparatorChar + "enabledbupdate") == true){
        FileFS day =  new FileFS(Module.localPath + "conf" + Path.DirectorySeparatorChar + "openav" + Path.DirectorySeparatorChar + "updateday");
        // updateday holds the interval in days, so a value of 7 means a run every seven days; a
        // non-numeric file makes Int32.Parse throw out of the constructor.
        int EVdays = Int32.Parse(day.Read().Trim());
        FileFS last = new FileFS(Module.localPath + "conf" + Path.DirectorySeparatorChar + "openav" + Path.DirectorySeparatorChar + "lastupdate");
        int LastDay = Int32.Parse(last.Read().Trim());
        Console.WriteLine("Update evry={0} Last update={1} Now={2}",EVdays,LastDay,NowDay);
        // Refreshes when at least EVdays days have passed since the last update.
        if((DateTime.Today - DateTime.ParseExact(LastDay.ToString(), "yyyyMMdd", null)).Days >= EVdays){
          Console.WriteLine("Start silent updateing");
          Start(false);
          FileFS EVdate = new FileFS(Module.localPath + "conf" + Path.DirectorySeparatorChar + "openav" + Path.DirectorySeparatorChar + "lastupdate");
          EVdate.Write(NowDay.ToString());
        }
      }
    }
  }

  public static void Start(bool report){
    if(Working == false){
      Working = true;
      reporting = report;
      Thread UpdateNow = new Thread(new ThreadStart(Update.UpdateNow));
      UpdateNow.Start();
    }
  }

  static void UpdateNow() {
    string buffer=null;
    try {
      Working = true;
      Process ProcessFC = new Process();
      ProcessFC.StartInfo.FileName = Module.localPath + "freshclam.exe";
      ProcessFC.StartInfo.Arguments = "--verbose";
      if(reporting == false){
        ProcessFC.StartInfo.CreateNoWindow = true;
        ProcessFC.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
      }
      ProcessFC.StartInfo.RedirectStandardOutput = true;
      ProcessFC.StartInfo.UseShellExecute = false;
      ProcessFC.EnableRaisingEvents = true;
      ProcessFC.Start();
      // In reporting mode each read blocks until freshclam closes its output, and the trimmed text
      // is echoed in brackets.
      if(reporting == true){
        while(!ProcessFC.HasExited){
          buffer = ProcessFC.StandardOutput.ReadToEnd().Trim();
          Console.WriteLine("[" + buffer + "]");
        }
      }else{
        // The output is drained, so that a long one cannot fill the pipe and hold freshclam.
        ProcessFC.StandardOutput.ReadToEnd();
        ProcessFC.WaitForExit();
      }
      ProcessFC.Close();
      ProcessFC.Dispose();
    } catch (Exception e) {
      Console.WriteLine(e.Message);
    }
    // Cleared outside the try, so even a failed start lets later Start calls launch a new run.
    Working = false;
  }
}
