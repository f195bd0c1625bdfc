/*
 * Launches OpenNotify.exe from Module.localPath on its own thread, passing the icon path, title
 * and message as three quoted arguments; failures only reach the console.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;

public class MsgNotify {
  string IconPath;
  string Title;
  string Msg;

  public MsgNotify(string sIconPath,string sTitle,string sMsg){
    IconPath = sIconPath;
    Title = sTitle;
    Msg = sMsg;

    Thread run = new Thread(new ThreadStart(Start));
    run.Start();
  }

  void Start(){
    try{
      Process ProcAV = new Process();
      ProcAV.StartInfo.FileName = Module.localPath + "OpenNotify.exe";
      ProcAV.StartInfo.Arguments = "\"" + EscapeArg(IconPath) + "\" \"" + EscapeArg(Title) + "\" \"" + EscapeArg(Msg) + "\"";
      ProcAV.StartInfo.UseShellExecute = false;
      ProcAV.Start();
      ProcAV.Dispose();
    }catch(Exception e){
      Console.WriteLine("ERROR: " + e.Message);
    }
  }

  static string EscapeArg(string value){
    if(value == null) return "";
    // Backslashes before a quote are doubled and the quote is escaped, and trailing backslashes
    // are doubled too, so the closing quote that Start adds still ends the argument.
    string escaped = Regex.Replace(value, "(\\\\*)\"", "$1$1\\\"");
    return Regex.Replace(escaped, "(\\\\+)$", "$1$1");
  }
}
