// Stand-in for the outside service that OpenAVgui works with on 127.0.0.1:8121, which is not in this repo
// and can't be had. Built beside OpenAVgui.exe and started from there with the folder to watch:
// it runs Debian's clamd on the program folder's clamd.conf, sends "RealTime|<full path>" to the program
// on 127.0.0.1:8122 for each file created or written in that folder or below while conf/openav/enableavfile
// reads 1, and on "app|exit" tells the program to exit, stops clamd and exits.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

public class RealTimeService {
  static string localPath = AppDomain.CurrentDomain.BaseDirectory;
  static FileSystemWatcher watcher; //a field, so the collector leaves it watching

  public static void Main(string[] args){
    Process clamd = Process.Start(new ProcessStartInfo("clamd", "--foreground --config-file=\"" + localPath + "clamd.conf\"") { UseShellExecute = false });
    watcher = new FileSystemWatcher(Path.GetFullPath(args[0]));
    watcher.IncludeSubdirectories = true;
    watcher.Created += (s, e) => FileEvent(e.FullPath);
    watcher.Changed += (s, e) => FileEvent(e.FullPath);
    watcher.EnableRaisingEvents = true;

    TcpListener server = new TcpListener(IPAddress.Loopback, 8121);
    server.Start();
    string command = null;
    while(command != "app|exit"){
      using(TcpClient client = server.AcceptTcpClient()){
        command = new StreamReader(client.GetStream()).ReadLine();
      }
    }
    server.Stop();
    Send("app|exit");
    clamd.Kill();
    clamd.WaitForExit();
  }

  static void FileEvent(string path){
    // The program's own folder is left out: its quarantene would be scanned again as files move in.
    if(path.StartsWith(localPath) || !File.Exists(path)) return;
    if(File.ReadAllText(localPath + "conf/openav/enableavfile").Trim() == "1") Send("RealTime|" + path);
  }

  static void Send(string msg){
    try {
      using(TcpClient client = new TcpClient("127.0.0.1", 8122)){
        byte[] line = Encoding.UTF8.GetBytes(msg + "\n");
        client.GetStream().Write(line, 0, line.Length);
      }
    } catch (Exception e) {
      Console.WriteLine(e.Message);
    }
  }
}
