/*
 * Runs a GTK tray application that receives file paths over a local socket, filters them against
 * the scan rules and hands them to a fixed pool of scan threads. Paths arrive as "prefix|message"
 * lines on port 8122; the Bus routes the "RealTime" ones through FileEvent.canScan into
 * ThreadHub's queue. ThreadHub keeps the queue, per-job progress counters and the set of paths
 * being scanned, all guarded by a lock on its buffer list, and switches the tray icon between idle
 * and working. Rules and quarantine records live in Db, a folder of numbered text files plus a
 * "tot" count file, read and written through FileFS and FileLocal.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using Gtk;
using Stetic;
using Mono.Unix;
using Gdk;
using GC = System.GC;

namespace OpenAVgui
{
	class MainClass
	{
		public MainClass()
		{}
		
		#region INIT PROGRAMM
		/// <summary>
		/// The order matters: Gtk must be initialised before any widget is made, Module must set
		/// localPath before ThreadHub builds its paths, and the rule caches and scan threads must
		/// exist before Bus starts accepting messages that reach FileEvent.AddRequest and
		/// ThreadHub.AddRequest.
		/// </summary>
		public static void Main (string[] args)
		{	
			Application.Init();
			new Module();
			// The constructor leaves both tray icons visible, so this call hides the working icon
			// and shows the idle one.
			Module.setTrayIcon(false);
			new FileEvent();
			new ThreadHub();
			new Bus();
			new Update(false);
	
			//** START LOOP **
			Application.Run();
			//*******************************************
		}
		#endregion
	
	}
}
//TOOLS ***********************************************************************************************	
	public class Module {
		/// <summary>
		/// Two icons are kept and only their visibility is swapped, idle one first and working one
		/// second, so no image is reloaded on each state change.
		/// </summary>
		static StatusIcon trayIcon1, trayIcon2;
		public static MainWindow MainWin = null;
		public static string localPath = null;

		public Module() {
			// *** local path definitions ***
			localPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			// Guarantees a trailing separator so every later path is built by plain concatenation,
			// for example a directory "/opt/av" becomes "/opt/av/" and then "/opt/av/clamd.conf".
			if(!localPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) localPath += System.IO.Path.DirectorySeparatorChar;
			
			// *** tray icon definitions ***
			trayIcon1 = new StatusIcon(new Pixbuf(localPath + "trayicon-normal.png"));
			trayIcon1.Visible = true;
			// Clicking either icon toggles the main window through ShowMain.
			trayIcon1.Activate += new EventHandler ((b, e) => { ShowMain(); });
			trayIcon1.PopupMenu += new Gtk.PopupMenuHandler (OnTrayIconPopup);
			trayIcon1.Tooltip = "OpenAV - Doe";
			
			trayIcon2 = new StatusIcon(new Pixbuf(localPath + "trayicon-working.png"));
			trayIcon2.Visible = true;
			trayIcon2.Activate += new EventHandler ((b, e) => { ShowMain(); });
			trayIcon2.PopupMenu += new Gtk.PopupMenuHandler (OnTrayIconPopup);
			trayIcon2.Tooltip = "OpenAV - Doe";
		}
		
		/// <summary>
		/// Returns the plain ratio, not a value scaled by 100: toPercent(3, 4) gives 0.75, and a
		/// tot of 0 gives infinity or NaN under double division.
		/// </summary>
		public static double toPercent(double i, double tot){
			return i/tot;
		}
		/// <summary>
		/// Callers on scan threads reach this through Gtk.Application.Invoke, so it runs on the GUI
		/// thread.
		/// </summary>
		public static void setTrayIcon(bool working){
			trayIcon1.Visible = !working;
			trayIcon2.Visible = working;
		}
		#region TRAY ICON METHODS
		/// <summary>
		/// A fresh menu is built on every right click, with "Informations" opening a new authors
		/// window each time it is chosen.
		/// </summary>
		static void OnTrayIconPopup (object o, EventArgs args) {
			Menu popupMenu = new Menu ();
			
			ImageMenuItem quitItem = new ImageMenuItem("Quit");
			Gtk.Image quitImg = new Gtk.Image(Gtk.Stock.Quit , IconSize.Menu);
			quitItem.Image = quitImg;
			
			ImageMenuItem authorsItem = new ImageMenuItem("Informations");
			
			popupMenu.Add (authorsItem);
			popupMenu.Add (quitItem);
			
			quitItem.Activated += new EventHandler ((b, e) => { CloseApp(); });
			authorsItem.Activated += new EventHandler ((b, e) => { new WindowAuthors().Show(); });
			
			popupMenu.ShowAll ();
			popupMenu.Popup ();
		}
		/// <summary>
		/// Each exit message goes to port 8121 on its own thread before Application.Quit ends the
		/// GTK loop.
		/// </summary>
		static void CloseApp(){
			//stop the server
			Bus.SetMsg("app", "exit");
			
			//stop the scanDaemon
			Bus.SetMsg("app", "exit");
			
			//close me
			Application.Quit();
		}
		/// <summary>
		/// Acts as a toggle: with no window it creates one; with a window it hides and destroys it
		/// and clears MainWin, which the scan code checks before updating the GUI.
		/// </summary>
		static void ShowMain(){
			if (MainWin == null) {
				MainWin = new MainWindow();
			}else{
				MainWin.Hide();
				MainWin.Destroy();
				MainWin = null;
			}
		}
		#endregion
		/// <summary>
		/// True only when the file's text, after trimming, is exactly "1"; any other content,
		/// including an empty file, gives false.
		/// </summary>
		public static bool getConfBool(string file){
			FileFS sfile = new FileFS(file);
			return sfile.Read().Trim() == "1";
		}
		
	}
	
	/// <summary>
	/// Builds a fixed, scrollable window of labels: a title, a developer block, a separator and a
	/// credits block.
	/// </summary>
	public class WindowAuthors : Gtk.Window
	{
		Gtk.ScrolledWindow scrolledwindow1;
		Gtk.VBox vbox2;
		Gtk.Label label2;//title
		Gtk.Label label3;
		Gtk.Label label4;//other programmer
		Gtk.HSeparator hseparator2;

	
		public WindowAuthors() : 
				base(Gtk.WindowType.Toplevel)
		{
			this.Build();
		}
		
		/// <summary>
		/// Widgets are nested as window, scrolled window, viewport, vertical box, labels; Build
		/// ends by calling Show, so constructing the window displays it.
		/// </summary>
		protected virtual void Build()
		{
			Stetic.Gui.Initialize(this);
			// Widget WindowAuthors
			this.Name = "WindowAuthors";
			// Catalog.GetString returns the translated text when a catalog is loaded, otherwise
			// the text as given.
			this.Title = Catalog.GetString("Authors");
			this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
			this.BorderWidth = 9;
			// Container child WindowAuthors.Gtk.Container+ContainerChild
			this.scrolledwindow1 = new Gtk.ScrolledWindow();
			this.scrolledwindow1.CanFocus = true;
			this.scrolledwindow1.Name = "scrolledwindow1";
			Gtk.Viewport w2 = new Gtk.Viewport();
			w2.ShadowType = Gtk.ShadowType.None;
			// Container child GtkViewport.Gtk.Container+ContainerChild
			this.vbox2 = new Gtk.VBox();
			this.vbox2.Name = "vbox2";
			this.vbox2.Spacing = 6;
			// Container child vbox2.Gtk.Box+BoxChild
			this.label2 = new Gtk.Label();
			this.label2.Name = "label2";
			this.label2.LabelProp = Catalog.GetString("<b>OpenAV</b>\nGNU - GPL version 3");
			this.label2.UseMarkup = true;
			this.label2.Wrap = true;
			this.label2.Justify = Gtk.Justification.Center;
			this.vbox2.Add(this.label2);
			// The box indexer returns the packing record for the child; Position fixes its order
			// and Expand and Fill false keep it at its natural height.
			Gtk.Box.BoxChild w3 = ((Gtk.Box.BoxChild)(this.vbox2[this.label2]));
			w3.Position = 0;
			w3.Expand = false;
			w3.Fill = false;
			// Container child vbox2.Gtk.Box+BoxChild
			this.label3 = new Gtk.Label();
			this.label3.Name = "label3";
			this.label3.Xalign = 0F;
			this.label3.LabelProp = Catalog.GetString("Main developer\n<b>Jan Doe</b>\nCountry, City, Town\njan.doe@mail.example");
			this.label3.UseMarkup = true;
			this.label3.Wrap = true;
			this.vbox2.Add(this.label3);
			Gtk.Box.BoxChild w4 = ((Gtk.Box.BoxChild)(this.vbox2[this.label3]));
			w4.Position = 1;
			w4.Expand = false;
			w4.Fill = false;
			// Container child vbox2.Gtk.Box+BoxChild
			this.hseparator2 = new Gtk.HSeparator();
			this.hseparator2.Name = "hseparator2";
			this.vbox2.Add(this.hseparator2);
			Gtk.Box.BoxChild w5 = ((Gtk.Box.BoxChild)(this.vbox2[this.hseparator2]));
			w5.Position = 2;
			w5.Expand = false;
			w5.Fill = false;
			// Container child vbox2.Gtk.Box+BoxChild
			this.label4 = new Gtk.Label();
			this.label4.Name = "label4";
			this.label4.Xalign = 0F;
			this.label4.LabelProp = Catalog.GetString("This opensource software is based on\n<b>ClamAV</b> 0.95.1 opensource antivirus\n\nand was build with\n<b>Mono</b> 2.4 and <b>GTK+</b> 2.12.8");
			this.label4.UseMarkup = true;
			this.label4.Wrap = true;
			this.vbox2.Add(this.label4);
			Gtk.Box.BoxChild w6 = ((Gtk.Box.BoxChild)(this.vbox2[this.label4]));
			w6.Position = 3;
			w6.Expand = false;
			w6.Fill = false;
			w2.Add(this.vbox2);
			this.scrolledwindow1.Add(w2);
			this.Add(this.scrolledwindow1);
			if ((this.Child != null)) {
				this.Child.ShowAll();
			}
			this.DefaultWidth = 342;
			this.DefaultHeight = 263;
			this.Show();
		}

	}
//TOOLS ***********************************************************************************************
//******************************************** UPDATE SCHEDULE ******************************************
	public class Bus {
		/// <summary>
		/// Starts the listener that feeds incoming messages to GetMsg.
		/// </summary>
		public Bus() {
			new SocketServer("127.0.0.1", 8122);
		}
		/// <summary>
		/// Only the exact prefix "RealTime" is routed; every other prefix is dropped without reply,
		/// the "app" exit case being handled in the server itself.
		/// </summary>
		public static void GetMsg(string prefix, string msg){
			if(prefix.CompareTo("RealTime")==0)
				FileEvent.AddRequest(msg);
		}
		/// <summary>
		/// Messages are framed as "dst|msg", for example ("app", "exit") sends "app|exit" to port
		/// 8121.
		/// </summary>
		public static void SetMsg(string dst, string msg){
			new SocketClient("127.0.0.1", 8121, string.Concat(dst,'|',msg));
		}
	}
	/// <summary>
	/// Sends one message per instance on its own thread and never reads a reply.
	/// </summary>
	public class SocketClient{ 
		string cAddress="";
		int cPort = -1;
		string cMsg = "";
		public SocketClient(string address, int port, string msg){
			cAddress = address;
			cPort = port;
			cMsg = msg;
			Thread aThread = new Thread(new ThreadStart(Connect)); 
			aThread.Start();
		}
		/// <summary>
		/// A refused or failed connection raises SocketException, which is only printed, so a
		/// missing listener does not stop the caller.
		/// </summary>
		void Connect()
		{
			//USE THIS TO COMMUNICATE WITH SERVER
			System.Net.Sockets.Socket sock = null;
			try{
				sock = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream,System.Net.Sockets.ProtocolType.Tcp);
						
				System.Net.IPAddress ipAddress = System.Net.IPAddress.Parse(cAddress);
				System.Net.IPEndPoint remoteEP = new System.Net.IPEndPoint(ipAddress, cPort);
				sock.Connect(remoteEP);

				// The text is sent as ASCII with no newline or length prefix; the receiver sees
				// the end of the message when the socket closes.
				if (sock.Connected) {
					//we send the message
					byte[] b=System.Text.Encoding.ASCII.GetBytes(cMsg);
					if(sock != null) sock.Send(b);
					if(sock != null) sock.Close();
					sock = null;
				}
			}catch (System.Net.Sockets.SocketException err){
				Console.WriteLine(err.ToString());
				if(sock != null) sock.Close();
			}
		}
	}
	/// <summary>
	/// Listens on its own thread and answers each connection with one line, handling one connection
	/// at a time.
	/// </summary>
	public class SocketServer {
		string cAddress="";
		int cPort = -1;
		bool canWork;
		public SocketServer(string address, int port){
			canWork = true;
			cAddress = address;
			cPort = port;
			Thread aThread = new Thread(new ThreadStart(StartListen)); 
			aThread.Start();
		}
		/// <summary>
		/// Each loop turn accepts one connection, reads a single line, dispatches it and replies;
		/// any exception is printed and the loop goes on to the next connection.
		/// </summary>
		void StartListen()
		{
			System.Net.IPAddress ipAddress = System.Net.IPAddress.Parse(cAddress);
			System.Net.Sockets.TcpListener server=new System.Net.Sockets.TcpListener(ipAddress, cPort); 
			server.Start(); 
			while(canWork){
				try{
					// The using block disposes the accepted socket even when handling throws.
					using(System.Net.Sockets.Socket connected = server.AcceptSocket()){
						if(connected.Connected){
							System.Net.Sockets.NetworkStream stream = new System.Net.Sockets.NetworkStream(connected);
							StreamWriter writer = new StreamWriter(stream);
							StreamReader reader = new StreamReader(stream);
							string command=reader.ReadLine();
					
							int sepPos=0; //position for the separator
							bool find=false;
							if(command!=null && command.Length>0){
								//find the separator:
								sepPos=0;
								// Finds the first '|': for "RealTime|C:\a.txt" sepPos ends at 8,
								// giving prefix "RealTime" and message "C:\a.txt"; a line without
								// '|' is ignored.
								while(!find && sepPos<command.Length){
									if(command[sepPos]=='|')
										find=true;
									else
										sepPos++;
								}
								if(find){
									Bus.GetMsg(command.Substring(0, sepPos), command.Substring(sepPos+1));
								}
							}
							// "app|exit" also passes through GetMsg with prefix "app", which
							// ignores it; here it ends the loop after this reply and forwards the
							// exit to port 8121.
							if(command!=null && command.CompareTo("app|exit")==0){
								canWork=false;
								Bus.SetMsg("app", "exit");
							}
							// Every handled connection gets "200 OK", whether or not the line was
							// valid.
							writer.WriteLine("200 OK"); 
							writer.Flush(); 
						}
					connected.Close();
					}
				} catch (Exception error){
					Console.WriteLine(error.ToString());
				}
			}
		}
	}
//******************************************** FILEEVENT CLASS LIBS **************************************
	public class FileEvent {
		/// <summary>
		/// Six lowercased rule lists loaded from the scan rules; canScan reads them on whichever
		/// thread calls it.
		/// </summary>
		static string[] cacheExludedFile;
		static string[] cacheExludedFolder;
		static string[] cacheExludedExtension;
		static string[] cacheAcceptFile;
		static string[] cacheAcceptFolder;
		static string[] cacheAcceptExtension;
		
		public FileEvent() {
			RefreshExluded();
		}
			
		/// <summary>
		/// Paths that pass canScan are queued under the prefix "RT", which ThreadHub treats as
		/// real-time work with no progress counter.
		/// </summary>
		public static void AddRequest(string path) {
			if(canScan(path)){
				ThreadHub.AddRequest("RT", path);
			}
		}
		/// <summary>
		/// Rule records are stored as "XXX:value"; GetStartWith with false drops the first four
		/// characters, so "EEX:.tmp" becomes ".tmp". Call this again after the rules change, since
		/// canScan reads only these caches.
		/// </summary>
		public static void RefreshExluded(){
			AvFileRules avRules = new AvFileRules();
			//rules are kept lowercased, as canScan lowercases the path it checks
			cacheExludedFile = Array.ConvertAll(avRules.GetStartWith("EFI",false), r => r.ToLower());
			cacheExludedFolder = Array.ConvertAll(avRules.GetStartWith("EFL",false), r => r.ToLower());
			cacheExludedExtension = Array.ConvertAll(avRules.GetStartWith("EEX",false), r => r.ToLower());
			
			cacheAcceptFile = Array.ConvertAll(avRules.GetStartWith("AFI",false), r => r.ToLower());
			cacheAcceptFolder = Array.ConvertAll(avRules.GetStartWith("AFL",false), r => r.ToLower());
			cacheAcceptExtension = Array.ConvertAll(avRules.GetStartWith("AEX",false), r => r.ToLower());
		}
		
		/// <summary>
		/// Exclusions always win. After them, with no accept rules every file passes; otherwise a
		/// file passes on an exact accepted-file match, or on an accepted-folder prefix plus, when
		/// extensions are listed, an accepted-extension suffix. For example folder "c:\data\" and
		/// extension ".exe" accept "C:\Data\a.EXE" but not "C:\Data\a.txt".
		/// </summary>
		public static bool canScan(string path) { //only for the valid file
			string file=path; //the file as the file system names it
			path=path.ToLower();
			
			//Exclude clamav temp folder and system volume information
			if(path.Contains("\\temp\\clamav-") ||
			   path.Contains(":\\system volume information")){
				return false;
			}

			//it's a folder?
			try {
				// GetAttributes throws when the path is missing or unreadable; that is swallowed,
				// so such a path is still judged by the rules below.
				if ((File.GetAttributes(file) & FileAttributes.Directory) == FileAttributes.Directory)
					return false;
			}
			//it's not a folder
			catch(Exception){}
			
			//let's check for file excluded:
			for(int i=0; i<cacheExludedFile.Length; i++){
				// File rules must equal the whole lowercased path.
				if(path.CompareTo(cacheExludedFile[i])==0) 
					return false;
			}
			
			//let's check for folder excluded:
			for(int i=0; i<cacheExludedFolder.Length; i++){
				// Folder rules are plain prefixes, so "c:\data" also matches "c:\database\x".
				if(path.StartsWith(cacheExludedFolder[i])) 
					return false;
			}
			
			//let's check for extension excluded:
			for(int i=0; i<cacheExludedExtension.Length; i++){
				if(path.EndsWith(cacheExludedExtension[i])) 
					return false;
			}

			//I CHECK IF THIS FILE BELONG TO AN ACCEPT RULE
			bool isPartOf=false;
			//check for file accepted:
			if(cacheAcceptFile == null || cacheAcceptFile.Length == 0) isPartOf = true;
			// When accepted files are listed, an exact match returns at once; when none are
			// listed, isPartOf starts true and the loop is skipped.
			for(int i=0; !isPartOf && i<cacheAcceptFile.Length; i++){
				if(path.CompareTo(cacheAcceptFile[i])==0)
					return true;
			}
			//so [path] don't have any specified file name, let check the folder
			if(!isPartOf && (cacheAcceptFolder == null || cacheAcceptFolder.Length == 0)) return false;
			
			//I CHECK IF THIS FOLDER BELONG TO AN ACCEPT RULE
			if(cacheAcceptFolder == null || cacheAcceptFolder.Length == 0) isPartOf = true;
			else isPartOf = false;
			// With no folder rules isPartOf stays true; otherwise the path must start with one of
			// them.
			for(int i=0; !isPartOf && i<cacheAcceptFolder.Length; i++){
				if(path.StartsWith(cacheAcceptFolder[i]))
					isPartOf = true;
			}
			//so the file don't belong to a rule, so when return false, also if the extension is ok
			if(!isPartOf) return false;
			
			// An empty extension list accepts any extension once the folder check has passed.
			if(cacheAcceptExtension == null || cacheAcceptExtension.Length == 0) return true;
			for(int i=0; i<cacheAcceptExtension.Length; i++){
				if(path.EndsWith(cacheAcceptExtension[i]))
					return true;
			}
			
			return false;
		}
	}
//******************************************** THREAD CLASS BUS *****************************************	
	public class ThreadHub {
		/// <summary>
		/// Read from the threads file at startup; it also becomes the daemon's MaxThreads setting.
		/// </summary>
		public static int maxThreads;
		static ScanThread[] ScanThreads;
		/// <summary>
		/// buffer and bufferPrefix are parallel: index i holds a queued path and the prefix of the
		/// job it belongs to, and both must be changed together under lock(buffer).
		/// </summary>
		static List<string> bufferPrefix = new List<string>();
		static List<string> buffer = new List<string>();
		/// <summary>
		/// workName, workValue and workTot are parallel per-job counters of done and total files,
		/// kept only for prefixes other than "RT".
		/// </summary>
		static List<string> workName = new List<string>();
		static List<int> workValue = new List<int>();
		static List<int> workTot = new List<int>();
		/// <summary>
		/// Paths handed to a scan thread and not yet finished, so ExecBuffer never gives one path
		/// to two threads.
		/// </summary>
		static List<string> scanning = new List<string>();

		
		/// <summary>
		/// int.Parse throws when the threads file is not a number, stopping startup.
		/// </summary>
		public ThreadHub() {
			//set clamd.conf
			FileFS fClamd, fThread;
			fThread = new FileFS(Module.localPath + "conf"+System.IO.Path.DirectorySeparatorChar+"openav" +System.IO.Path.DirectorySeparatorChar	+ "threads");
			maxThreads = int.Parse(fThread.Read().Trim());
			// Values outside 1 to 16 fall back to 2, for example 0 or 32 both give 2.
			if(maxThreads<=0 || maxThreads>16) maxThreads=2;
			
			fClamd = new FileFS(Module.localPath + "clamd.conf");
			// Rewrites the daemon configuration on every start; DatabaseDirectory drops the
			// trailing separator that Module added.
			fClamd.Write(string.Concat("TCPSocket 3310",Environment.NewLine,"TCPAddr 127.0.0.1",Environment.NewLine,"MaxThreads ",maxThreads,Environment.NewLine,"LogFile ", Module.localPath, "clamd.log",Environment.NewLine,"DatabaseDirectory ",Module.localPath.Substring(0, Module.localPath.Length-1)));

			//set the right number for the scan
			ScanThreads = new ScanThread[maxThreads];
			for(int i=0;i<ScanThreads.Length;i++)  ScanThreads[i] = new ScanThread();
		}
		
		/// <summary>
		/// Remembers the last tray state so the icon is switched only on a change between empty and
		/// non-empty queue.
		/// </summary>
		static bool lastWorkingValue = false;
		static int virusFound = 0;
		static int cycleGC=0;
		/// <summary>
		/// A path already queued is ignored, so it is counted once in its job's total even if
		/// requested twice.
		/// </summary>
		public static void AddRequest(string prefix, string path) { //each time a file is added to the buffer and immediately removed
			lock(buffer){
			if(!buffer.Contains(path)) {
				buffer.Add(path);
				bufferPrefix.Add(prefix);
				// The first file of a new job creates its counters at 0 done of 1; later files
				// raise the total.
				if(prefix.CompareTo("RT")!=0){
					int pos = GetIndexOfWork(prefix);
					if(pos == -1){
						workName.Add(prefix);
						workValue.Add(0);
						workTot.Add(1);
					}else{
						workTot[pos] = workTot[pos] + 1;
					}
				}
				ExecBuffer();
			}
			}
		}
		static int GetIndexOfWork(string prefix){
			for(int i=0;i<workName.Count;i++){
				if(prefix.CompareTo(workName[i])==0) return i;
			}
			return -1;
		}
		
		/// <summary>
		/// Must run under lock(buffer); it starts at most one scan per call, and EndScanThread
		/// calls it again as each scan ends, so the queue drains one path at a time.
		/// </summary>
		static void ExecBuffer(){ //this one is called by the AddRequest method and form the threads
			if(buffer.Count == 0){
				if(lastWorkingValue) {
					Gtk.Application.Invoke(delegate { Module.setTrayIcon(false); });
					lastWorkingValue = false;
				}
			}else{
				if(!lastWorkingValue) {
					Gtk.Application.Invoke(delegate { Module.setTrayIcon(true); });
					lastWorkingValue = true;
				}
				//a free thread takes the first queued file that no thread is scanning
				string next = buffer.Find(p => !scanning.Contains(p));
				// A null result means every queued path is already being scanned.
				if(next != null && CanRunMoreScanThread()) AddScanThreads(next);
			}
		}
		
		/// <summary>
		/// True when at least one scan thread reports it is not working.
		/// </summary>
		static bool CanRunMoreScanThread(){
			bool isOk=false;
			for(int i=0;!isOk && i<ScanThreads.Length;i++){
				if(!ScanThreads[i].Working) {
					isOk=true;
				}
			}
			return isOk;
		}
		
		/// <summary>
		/// Gives the path to the first idle thread and records it in scanning before the thread
		/// starts.
		/// </summary>
		static void AddScanThreads(string path){
			bool isSet=false;
			for(int i=0;!isSet && i<ScanThreads.Length;i++){
				if(!ScanThreads[i].Working) {
					isSet = true;
					scanning.Add(path);
					ScanThreads[i].SetWork(path);
				}
			}
		}
		/// <summary>
		/// Cancels a job: its queued paths are dropped and the GUI gets done as both done and
		/// total. Paths already in scanning stay there, and when they end EndScanThread finds no
		/// queue entry and only dispatches more work.
		/// </summary>
		public static void UndoScan(string prefix){
			lock(buffer){
				//first removes other works in working
				for(int i=buffer.Count-1;i>=0;i--) {
					// The loop runs from the end so RemoveAt shifts only entries already checked.
					if(bufferPrefix[i].CompareTo(prefix)==0){
					buffer.RemoveAt(i);
					bufferPrefix.RemoveAt(i);
					}
				}
				int pos = GetIndexOfWork(prefix);
				if(pos != -1) 
					{
					int done = workValue[pos];
					Gtk.Application.Invoke(delegate { if(Module.MainWin != null) Module.MainWin.ScanAnsware(prefix, done, done); });
					workName.RemoveAt(pos);
					workTot.RemoveAt(pos);
					workValue.RemoveAt(pos);
					}
			}
			GC.Collect();
		}
		/// <summary>
		/// Called when a scan thread finishes a path; it clears the path, updates its job and
		/// dispatches the next queued path.
		/// </summary>
		public static void EndScanThread(string path){ //each time a daemon finish to work
			bool found=false;
			lock(buffer){
				scanning.Remove(path);
				for(int i=buffer.Count, j=0; !found && j<i; j++) //find the work
				{
					// Only the first queue entry for the path is removed, which is enough since
					// AddRequest never queues a path twice.
					if(path.CompareTo(buffer[j])==0) { //found the work
						buffer.RemoveAt(j); //free the stack
						if(bufferPrefix[j].CompareTo("RT")!=0){
							int pos = GetIndexOfWork(bufferPrefix[j]);
							if(pos != -1){
								workValue[pos] = workValue[pos]+1;
								string name = workName[pos];
								// Copies are taken because the delegate runs later on the GUI
								// thread, after the lists may have changed.
								int done = workValue[pos], tot = workTot[pos];
								Gtk.Application.Invoke(delegate { if(Module.MainWin != null) Module.MainWin.ScanAnsware(name, done, tot); });
								// A job whose done count reaches its total is removed, so a later
								// file with the same prefix starts a new job.
								if(workValue[pos] == workTot[pos]){
									workName.RemoveAt(pos);
									workTot.RemoveAt(pos);
									workValue.RemoveAt(pos);
								}
							}
						}
						// bufferPrefix is removed only after its prefix was read above; buffer was
						// already shortened, so both lists line up again at j.
						bufferPrefix.RemoveAt(j);
						cycleGC++;
						// Forces a collection every 20 finished paths.
						if(cycleGC==20){
							GC.Collect();
							cycleGC=0;
						}
						found=true;
					}
				}
				// Runs even when the path was not found, so a free thread still picks up queued
				// work.
				ExecBuffer();
			}
		}
		/// <summary>
		/// Expects the scanner's two-line report: line one "path: name FOUND", line two holding the
		/// quarantined path in quotes. Other text is printed and dropped; the counter is raised
		/// before the line count is checked.
		/// </summary>
		public static void VirusFound(string virus){
			// A drive letter gives ':' at index 1, as in "C:\a.exe", and a Unix path starts with
			// '/'.
			if(virus[1]==':' || virus[0]=='/'){ //a path with a drive, or an absolute path without one
				lock(buffer){
					virusFound++;
					Db infectedFiles = new Db(Module.localPath +"conf"+System.IO.Path.DirectorySeparatorChar+ "quarantene");
					string[] lines = virus.Split('\n');
					// The separator is the colon that ends the path, and the virus name starts two
					// characters later, after the colon and space.
					int separator = SplitClamReturn(lines[0]);
					if(lines.Length==2){
						string vname = lines[0].Substring(separator+2,lines[0].Length-(separator+2)).Trim();
						// Removes the word and the space before it: "Eicar-Test FOUND" becomes
						// "Eicar-Test".
						if(vname.EndsWith("FOUND")) vname=vname.Substring(0,vname.Length-6);
						Console.WriteLine("NOME DEL VIRUS ["+vname+"]");
						// Adds a record "original path|quarantined path|virus name", the layout
						// QuaranteneRules splits on '|'.
						infectedFiles.Add(string.Concat(lines[0].Substring(0,separator),'|',getActualVirusPath(lines[1].Substring(separator+2,lines[1].Length-(separator+2)))	,'|',vname));
						//on the GUI thread, still under the lock so that no scan thread writes the records it reads
						Gtk.Application.Invoke(delegate { lock(buffer){ if(Module.MainWin!=null) Module.MainWin.reloadQuaranteneGui(); } });
						new MsgNotify(Module.localPath+ "notifyv.png", "OpenAV moved to quarantene a virus", vname);
					}else
						Console.WriteLine("Unknow return from ClamWin: ["+virus+"]");
				}
			}
		}
		/// <summary>
		/// Returns the text after the first quote minus the last character: "moved to 'q/x.vir'"
		/// gives "q/x.vir"; with no quote the whole text is returned.
		/// </summary>
		static string getActualVirusPath(string clamreturn){
			int i=0;
			while(i<clamreturn.Length){
				if(clamreturn[i++]=='\''){
					return clamreturn.Substring(i, clamreturn.Length-i-1);
				}
			}
			return clamreturn;
		}
		/// <summary>
		/// With a drive letter the second colon is taken: "C:\a.exe: X FOUND" gives 8; without one
		/// the first colon, "/a.exe: X" gives 6; no such colon gives 0.
		/// </summary>
		static int SplitClamReturn(string s){
			int i, times=0;
			for(i=0;i<s.Length;i++){
				if(s[i]==':'){
					times++;
					if(times==(s[1]==':' ? 2 : 1)) return i; //the colon after the path
				}
			}
			return 0;
		}
	}

//******************************************** GV MANAGE DIRS *******************************************
	public class AvFileRules {
		/// <summary>
		/// Reads and edits the scan rules, stored as "PREFIX:value" records in the scanrules
		/// database.
		/// </summary>
		Db conf;
		public AvFileRules() {
			//set local path
			string localPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			if(!localPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) localPath += System.IO.Path.DirectorySeparatorChar;
			conf = new Db(localPath +"conf"+System.IO.Path.DirectorySeparatorChar+ "scanrules");
		}
		/// <summary>
		/// Matches by prefix; without the prefix the first four characters are dropped, which fits
		/// three-letter prefixes as written by Add.
		/// </summary>
		public string[] GetStartWith(string prefix, bool withPrefix){
			List<string> returned = new List<string>();
			int size = conf.Count();
			for(int i=0;i<size;i++){
				if(conf.Get(i).StartsWith(prefix))
				{
					if(withPrefix) returned.Add(conf.Get(i));
					else returned.Add(conf.Get(i).Substring(4));
				}
			}
			return returned.ToArray();
		}
		public void Remove(string s){
			conf.Remove(s);
		}
		public void Add(string prefix, string s){
			conf.Add(string.Concat(prefix, ':', s));
		}
	}
	/// <summary>
	/// Each quarantine record is "original|actual|virus"; the getters split on '|' and take fields
	/// 0, 1 and 2.
	/// </summary>
	public class QuaranteneRules {
		Db conf;
		public QuaranteneRules() {
			//set local path
			string localPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			if(!localPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) localPath += System.IO.Path.DirectorySeparatorChar;
			conf = new Db(localPath +"conf"+System.IO.Path.DirectorySeparatorChar+ "quarantene");
		}
		public string[] GetAll(){
			return conf.GetAll();
		}
		public string Get(int i){
			return conf.Get(i);
		}
		public string GetOriginalPath(int i){
			return conf.Get(i).Split('|')[0];
		}
		public string GetActualPath(int i){
			return conf.Get(i).Split('|')[1];
		}
		public string GetVirusName(int i){
			return conf.Get(i).Split('|')[2];
		}
		public void Remove(int i){
			conf.Remove(i);
		}
	}
	/// <summary>
	/// Stores a list as a folder of files named 1 to tot, one record each, plus a file "tot"
	/// holding the count; list index i maps to file i+1, and all records are cached in memory at
	/// construction.
	/// </summary>
	public class Db {
		List<string> cache;
		string path;
		public Db(string pathDb) {
			cache = new List<string>();
			path = pathDb;
			if(path[path.Length-1]!=System.IO.Path.DirectorySeparatorChar) path+=System.IO.Path.DirectorySeparatorChar;
			reloadCache();
		}
		/// <summary>
		/// Needs the "tot" file to exist; each numbered file is read and trimmed.
		/// </summary>
		void reloadCache(){
			cache.Clear();
			int tot = Count();
			for(int i=1;i<=tot;i++){
				cache.Add(new FileFS(path + i.ToString()).Read().Trim());
			}
		}
		/// <summary>
		/// Reads the count from disk each time, not from the cache.
		/// </summary>
		public int Count(){
			FileFS sfile = new FileFS(path+"tot");
			return int.Parse(sfile.Read().Trim());
		}
		public void Set(int i, string s){ //INDEX START FROM 0
			cache[i]=s;
			FileFS sfile=new FileFS(path+(i+1).ToString());
			sfile.Write(s);
		}
		public string Get(int i){
			return cache[i];
		}
		public string[] GetAll(){
			return cache.ToArray();
		}	
		/// <summary>
		/// Writes the record to file tot+1 before raising tot, for example with tot 3 it writes
		/// file 4 and then sets tot to 4.
		/// </summary>
		public void Add(string s){
			cache.Add(s);
			int tot=Count()+1;
			FileFS sfile=new FileFS(path+tot.ToString());
			sfile.Write(s);
			FileFS sTot=new FileFS(path+"tot");
			sTot.Write(tot.ToString());
		}
		/// <summary>
		/// Removes only the first record equal to s; no match changes nothing.
		/// </summary>
		public void Remove(string s){
			bool isOk=false;
			for(int i=0;!isOk && i<cache.Count;i++){
				if(s.CompareTo(Get(i))==0){
					Remove(i);
					isOk = true;
				}
			}
		}
		/// <summary>
		/// Deletes the file and renames later ones down to close the gap: with tot 3, Remove(0)
		/// deletes "1", renames "2" to "1" and "3" to "2", and writes tot 2. The cache entry is
		/// removed even when the file step fails.
		/// </summary>
		public void Remove(int i){ //INDEX START FROM 0
			cache.RemoveAt(i);
			i++; //INCREMENT FOR WORK WITH FILES
			int tot = Count();
			if(i<=tot && (new FileFS(path+i.ToString())).Remove()){
				for(int j=i+1;j<=tot;j++){
					FileFS sfile=new FileFS(path+j.ToString());
					sfile.Rename((j-1).ToString());
				}
				tot--;
				new FileFS(path+"tot").Write(tot.ToString());
			}
		}
	}
	public class FileFS {
		string directory;
		public FileFS(string dir){
			directory = dir;
		}
		public void UpDateDirecotry(string dir){
			directory = dir;
		}
		public bool Write(string s) {
			FileLocal fl = new FileLocal(directory);
			return fl.Write(s);
		}
		public string Read() {
			if(directory.StartsWith("http://")){
				FileHttp fh = new FileHttp(directory.Substring(7));
				return fh.Read();
			}else{
				FileLocal fl = new FileLocal(directory);
				return fl.Read();
			}
		}
		public bool ExistFile(){
			return System.IO.File.Exists(directory);
		}
		/// <summary>
		/// Keeps the parent folder and replaces only the last name: ".../scanrules/3" renamed with
		/// "2" becomes ".../scanrules/2", and this object then points at the new path.
		/// </summary>
		public bool Rename(string s){
			FileLocal fl = new FileLocal(directory);
			//trovo il separatore
			int i = directory.Length - 1;
			while(i>0 && directory[i]!=System.IO.Path.DirectorySeparatorChar){i--;}
			directory=directory.Substring(0,i)+System.IO.Path.DirectorySeparatorChar+s;
			return fl.Move(directory);
		}
		public bool Move(string s){
			FileLocal fl = new FileLocal(directory);
			return fl.Move(s);
		}
		public bool Remove(){
			FileLocal fl = new FileLocal(directory);
			return fl.Remove();
		}
		public string[] getFolder(){
			FileLocal fl = new FileLocal(directory);
			return fl.getFolder();
		}
	}
	/// <summary>
	/// Read-only web source; Write and ExistFile always return false.
	/// </summary>
	public class FileHttp {
		string directory;
		public FileHttp(string path){
			directory = path;
		}
		public bool Write(string s) {
			return false;
		}
		public string Read() {
			return StringGetWebPage("http://"+directory);
		}
		public bool ExistFile(){
			return false;
		}
		/// <summary>
		/// On any exception the exception message is returned in place of the page text, so callers
		/// get a string either way.
		/// </summary>
		string StringGetWebPage(string uri)
		{
			System.Text.StringBuilder builder;
	
			try
			{
				// Create a request for the URL. 		
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
				// Get the response.
				HttpWebResponse response = (HttpWebResponse)request.GetResponse();
				// Get the stream containing content returned by the server.
				Stream dataStream = response.GetResponseStream();
				// ContentLength is -1 when unknown, giving the 8 KB minimum; 20000 gives a
				// 20000-byte buffer and 100000 is capped at 65536.
				int size = (int)response.ContentLength;
				const int MinimumSize = (8 * 1024);
				int bufferSize = MinimumSize;
				if (size > bufferSize) {
					bufferSize = size > (64 * 1024) ? (64 * 1024) : size;
				}
				byte[] buffer = new byte[bufferSize];
				builder = new System.Text.StringBuilder (bufferSize);
				while ((size = dataStream.Read (buffer, 0, buffer.Length)) != 0) {
					// Each chunk is decoded as ASCII separately.
					builder.Append (Encoding.ASCII.GetString (buffer, 0, size));
				}
				response.Close();
			}
			catch (Exception err)
			{
				builder = new System.Text.StringBuilder(err.Message);
			}
			return builder.ToString().Trim();
		}
	}
	
	/// <summary>
	/// Thin wrapper over System.IO for one path; directory is public and changed by Move.
	/// </summary>
	public class FileLocal {
		public string directory;
		public FileLocal() {}
		public FileLocal(string dir) {
			directory = dir;
		}
		public bool Write(string s){
			// FileMode.Create truncates an existing file or creates a new one; exceptions are not
			// caught here.
			FileStream fs = new FileStream(directory, FileMode.Create, FileAccess.Write);
			StreamWriter sw = new StreamWriter(fs); 
			sw.Write(s);
			sw.Close();
			fs.Close();
			return true;
		}
		public string Read() {
			// FileShare.ReadWrite lets the file be read while another handle has it open for
			// writing.
			FileStream fs = new FileStream(directory, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			StreamReader sa = new StreamReader(fs);
			string returned = sa.ReadToEnd();
			sa.Close();
			fs.Close();
			return returned;
		}
		public bool ExistFile(){
			return System.IO.File.Exists(directory);
		}
		
		/// <summary>
		/// File.Delete does not throw for a missing file, so false means another I/O error such as
		/// access denied.
		/// </summary>
		public bool Remove(){
			bool state=true;
			try{
				System.IO.File.Delete(directory);
			}catch(Exception){
				state=false;
			}
			return state;
		}
		public bool Move(string s){
			bool state=true;
			try{
				string tmp=directory;
				// directory takes the new path before the move is tried, so it changes even when
				// the move fails.
				directory=s;
				System.IO.File.Move(tmp, directory);
			}catch(Exception){
				state=false;
			}
			return state;
		}
		/// <summary>
		/// Lists only file names in the folder, without subfolders or full paths; any error gives
		/// an empty array.
		/// </summary>
		public string[] getFolder(){
			try{
				System.IO.DirectoryInfo di = new DirectoryInfo(directory);
				System.IO.FileInfo[] localFiles = di.GetFiles("*");
				string[] returned = new string[localFiles.Length];
				int i=0;
				foreach (System.IO.FileInfo file in localFiles)
				{
					returned[i]=file.Name;
					i++;
				}
				return returned;
			}
			catch(Exception){
			}
			return new string[0];
		}
	}
//***************************************** FINE FILE MANAGE ********************************************
