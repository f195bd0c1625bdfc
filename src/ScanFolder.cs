using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

public class ScanFolder {
  string path;

  public ScanFolder(string folder){
    path = folder;
    Thread run = new Thread(new ThreadStart(ScanFolderThread));
    run.Start();
  }

  void ScanFolderThread(){
    // Ensures a trailing separator; the same normalized root is passed with every queued file.
    if(!path.EndsWith(Path.DirectorySeparatorChar.ToString())) path = path + Path.DirectorySeparatorChar;
    List<string> folders = new List<string>(this.getFoldersRecursive(path));
    // getFoldersRecursive lists only the descendants, so the root is put first to queue its own files too.
    folders.Insert(0, path);
    foreach(string folder in folders){
      // Empty entries are skipped so no blank path is queued.
      if(folder.Length == 0) continue;
      FileFS file = new FileFS(folder);
      string[] files = file.getFolder();
      foreach(string fl in files){
        if(fl.Length == 0) continue;
        // getFolder gives bare names; the scanner is handed the full path, as the file system names it.
        ThreadHub.AddRequest(path,Path.Combine(folder,fl));
      }
    }
    Console.WriteLine("************************");
    Console.WriteLine("       ScanFolder      *");
    Console.WriteLine("************************");
  }

  /// <summary>
  /// Returns every descendant folder depth-first, excluding the starting folder.
  /// </summary>
  string[] getFoldersRecursive(string stSourcePath){
    List<string> list = new List<string>();

    if (!stSourcePath.EndsWith(Path.DirectorySeparatorChar.ToString())) stSourcePath = stSourcePath + Path.DirectorySeparatorChar;

    string[] folders;
    try{
      // Unreadable folders yield no children instead of aborting the whole walk.
      folders = Directory.GetDirectories(stSourcePath);
    }catch(Exception){
      folders = new string[0];
    }

    foreach(string folder in folders){
      list.Add(folder);
      string[] subfolder = this.getFoldersRecursive(folder);
      foreach(string subf in subfolder){
        list.Add(subf);
      }
    }

    return list.ToArray();
  }
}
