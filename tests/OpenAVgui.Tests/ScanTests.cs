/*
 * Tests of the scan path from a queued file to clamdscan and the quarantene records, fed by
 * ThreadHub.AddRequest, the complete scan button and its stop, and RealTime lines sent to the
 * program's listener. Clean scans show only as the bracketed output lines a ScanThread prints,
 * which App.Count counts. For that reason tests wait for Idle and then pump the loop one more
 * second, so that these lines are written before they are counted.
 */
using System;
using System.IO;
using System.Linq;
using Gtk;
using Xunit;

[Collection("App")]
public class ScanTests {
	const string Virus = "Eicar-Test-Signature.UNOFFICIAL";

	[Fact]
	public void QueuedEicarFileIsQuarantinedWithItsRecordAndCleanFilesStay() {
		App.Reset();
		string dir = App.Folder();
		string eicar = App.Eicar(dir + "/Sample.com");
		string[] clean = Enumerable.Range(0, 4).Select(i => App.Write(dir + "/Clean" + i + ".txt", "clean " + i)).ToArray();
		ThreadHub.AddRequest("RT", eicar);
		foreach (string f in clean) ThreadHub.AddRequest("RT", f);
		Assert.True(App.Until(() => App.Idle() && App.Records().Length > 0));
		App.Until(() => false, 1);

		// A record is the original path, the quarantene path and the virus name, joined by bars.
		Assert.Equal(new[] { eicar + "|" + Module.localPath + "quarantene/Sample.com|" + Virus }, App.Records());
		Assert.False(File.Exists(eicar));
		Assert.True(File.Exists(Module.localPath + "quarantene/Sample.com"));
		Assert.All(clean, f => Assert.True(File.Exists(f)));
		Assert.Equal(2, ThreadHub.maxThreads);
		// Exactly one OK line per clean file shows that no file was scanned twice.
		Assert.All(clean, f => Assert.Equal(1, App.Count("[" + f + ": OK]")));
		Assert.False(App.Working());
	}

	[Fact]
	public void VirusFoundTakesAnAbsolutePathOfEitherKindAndDropsOtherOutput() {
		App.Reset();
		// A drive path with a colon and spaces parses as well as a Unix path, while the error line
		// and a FOUND line with no moved line add no record.
		ThreadHub.VirusFound("C:\\Users\\a b\\x.com: Win.Test FOUND\nC:\\Users\\a b\\x.com: moved to 'C:\\q\\x.com'");
		ThreadHub.VirusFound("/home/a b/x.com: Win.Test FOUND\n/home/a b/x.com: moved to '/q/x.com'");
		ThreadHub.VirusFound("ERROR: Could not connect to clamd on 127.0.0.1: Connection refused");
		ThreadHub.VirusFound("/home/x.com: Win.Test FOUND");
		Assert.Equal(new[] { "C:\\Users\\a b\\x.com|C:\\q\\x.com|Win.Test", "/home/a b/x.com|/q/x.com|Win.Test" }, App.Records());
	}

	[Fact]
	public void CompleteScanQueuesEveryFileOfTheSystemDriveAndTheBarCountsThem() {
		App.Reset();
		string root = App.Folder();
		string top = App.Eicar(root + "/Top.com");
		string deep = App.Eicar(root + "/A/B/Deep.com");
		// i % 3 spreads the 30 clean files ten each over the root, A and A/B.
		string[] clean = Enumerable.Range(0, 30).Select(i => App.Write(root + (i % 3 == 0 ? "" : i % 3 == 1 ? "/A" : "/A/B") + "/File" + i + ".txt", "clean")).ToArray();
		// The complete scan walks the folder named by SystemDrive, so pointing it at root limits
		// the walk to these 32 files.
		Environment.SetEnvironmentVariable("SystemDrive", root);
		try {
			MainWindow w = App.Window();
			App.Field<Button>(w, "btnAvCompleteScan").Click();
			Assert.True(App.Until(() => App.Records().Length == 2 && App.Idle()));
			App.Until(() => false, 1);
			Assert.Equal(1.0, App.Field<ProgressBar>(w, "barAvScan").Fraction, 3);
			// The records are ordered by path length because the root file's path is shorter than
			// the deep file's.
			Assert.Equal(new[] { top, deep }, App.Records().Select(r => r.Split('|')[0]).OrderBy(p => p.Length));
			Assert.All(clean, f => Assert.Equal(1, App.Count("[" + f + ": OK]")));
		} finally {
			Environment.SetEnvironmentVariable("SystemDrive", null);
			App.CloseWindow();
		}
	}

	[Fact]
	public void StopEmptiesTheQueueAndScansNothingAfterTheRunningFiles() {
		App.Reset();
		string root = App.Folder();
		for (int i = 0; i < 1000; i++) App.Write(root + "/D" + (i % 10) + "/F" + i, "clean");
		Environment.SetEnvironmentVariable("SystemDrive", root);
		try {
			MainWindow w = App.Window();
			// Walk lines from earlier tests are counted first, so the wait below reacts only to
			// this scan's walk.
			int walks = App.Count("       ScanFolder      *");
			App.Field<Button>(w, "btnAvCompleteScan").Click();
			Assert.True(App.Until(() => App.Count("       ScanFolder      *") > walks && App.Working()));
			App.Field<Button>(w, "btnAvCompleteScanStop").Click();
			int scanned = App.Count(": OK]");
			Assert.True(App.Until(App.Idle));
			App.Until(() => false, 1);
			// Only the files already running when Stop is clicked may finish, and there are at
			// most maxThreads of them.
			Assert.InRange(App.Count(": OK]") - scanned, 0, ThreadHub.maxThreads);
			Assert.True(scanned < 900);
			Assert.False(App.Working());
		} finally {
			Environment.SetEnvironmentVariable("SystemDrive", null);
			App.CloseWindow();
		}
	}

	[Fact]
	public void RealTimeRequestOnTheBusIsScannedUnlessARuleExcludesIt() {
		string dir = App.Folder();
		App.Reset("EFL:" + dir + "/Excluded");
		string excluded = App.Eicar(dir + "/Excluded/E.com");
		string scanned = App.Eicar(dir + "/Scanned/S.com");
		// A path to a missing file is still answered with 200 OK.
		Assert.Equal("200 OK", App.Send("RealTime|" + dir + "/Gone.com"));
		App.Send("RealTime|" + excluded);
		App.Send("RealTime|" + scanned);
		Assert.True(App.Until(() => App.Records().Length == 1 && App.Idle()));
		Assert.Equal(scanned, App.Records()[0].Split('|')[0]);
		Assert.True(File.Exists(excluded));
	}
}
