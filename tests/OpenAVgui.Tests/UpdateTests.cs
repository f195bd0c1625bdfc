/*
 * Tests of the database update: a manual update, a silent one whose freshclam writes a lot of
 * output, and the start-up check that uses the files under conf/openav to decide whether a silent
 * update is due. Whether an update ran is read from lastupdate, which holds the date in the same
 * form as Today.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

[Collection("App")]
public class UpdateTests {
	static string Today = DateTime.Now.ToString("yyyyMMdd");

	[Fact]
	public void UpdateNowBringsTheStandInsDatabaseAndWritesTheDate() {
		File.WriteAllText(Module.localPath + "signatures.hdb", "0123456789abcdef0123456789abcdef:1:Old\n");
		File.SetLastWriteTime(Module.localPath + "signatures.hdb", new DateTime(2020, 1, 1));
		File.WriteAllText(App.Conf("openav/lastupdate"), "20000101");
		new Update(true);
		Assert.True(App.Until(() => !Update.Working, 120));
		// Substring(25) drops the 18 characters of "DatabaseCustomURL " and seven more, leaving a
		// path that the test reads directly.
		string url = File.ReadAllLines(Module.localPath + "freshclam.conf").Single(l => l.StartsWith("DatabaseCustomURL ")).Substring(25);
		Assert.Equal(File.ReadAllText(url), File.ReadAllText(Module.localPath + "signatures.hdb"));
		Assert.Equal(Today, File.ReadAllText(App.Conf("openav/lastupdate")));
	}

	[Fact]
	public void SilentUpdateEndsWhenFreshclamWritesMoreThanThePipeHolds() {
		string freshclam = Module.localPath + "freshclam.exe", shipped = File.ReadAllText(freshclam);
		try {
			// The script prints 20000 lines, more output than a pipe buffer holds, so the update
			// ends only if its output is read.
			File.WriteAllText(freshclam, "#!/bin/sh\nseq 20000\n");
			Update.Start(false);
			Assert.True(App.Until(() => !Update.Working, 30));
		} finally {
			File.WriteAllText(freshclam, shipped);
		}
	}

	// Update(false) at start: whether the silent update ran shows in lastupdate.
	static bool RunsAtStart(bool ticked, DateTime last, int days) {
		File.WriteAllText(App.Conf("openav/enabledbupdate"), ticked ? "1" : "0");
		File.WriteAllText(App.Conf("openav/updateday"), days.ToString());
		File.WriteAllText(App.Conf("openav/lastupdate"), last.ToString("yyyyMMdd"));
		new Update(false);
		Assert.True(App.Until(() => !Update.Working, 120));
		return File.ReadAllText(App.Conf("openav/lastupdate")) == Today;
	}

	[Fact]
	public void ScheduledUpdateRunsWhenTheDaysHavePassed() {
		string[] shipped = new[] { "enabledbupdate", "updateday", "lastupdate" }.Select(f => File.ReadAllText(App.Conf("openav/" + f))).ToArray();
		try {
			Assert.True(RunsAtStart(true, DateTime.Today.AddDays(-7), 7));
			Assert.False(RunsAtStart(true, DateTime.Today.AddDays(-6), 7));
			// This is the last day of the previous month, with days set one past the gap, so a
			// change of month alone must not start an update.
			DateTime lastOfPreviousMonth = DateTime.Today.AddDays(-DateTime.Today.Day);
			Assert.False(RunsAtStart(true, lastOfPreviousMonth, (DateTime.Today - lastOfPreviousMonth).Days + 1));
			Assert.False(RunsAtStart(false, DateTime.Today.AddDays(-30), 7));
		} finally {
			File.WriteAllText(App.Conf("openav/enabledbupdate"), shipped[0]);
			File.WriteAllText(App.Conf("openav/updateday"), shipped[1]);
			File.WriteAllText(App.Conf("openav/lastupdate"), shipped[2]);
		}
	}
}
