using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Gtk;
using Xunit;

[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<App> {}

// The program joined as Main joins it (its main loop is pumped by the tests), with Debian's clamd
// started on the clamd.conf that ThreadHub writes in the program folder.
public class App : IDisposable {
	static StringWriter Output = new StringWriter();
	static TextWriter Writer = TextWriter.Synchronized(Output);
	Process clamd;

	public App() {
		Console.SetOut(Writer);
		Application.Init();
		new Module();
		Module.setTrayIcon(false);
		new FileEvent();
		new ThreadHub();
		new Bus();
		if (Directory.Exists(Module.localPath + "quarantene")) Directory.Delete(Module.localPath + "quarantene", true);
		clamd = Process.Start(new ProcessStartInfo("clamd", "--foreground --config-file=" + Module.localPath + "clamd.conf") { UseShellExecute = false });
		Assert.True(Until(() => { try { new TcpClient("127.0.0.1", 3310).Close(); return true; } catch (SocketException) { return false; } }, 120), "clamd did not start");
	}

	public void Dispose() {
		Send("app|exit");
		clamd.Kill();
	}

	// Runs the GTK loop until done() holds, at most the given seconds.
	public static bool Until(Func<bool> done, int seconds = 30) {
		DateTime end = DateTime.Now.AddSeconds(seconds);
		while (true) {
			while (Application.EventsPending()) Application.RunIteration(false);
			if (done()) return true;
			if (DateTime.Now > end) return false;
			Thread.Sleep(20);
		}
	}

	public static bool Idle() {
		List<string> buffer = Field<List<string>>(typeof(ThreadHub), "buffer");
		lock (buffer) return buffer.Count == 0 && Field<List<string>>(typeof(ThreadHub), "scanning").Count == 0;
	}

	// The quarantene records, read while no scan thread writes them.
	public static string[] Records() {
		lock (Field<List<string>>(typeof(ThreadHub), "buffer")) return new QuaranteneRules().GetAll();
	}

	public static T Field<T>(object owner, string name) {
		Type type = owner as Type ?? owner.GetType();
		return (T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance).GetValue(owner is Type ? null : owner);
	}

	public static bool Working() {
		return Field<StatusIcon>(typeof(Module), "trayIcon2").Visible && !Field<StatusIcon>(typeof(Module), "trayIcon1").Visible;
	}

	// Sends a line to the program's listener and gives its reply, or null when none comes within 5 s.
	public static string Send(string line) {
		using (TcpClient client = new TcpClient("127.0.0.1", 8122)) {
			byte[] b = Encoding.UTF8.GetBytes(line + "\n");
			client.GetStream().Write(b, 0, b.Length);
			client.ReceiveTimeout = 5000;
			try { return new StreamReader(client.GetStream()).ReadLine(); } catch (IOException) { return null; }
		}
	}

	public static string Conf(string name) {
		return Module.localPath + "conf/" + name;
	}

	// No rules and no quarantene records, as the program ships.
	public static void Reset(params string[] rules) {
		File.WriteAllText(Conf("scanrules/tot"), "0");
		File.WriteAllText(Conf("quarantene/tot"), "0");
		foreach (string rule in rules) new AvFileRules().Add(rule.Substring(0, 3), rule.Substring(4));
		FileEvent.RefreshExluded();
	}

	public static string Folder() {
		string dir = Path.Combine(Path.GetTempPath(), "openav-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	public static string Write(string path, string text) {
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, text);
		return path;
	}

	// The EICAR test file, put together here so that no file of the repo holds it whole.
	public static string Eicar(string path) {
		return Write(path, "X5O!P%@AP[4\\PZX54(P^)7CC)7}$EICAR-" + "STANDARD-ANTIVIRUS-TEST-FILE!$H+H*");
	}

	public static MainWindow Window() {
		if (Module.MainWin == null) GLib.Signal.Emit(Field<StatusIcon>(typeof(Module), "trayIcon1"), "activate");
		Until(() => false, 0);
		return Module.MainWin;
	}

	public static void CloseWindow() {
		if (Module.MainWin != null) GLib.Signal.Emit(Field<StatusIcon>(typeof(Module), "trayIcon1"), "activate");
	}

	public static int Count(string text) {
		string all;
		lock (Writer) all = Output.ToString();
		int n = 0;
		for (int i = all.IndexOf(text); i >= 0; i = all.IndexOf(text, i + 1)) n++;
		return n;
	}
}
