/*
 * Tests of the quarantene page, the six rule categories of the rules tree and FileEvent.canScan,
 * run in the shared App collection against a live clamd. Files are quarantined through
 * ThreadHub.AddRequest and checked against QuaranteneRules records. Window controls are reached
 * through App.Field, and each test starts from App.Reset so that rules and records from earlier
 * tests do not carry over.
 */
using System.IO;
using System.Linq;
using Gtk;
using Xunit;

[Collection("App")]
public class QuaranteneTests {
	/// <summary>
	/// Records are counted before the request, so index before is the record this scan adds, and
	/// the test below treats its path as the quarantined copy.
	/// </summary>
	static string Quarantine(string path) {
		App.Eicar(path);
		int before = App.Records().Length;
		ThreadHub.AddRequest("RT", path);
		Assert.True(App.Until(() => App.Records().Length > before && App.Idle()));
		return new QuaranteneRules().GetActualPath(before);
	}

	static void Select(TreeView tree, string path) {
		tree.SetCursor(new TreePath(path), null, false);
	}

	static string[][] Rows(TreeView tree) {
		// Every column is read as a string, so this works only for models whose columns are all
		// strings.
		return ((ListStore)tree.Model).Cast<object[]>().Select(r => r.Cast<string>().ToArray()).ToArray();
	}

	[Fact]
	public void QuarantenePageListsRemovesAndRestoresWithAnException() {
		App.Reset();
		string dir = App.Folder();
		string kept = Quarantine(dir + "/Kept.com");
		string removed = Quarantine(dir + "/Removed.com");
		MainWindow w = App.Window();
		try {
			App.Until(() => false, 0);
			App.Field<Button>(w, "btnQuarantene").Click();
			TreeView tree = App.Field<TreeView>(w, "treeQuarantene");
			// Rows come in the order the files were quarantined: the virus name, then the original
			// path.
			Assert.Equal(new[] { new[] { "Eicar-Test-Signature.UNOFFICIAL", dir + "/Kept.com" }, new[] { "Eicar-Test-Signature.UNOFFICIAL", dir + "/Removed.com" } }, Rows(tree));

			// Row 1 is Removed.com, and removing it deletes both its quarantined copy and its row.
			Select(tree, "1");
			App.Field<Button>(w, "btnQuaranteneRemove").Click();
			Assert.False(File.Exists(removed));
			Assert.Single(Rows(tree));

			// Restore moves Kept.com back and adds an EFI rule for it, so canScan then refuses the
			// restored file.
			Select(tree, "0");
			App.Field<Button>(w, "btnQuaranteneRestore").Click();
			Assert.Empty(Rows(tree));
			Assert.Empty(new QuaranteneRules().GetAll());
			Assert.False(File.Exists(kept));
			Assert.True(File.Exists(dir + "/Kept.com"));
			Assert.Equal(new[] { dir + "/Kept.com" }, new AvFileRules().GetStartWith("EFI", false));
			Assert.False(FileEvent.canScan(dir + "/Kept.com"));
		} finally {
			App.CloseWindow();
		}
	}

	[Fact]
	public void AddAndRemoveChangeEachOfTheSixRuleCategories() {
		App.Reset();
		// Index i is both the rule prefix and the category's top-level row in treeAvRules, so a
		// rule added under row i shows up as child i:0.
		string[] prefixes = { "EFI", "EFL", "EEX", "AFI", "AFL", "AEX" };
		MainWindow w = App.Window();
		try {
			TreeView tree = App.Field<TreeView>(w, "treeAvRules");
			for (int i = 0; i < prefixes.Length; i++) {
				Select(tree, i.ToString());
				App.Field<Entry>(w, "txtAvRule").Text = "/Rule" + i;
				App.Field<Button>(w, "btnAvRuleAdd").Click();
				Assert.Equal(new[] { "/Rule" + i }, new AvFileRules().GetStartWith(prefixes[i], false));
				TreeIter row;
				tree.Model.GetIter(out row, new TreePath(i + ":0"));
				Assert.Equal("/Rule" + i, tree.Model.GetValue(row, 0));
			}
			for (int i = 0; i < prefixes.Length; i++) {
				// The tree is expanded on each pass so that child row i:0 can take the cursor.
				tree.ExpandAll();
				Select(tree, i + ":0");
				App.Field<Button>(w, "btnAvRuleRemove").Click();
				Assert.Empty(new AvFileRules().GetStartWith(prefixes[i], false));
				TreeIter category;
				tree.Model.GetIter(out category, new TreePath(i.ToString()));
				Assert.Equal(0, tree.Model.IterNChildren(category));
			}
		} finally {
			App.CloseWindow();
		}
	}

	[Fact]
	public void CanScanAppliesEachRuleKindWithoutRegardToCase() {
		string dir = App.Folder();
		string a = App.Write(dir + "/Only/A.Com", "a");
		string b = App.Write(dir + "/Other/B.txt", "b");
		App.Reset();
		Assert.True(FileEvent.canScan(a) && FileEvent.canScan(b));
		Assert.False(FileEvent.canScan(dir));
		// Each rule kind, with capitals where the user typed them: whether A.Com and B.txt are scanned.
		var rules = new[] { ("EFI:" + a, false, true), ("EFL:" + dir + "/ONLY", false, true), ("EEX:.TXT", true, false), ("AFI:" + b, false, true), ("AFL:" + dir + "/Only", true, false), ("AEX:.com", true, false) };
		foreach (var rule in rules) {
			// Reset takes the three letters before the colon as the prefix and the rest as the
			// rule text, and it replaces the previous rule.
			App.Reset(rule.Item1);
			Assert.Equal(new[] { rule.Item2, rule.Item3 }, new[] { FileEvent.canScan(a), FileEvent.canScan(b) });
		}
		// A Scan only file rule leaves the Scan only folders in force.
		App.Reset("AFI:" + b, "AFL:" + dir + "/Only");
		Assert.True(FileEvent.canScan(a) && FileEvent.canScan(b));
		App.Reset();
	}
}
