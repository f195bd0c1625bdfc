/*
 * Tests of the main window and tray icon: the tray click opening and closing the window, the left
 * menu buttons choosing pages of tabMenu and tabMain, settings written under conf/openav and read
 * back by a new window, and the tray menu's Informations item.
 */
using System.IO;
using System.Linq;
using Gtk;
using Xunit;

[Collection("App")]
public class WindowTests {
	static void Click(string button) {
		App.Field<Button>(Module.MainWin, button).Click();
	}

	static int[] Pages() {
		return new[] { App.Field<Notebook>(Module.MainWin, "tabMenu").CurrentPage, App.Field<Notebook>(Module.MainWin, "tabMain").CurrentPage };
	}

	[Fact]
	public void TrayIconShowsTheNormalIconAndItsClickOpensAndClosesTheMainWindow() {
		// Closing first makes the next activate open the window, since each tray activate toggles
		// it.
		App.CloseWindow();
		Assert.False(App.Working());
		Assert.True(App.Window().Visible);
		App.CloseWindow();
		Assert.Null(Module.MainWin);
	}

	[Fact]
	public void StartsWithItsTrayIconsFromAnotherWorkingFolder() {
		string cwd = Directory.GetCurrentDirectory();
		Directory.SetCurrentDirectory(Path.GetTempPath());
		try {
			// A second Module built from another working folder must still find its icons and show
			// the normal one.
			new Module();
			Module.setTrayIcon(false);
		} finally {
			Directory.SetCurrentDirectory(cwd);
		}
		Assert.False(App.Working());
	}

	[Fact]
	public void LeftMenuReachesAllFourPages() {
		App.Window();
		Click("btnScanner1");
		// Each pair is the tabMenu page, then the tabMain page.
		Assert.Equal(new[] { 1, 2 }, Pages());
		Click("btnUpdate2");
		Assert.Equal(new[] { 2, 3 }, Pages());
		Click("btnDefence3");
		Assert.Equal(new[] { 0, 0 }, Pages());
		Click("btnQuarantene");
		Assert.Equal(new[] { 0, 1 }, Pages());
		Click("btnProtectionFile");
		Assert.Equal(new[] { 0, 0 }, Pages());
		// These clicks only have to run without failing, and the next assertion checks where
		// button5 leads from tabMain page 0.
		Click("btnScanner1");
		Click("btnUpdate2");
		Click("btnDefence3");
		Click("btnUpdate1");
		Click("btnScanner3");
		Click("btnDefence2");
		Click("btnUpdate1");
		App.Field<Notebook>(Module.MainWin, "tabMain").CurrentPage = 0;
		Click("button5");
		Assert.Equal(new[] { 2, 3 }, Pages());
	}

	[Fact]
	public void SettingsAreWrittenUnderConfOpenavAndShownAfterARestart() {
		string[] files = { "enableavfile", "threads", "enableappupdate", "updateday", "enabledbupdate" };
		string[] shipped = files.Select(f => File.ReadAllText(App.Conf("openav/" + f))).ToArray();
		try {
			MainWindow w = App.Window();
			bool av = App.Field<CheckButton>(w, "chkAvFileScan").Active;
			App.Field<CheckButton>(w, "chkAvFileScan").Click();
			App.Field<SpinButton>(w, "nThreads").Value = 5;
			App.Field<CheckButton>(w, "chkAppUpdate").Click();
			App.Field<SpinButton>(w, "nAvUpdate").Value = 12;
			App.Field<CheckButton>(w, "chkDbUpdate").Click();
			// Each file holds the new value as text: enableavfile flips from whatever value was
			// shipped, and the two update boxes are expected to go from off to on.
			Assert.Equal(new[] { av ? "0" : "1", "5", "1", "12", "1" }, files.Select(f => File.ReadAllText(App.Conf("openav/" + f))).ToArray());

			App.CloseWindow();
			// A fresh window has to read the values back from the files.
			w = App.Window();
			Assert.Equal(!av, App.Field<CheckButton>(w, "chkAvFileScan").Active);
			Assert.Equal("5", App.Field<SpinButton>(w, "nThreads").Text);
			Assert.True(App.Field<CheckButton>(w, "chkAppUpdate").Active);
			Assert.Equal(12, App.Field<SpinButton>(w, "nAvUpdate").ValueAsInt);
			Assert.True(App.Field<CheckButton>(w, "chkDbUpdate").Active);
		} finally {
			App.CloseWindow();
			for (int i = 0; i < files.Length; i++) File.WriteAllText(App.Conf("openav/" + files[i]), shipped[i]);
		}
	}

	[Fact]
	public void InformationsInTheTrayMenuOpensTheAuthorsWindow() {
		GLib.Signal.Emit(App.Field<StatusIcon>(typeof(Module), "trayIcon1"), "popup-menu", 3u, 0u);
		Menu menu = Window.ListToplevels().Select(t => t.Child).OfType<Menu>().Last();
		// Activating the item opens the authors window, which is destroyed afterwards so that
		// later runs find exactly one visible instance.
		menu.Children.OfType<MenuItem>().First(i => ((Label)i.Child).Text == "Informations").Activate();
		menu.Popdown();
		Window authors = Window.ListToplevels().OfType<WindowAuthors>().Single(a => a.Visible);
		Assert.Equal("Authors", authors.Title);
		authors.Destroy();
	}
}
