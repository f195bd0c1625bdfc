/*
 * Builds the whole main window in code. Small static factories create named widgets with
 * translated text, and the placement helpers put them into boxes, fixed containers and notebooks
 * at a given position. Build places a banner image above a row that holds two notebooks with
 * hidden tabs: a menu column (tabMenu) and a content area (tabMain). Pages in these notebooks
 * change only through the click handlers wired at the end. Each menu page repeats the same three
 * section blocks, and only its own section is open and shows link buttons. Handlers are connected
 * after the window is shown, so none of the setup above them triggers them.
 */
using System;
using Gtk;
using Mono.Unix;

public partial class MainWindow
{
	/// <summary>
	/// Root container of the window: the banner image on top, then hbox1 holding the menu column
	/// and the content notebook side by side.
	/// </summary>
	private Gtk.VBox vbox1;
	private Gtk.Image image1;
	private Gtk.HBox hbox1;
	private Gtk.VBox vbox2;
	/// <summary>
	/// Menu notebook with its tabs hidden; pages 0, 1 and 2 hold the Defence, Scanner and Update
	/// menus, each with its own section drawn open.
	/// </summary>
	private Gtk.Notebook tabMenu;
	private Gtk.VBox vbox3;
	private Gtk.Fixed fixed6;
	private Gtk.Image image7;
	private Gtk.Label label8;
	private Gtk.Button btnProtectionFile;
	private Gtk.Label label10;
	private Gtk.Button btnQuarantene;
	private Gtk.Label label7;
	private Gtk.Fixed fixed7;
	private Gtk.Image image8;
	private Gtk.Button btnScanner1;
	private Gtk.Label label14;
	private Gtk.Fixed fixed8;
	private Gtk.Image image9;
	private Gtk.Button btnUpdate1;
	private Gtk.Label label9;
	private Gtk.Fixed fixed2;
	private Gtk.Label label1;
	private Gtk.VBox vbox4;
	private Gtk.Fixed fixed12;
	private Gtk.Image image12;
	private Gtk.Button btnDefence2;
	private Gtk.Label label20;
	private Gtk.Fixed fixed13;
	private Gtk.Image image13;
	private Gtk.Label label16;
	private Gtk.Button button4;
	private Gtk.Label label30;
	private Gtk.Fixed fixed14;
	private Gtk.Image image14;
	private Gtk.Button btnUpdate2;
	private Gtk.Label label21;
	private Gtk.Fixed fixed15;
	private Gtk.Label label3;
	private Gtk.VBox vbox5;
	private Gtk.Fixed fixed3;
	private Gtk.Image image2;
	private Gtk.Button btnDefence3;
	private Gtk.Label label12;
	private Gtk.Fixed fixed4;
	private Gtk.Image image3;
	private Gtk.Button btnScanner3;
	private Gtk.Label label13;
	private Gtk.Fixed fixed16;
	private Gtk.Image image4;
	private Gtk.Label label22;
	private Gtk.Button button5;
	private Gtk.Label label31;
	private Gtk.Fixed fixed17;
	private Gtk.Label label11;
	private Gtk.Fixed fixed1;
	/// <summary>
	/// Content notebook with its tabs hidden; pages 0 to 3 hold the antivirus rules, the quarantine
	/// list, the complete scan and the update settings.
	/// </summary>
	private Gtk.Notebook tabMain;
	private Gtk.Fixed fixed5;
	private Gtk.Image image6;
	private Gtk.CheckButton chkAvFileScan;
	private Gtk.Label label6;
	/// <summary>
	/// Thread-count spin button, loaded from and saved to the threads setting file by the
	/// MainWindow constructor and OnNThreadsValueChanged.
	/// </summary>
	private Gtk.SpinButton nThreads;
	private Gtk.ScrolledWindow GtkScrolledWindow;
	private Gtk.TreeView treeAvRules;
	private Gtk.Alignment alignment3;
	private Gtk.HBox hbox2;
	private Gtk.Button btnAvRuleRemove;
	private Gtk.Label label23;
	private Gtk.Entry txtAvRule;
	private Gtk.Button btnAvRuleAdd;
	private Gtk.Label label2;
	private Gtk.Fixed fixed10;
	private Gtk.Image image10;
	private Gtk.Label label15;
	private Gtk.ScrolledWindow GtkScrolledWindow1;
	private Gtk.TreeView treeQuarantene;
	private Gtk.Alignment alignment4;
	private Gtk.HBox hbox3;
	private Gtk.Button btnQuaranteneRemove;
	private Gtk.Fixed fixed9;
	private Gtk.Button btnQuaranteneRestore;
	private Gtk.Label label4;
	private Gtk.Fixed fixed11;
	private Gtk.Image image5;
	private Gtk.Label label25;
	private Gtk.Alignment alignment2;
	private Gtk.HBox hbox6;
	private Gtk.Button btnAvCompleteScan;
	/// <summary>
	/// Complete scan progress bar, filled through SetAvScanPer and ScanAnsware with a fraction from
	/// 0 to 1.
	/// </summary>
	private Gtk.ProgressBar barAvScan;
	private Gtk.Button btnAvCompleteScanStop;
	private Gtk.Label label19;
	private Gtk.Label label5;
	private Gtk.Fixed fixed19;
	private Gtk.Image image11;
	private Gtk.CheckButton chkAppUpdate;
	private Gtk.Alignment alignment5;
	private Gtk.HBox hbox4;
	private Gtk.CheckButton chkDbUpdate;
	private Gtk.SpinButton nAvUpdate;
	private Gtk.Label label32;
	private Gtk.Alignment alignment1;
	private Gtk.HBox hbox5;
	private Gtk.Button btnUpdateNow;
	/// <summary>
	/// Update progress bar, hidden at the end of Build and filled through SetAvUpdatePer.
	/// </summary>
	private Gtk.ProgressBar barDbUpdate;
	private Gtk.Label label24;

	/// <summary>
	/// Resolves the file against the application base directory, not the working directory, so
	/// "./top.png" becomes BaseDirectory joined with "./top.png". A missing or unreadable image
	/// makes the Pixbuf constructor throw, which stops Build partway.
	/// </summary>
	private static Gdk.Pixbuf LoadPixbuf (string file)
	{
		return new Gdk.Pixbuf (System.IO.Path.Combine (AppDomain.CurrentDomain.BaseDirectory, file));
	}

	/// <summary>
	/// Gives the image a name and loads its picture through LoadPixbuf, so every image path in
	/// Build is relative to the application directory.
	/// </summary>
	private static Gtk.Image NewImage (string name, string file)
	{
		Gtk.Image image = new Gtk.Image ();
		image.Name = name;
		image.Pixbuf = LoadPixbuf (file);
		return image;
	}

	/// <summary>
	/// Setting HasWindow to false makes the container windowless, so it draws on its parent's
	/// window instead of creating its own.
	/// </summary>
	private static Gtk.Fixed NewFixed (string name)
	{
		Gtk.Fixed f = new Gtk.Fixed ();
		f.Name = name;
		f.HasWindow = false;
		return f;
	}

	/// <summary>
	/// Text goes through Catalog.GetString for translation. With markup on, tags such as &lt;b&gt;
	/// in the text are rendered as formatting instead of shown literally.
	/// </summary>
	private static Gtk.Label NewLabel (string name, string text, bool markup)
	{
		Gtk.Label label = new Gtk.Label ();
		label.Name = name;
		label.LabelProp = Catalog.GetString (text);
		if (markup) {
			label.UseMarkup = true;
		}
		return label;
	}

	/// <summary>
	/// Xalign 0 keeps the text at the left edge of whatever width its parent gives it; the link
	/// labels inside the fixed-width flat buttons use this.
	/// </summary>
	private static Gtk.Label NewLeftLabel (string name, string text)
	{
		Gtk.Label label = new Gtk.Label ();
		label.Name = name;
		label.Xalign = 0f;
		label.LabelProp = Catalog.GetString (text);
		return label;
	}

	/// <summary>
	/// Wraps a label in a borderless button so it looks like a menu link. A width of 0 or less
	/// keeps the natural width. The open menu blocks pass 194, so their links line up at one width.
	/// </summary>
	private static Gtk.Button NewFlatButton (string name, Gtk.Label content, int width)
	{
		Gtk.Button button = new Gtk.Button ();
		if (width > 0) {
			button.WidthRequest = width;
		}
		button.CanFocus = true;
		button.Name = name;
		button.Relief = Gtk.ReliefStyle.None;
		button.Add (content);
		button.Label = null;
		return button;
	}

	/// <summary>
	/// UseUnderline lets an underscore in the translated text mark a mnemonic key instead of being
	/// shown.
	/// </summary>
	private static Gtk.Button NewButton (string name, string text)
	{
		Gtk.Button button = new Gtk.Button ();
		button.CanFocus = true;
		button.Name = name;
		button.UseUnderline = true;
		button.Label = Catalog.GetString (text);
		return button;
	}

	/// <summary>
	/// Check button with a visible indicator box; its translated label also takes an underscore
	/// mnemonic.
	/// </summary>
	private static Gtk.CheckButton NewCheck (string name, string text)
	{
		Gtk.CheckButton check = new Gtk.CheckButton ();
		check.CanFocus = true;
		check.Name = name;
		check.Label = Catalog.GetString (text);
		check.DrawIndicator = true;
		check.UseUnderline = true;
		return check;
	}

	/// <summary>
	/// Shared box defaults: a name and 6 pixels of spacing between children; the VBox factory below
	/// does the same vertically.
	/// </summary>
	private static Gtk.HBox NewHBox (string name)
	{
		Gtk.HBox box = new Gtk.HBox ();
		box.Name = name;
		box.Spacing = 6;
		return box;
	}

	private static Gtk.VBox NewVBox (string name)
	{
		Gtk.VBox box = new Gtk.VBox ();
		box.Name = name;
		box.Spacing = 6;
		return box;
	}

	/// <summary>
	/// Scale 1 on both axes stretches the single child over the whole requested width. This gives
	/// each button row a fixed total width, such as 338, inside a Fixed container.
	/// </summary>
	private static Gtk.Alignment NewAlignment (string name, int width)
	{
		Gtk.Alignment alignment = new Gtk.Alignment (0.5f, 0.5f, 1f, 1f);
		alignment.WidthRequest = width;
		alignment.Name = name;
		return alignment;
	}

	/// <summary>
	/// Adds the child, then sets its slot through its BoxChild properties. Box.Add packs with
	/// expand and fill on, so expand true keeps that and the child takes spare space. False turns
	/// both off, so the child keeps its natural size. Example: an empty Fixed added with true at
	/// position 3 takes the height left below the three menu blocks.
	/// </summary>
	private static void AddToBox (Gtk.Box box, Gtk.Widget child, int position, bool expand)
	{
		box.Add (child);
		Gtk.Box.BoxChild c = (Gtk.Box.BoxChild)box [child];
		c.Position = position;
		if (!expand) {
			c.Expand = false;
			c.Fill = false;
		}
	}

	/// <summary>
	/// Fixed places children at absolute pixel offsets, set through FixedChild after the child is
	/// added. Negative values are allowed: a Y of -1 lifts the child one pixel above the
	/// container's top edge.
	/// </summary>
	private static void PutInFixed (Gtk.Fixed container, Gtk.Widget child, int x, int y)
	{
		container.Add (child);
		Gtk.Fixed.FixedChild c = (Gtk.Fixed.FixedChild)container [child];
		c.X = x;
		c.Y = y;
	}

	/// <summary>
	/// Appends the page and moves it only when position is above 0, because the first page appended
	/// already sits at 0. The translated tab label is never visible, since both notebooks hide
	/// their tabs; it is returned only so Build can store it in a field.
	/// </summary>
	private static Gtk.Label AddPage (Gtk.Notebook book, Gtk.Widget page, int position, string labelName, string labelText)
	{
		book.Add (page);
		if (position > 0) {
			Gtk.Notebook.NotebookChild c = (Gtk.Notebook.NotebookChild)book [page];
			c.Position = position;
		}
		Gtk.Label tab = new Gtk.Label ();
		tab.Name = labelName;
		tab.LabelProp = Catalog.GetString (labelText);
		book.SetTabLabel (page, tab);
		tab.ShowAll ();
		return tab;
	}

	protected virtual void Build ()
	{
		Stetic.Gui.Initialize (this);
		// Widget MainWindow
		this.Name = "MainWindow";
		this.Title = Catalog.GetString ("OpenAV");
		this.Icon = LoadPixbuf ("./trayicon-normal.png");
		this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
		// Resizing is turned off because the content sits at fixed pixel positions over background
		// images sized for this window.
		this.Resizable = false;
		this.AllowGrow = false;
		this.vbox1 = NewVBox ("vbox1");
		this.vbox1.BorderWidth = 6;
		this.image1 = NewImage ("image1", "./top.png");
		AddToBox (this.vbox1, this.image1, 0, false);
		this.hbox1 = NewHBox ("hbox1");
		this.vbox2 = NewVBox ("vbox2");
		this.tabMenu = new Gtk.Notebook ();
		this.tabMenu.CanFocus = true;
		this.tabMenu.Name = "tabMenu";
		this.tabMenu.CurrentPage = 2;
		this.tabMenu.ShowBorder = false;
		// With the tab strip hidden, code is the only way to change page: the menu click handlers
		// and ShowInterface.
		this.tabMenu.ShowTabs = false;

		// menu page: defence
		this.vbox3 = NewVBox ("vbox3");
		this.fixed6 = NewFixed ("fixed6");
		this.image7 = NewImage ("image7", "./menu-open.png");
		// The background image goes in first at 0,0, so the heading and link buttons placed
		// afterwards are drawn on top of it.
		this.fixed6.Add (this.image7);
		this.label8 = NewLabel ("label8", "<b>Defence</b>", true);
		// In the open section, the heading is a plain label, because that menu page is already
		// showing. The closed sections below use a flat button in its place to switch menu pages.
		PutInFixed (this.fixed6, this.label8, 8, 5);
		this.label10 = NewLeftLabel ("label10", "Antivirus");
		this.btnProtectionFile = NewFlatButton ("btnProtectionFile", this.label10, 194);
		PutInFixed (this.fixed6, this.btnProtectionFile, 8, 32);
		this.label7 = NewLeftLabel ("label7", "Quarantene");
		this.btnQuarantene = NewFlatButton ("btnQuarantene", this.label7, 194);
		PutInFixed (this.fixed6, this.btnQuarantene, 8, 65);
		AddToBox (this.vbox3, this.fixed6, 0, false);
		this.fixed7 = NewFixed ("fixed7");
		this.image8 = NewImage ("image8", "./menu-closed.png");
		this.fixed7.Add (this.image8);
		this.label14 = NewLabel ("label14", "<b>Scanner</b>", true);
		this.btnScanner1 = NewFlatButton ("btnScanner1", this.label14, 0);
		// Closed-section header button laid over the collapsed image. Its handler calls
		// ShowInterface(1, 2): the Scanner menu and the complete scan page.
		PutInFixed (this.fixed7, this.btnScanner1, 4, -1);
		AddToBox (this.vbox3, this.fixed7, 1, false);
		this.fixed8 = NewFixed ("fixed8");
		this.image9 = NewImage ("image9", "./menu-closed.png");
		this.fixed8.Add (this.image9);
		this.label9 = NewLabel ("label9", "<b>Update</b>", true);
		this.btnUpdate1 = NewFlatButton ("btnUpdate1", this.label9, 0);
		PutInFixed (this.fixed8, this.btnUpdate1, 5, -1);
		AddToBox (this.vbox3, this.fixed8, 2, false);
		this.fixed2 = NewFixed ("fixed2");
		// Empty expanding spacer under the three blocks, keeping them packed at the top of the
		// column.
		AddToBox (this.vbox3, this.fixed2, 3, true);
		// AddPage ignores position 0, which is fine because this is the first page added to
		// tabMenu.
		this.label1 = AddPage (this.tabMenu, this.vbox3, 0, "label1", "page1");

		// menu page: scanner
		this.vbox4 = NewVBox ("vbox4");
		this.fixed12 = NewFixed ("fixed12");
		this.image12 = NewImage ("image12", "./menu-closed.png");
		this.fixed12.Add (this.image12);
		this.label20 = NewLabel ("label20", "<b>Defence</b>", true);
		this.btnDefence2 = NewFlatButton ("btnDefence2", this.label20, 0);
		// Switches back to the Defence menu and the antivirus page through ShowInterface(0, 0).
		PutInFixed (this.fixed12, this.btnDefence2, 5, -1);
		AddToBox (this.vbox4, this.fixed12, 0, false);
		this.fixed13 = NewFixed ("fixed13");
		this.image13 = NewImage ("image13", "./menu-open.png");
		this.fixed13.Add (this.image13);
		this.label16 = NewLabel ("label16", "<b>Scanner</b>", true);
		PutInFixed (this.fixed13, this.label16, 8, 5);
		this.label30 = NewLeftLabel ("label30", "Complete scan");
		this.button4 = NewFlatButton ("button4", this.label30, 194);
		PutInFixed (this.fixed13, this.button4, 8, 32);
		AddToBox (this.vbox4, this.fixed13, 1, false);
		this.fixed14 = NewFixed ("fixed14");
		this.image14 = NewImage ("image14", "./menu-closed.png");
		this.fixed14.Add (this.image14);
		this.label21 = NewLabel ("label21", "<b>Update</b>", true);
		this.btnUpdate2 = NewFlatButton ("btnUpdate2", this.label21, 0);
		PutInFixed (this.fixed14, this.btnUpdate2, 5, -1);
		AddToBox (this.vbox4, this.fixed14, 2, false);
		this.fixed15 = NewFixed ("fixed15");
		AddToBox (this.vbox4, this.fixed15, 3, true);
		// Position 1 is applied, placing this page after the Defence menu page.
		this.label3 = AddPage (this.tabMenu, this.vbox4, 1, "label3", "page2");

		// menu page: update
		this.vbox5 = NewVBox ("vbox5");
		this.fixed3 = NewFixed ("fixed3");
		this.image2 = NewImage ("image2", "./menu-closed.png");
		this.fixed3.Add (this.image2);
		this.label12 = NewLabel ("label12", "<b>Defence</b>", true);
		this.btnDefence3 = NewFlatButton ("btnDefence3", this.label12, 0);
		// Same header as on the Scanner page: switches to the Defence menu and the antivirus
		// content page.
		PutInFixed (this.fixed3, this.btnDefence3, 5, -1);
		AddToBox (this.vbox5, this.fixed3, 0, false);
		this.fixed4 = NewFixed ("fixed4");
		this.image3 = NewImage ("image3", "./menu-closed.png");
		this.fixed4.Add (this.image3);
		this.label13 = NewLabel ("label13", "<b>Scanner</b>", true);
		this.btnScanner3 = NewFlatButton ("btnScanner3", this.label13, 0);
		PutInFixed (this.fixed4, this.btnScanner3, 5, -1);
		AddToBox (this.vbox5, this.fixed4, 1, false);
		this.fixed16 = NewFixed ("fixed16");
		this.image4 = NewImage ("image4", "./menu-open.png");
		this.fixed16.Add (this.image4);
		this.label22 = NewLabel ("label22", "<b>Update</b>", true);
		PutInFixed (this.fixed16, this.label22, 8, 5);
		this.label31 = NewLeftLabel ("label31", "Application update");
		this.button5 = NewFlatButton ("button5", this.label31, 194);
		// The link sits at Y 35 on this page, against 32 for the Defence and Scanner links.
		PutInFixed (this.fixed16, this.button5, 8, 35);
		AddToBox (this.vbox5, this.fixed16, 2, false);
		this.fixed17 = NewFixed ("fixed17");
		AddToBox (this.vbox5, this.fixed17, 3, true);
		this.label11 = AddPage (this.tabMenu, this.vbox5, 2, "label11", "page3");

		// The menu notebook expands to fill vbox2, with a 6-pixel-high Fixed beneath it as
		// padding. vbox2 itself keeps its natural width inside hbox1.
		AddToBox (this.vbox2, this.tabMenu, 0, true);
		this.fixed1 = NewFixed ("fixed1");
		this.fixed1.HeightRequest = 6;
		AddToBox (this.vbox2, this.fixed1, 1, false);
		AddToBox (this.hbox1, this.vbox2, 0, false);

		this.tabMain = new Gtk.Notebook ();
		this.tabMain.CanFocus = true;
		this.tabMain.Name = "tabMain";
		this.tabMain.CurrentPage = 0;
		this.tabMain.ShowBorder = false;
		this.tabMain.ShowTabs = false;

		// main page: antivirus
		this.fixed5 = NewFixed ("fixed5");
		this.image6 = NewImage ("image6", "./main.png");
		this.fixed5.Add (this.image6);
		this.chkAvFileScan = NewCheck ("chkAvFileScan", "Enable");
		PutInFixed (this.fixed5, this.chkAvFileScan, 3, 3);
		this.label6 = NewLabel ("label6", "Max parallel scan", false);
		PutInFixed (this.fixed5, this.label6, 12, 39);
		// Built with lower bound 1, upper bound 8 and step 1, starting at 1. The MainWindow
		// constructor then overwrites the value with the saved thread count.
		this.nThreads = new Gtk.SpinButton (1d, 8d, 1d);
		this.nThreads.CanFocus = true;
		this.nThreads.Name = "nThreads";
		this.nThreads.Adjustment.PageIncrement = 2d;
		this.nThreads.Adjustment.PageSize = 2d;
		this.nThreads.ClimbRate = 1d;
		this.nThreads.Numeric = true;
		this.nThreads.Value = 1d;
		PutInFixed (this.fixed5, this.nThreads, 295, 34);
		this.GtkScrolledWindow = new Gtk.ScrolledWindow ();
		// Fixed size for the rule tree area, which scrolls when the rules outgrow 338 by 229
		// pixels.
		this.GtkScrolledWindow.WidthRequest = 338;
		this.GtkScrolledWindow.HeightRequest = 229;
		this.GtkScrolledWindow.Name = "GtkScrolledWindow";
		this.GtkScrolledWindow.ShadowType = Gtk.ShadowType.In;
		// Only the empty view is created here; its column and model are built by reloadRuleAv.
		this.treeAvRules = new Gtk.TreeView ();
		this.treeAvRules.CanFocus = true;
		this.treeAvRules.Name = "treeAvRules";
		this.GtkScrolledWindow.Add (this.treeAvRules);
		PutInFixed (this.fixed5, this.GtkScrolledWindow, 12, 73);
		this.alignment3 = NewAlignment ("alignment3", 335);
		this.hbox2 = NewHBox ("hbox2");
		this.btnAvRuleRemove = NewButton ("btnAvRuleRemove", "Remove");
		AddToBox (this.hbox2, this.btnAvRuleRemove, 0, false);
		this.label23 = NewLabel ("label23", "select category", false);
		AddToBox (this.hbox2, this.label23, 1, false);
		this.txtAvRule = new Gtk.Entry ();
		this.txtAvRule.CanFocus = true;
		this.txtAvRule.Name = "txtAvRule";
		this.txtAvRule.IsEditable = true;
		this.txtAvRule.HasFrame = false;
		this.txtAvRule.InvisibleChar = '●';
		// The entry is the only expanding child in this row. It takes all the width left over
		// after the Remove button, the label and the Add button.
		AddToBox (this.hbox2, this.txtAvRule, 2, true);
		this.btnAvRuleAdd = NewButton ("btnAvRuleAdd", "Add");
		AddToBox (this.hbox2, this.btnAvRuleAdd, 3, false);
		this.alignment3.Add (this.hbox2);
		// Y 312 places the rule button row just below the scrolled tree, which starts at 73 and is
		// 229 pixels high.
		PutInFixed (this.fixed5, this.alignment3, 12, 312);
		this.label2 = AddPage (this.tabMain, this.fixed5, 0, "label2", "page1");

		// main page: quarantene
		this.fixed10 = NewFixed ("fixed10");
		this.image10 = NewImage ("image10", "./main.png");
		this.fixed10.Add (this.image10);
		this.label15 = NewLabel ("label15", "Quarantene", false);
		PutInFixed (this.fixed10, this.label15, 8, 5);
		this.GtkScrolledWindow1 = new Gtk.ScrolledWindow ();
		this.GtkScrolledWindow1.WidthRequest = 342;
		this.GtkScrolledWindow1.HeightRequest = 265;
		this.GtkScrolledWindow1.Name = "GtkScrolledWindow1";
		this.GtkScrolledWindow1.ShadowType = Gtk.ShadowType.In;
		// Only the empty view is created here; its two columns and model are built by
		// reloadQuaranteneGui.
		this.treeQuarantene = new Gtk.TreeView ();
		this.treeQuarantene.CanFocus = true;
		this.treeQuarantene.Name = "treeQuarantene";
		this.GtkScrolledWindow1.Add (this.treeQuarantene);
		PutInFixed (this.fixed10, this.GtkScrolledWindow1, 11, 37);
		this.alignment4 = NewAlignment ("alignment4", 338);
		this.hbox3 = NewHBox ("hbox3");
		this.btnQuaranteneRemove = NewButton ("btnQuaranteneRemove", "Remove");
		AddToBox (this.hbox3, this.btnQuaranteneRemove, 0, false);
		this.fixed9 = NewFixed ("fixed9");
		// An empty expanding Fixed between the two buttons pushes Restore to the right end of the
		// row.
		AddToBox (this.hbox3, this.fixed9, 1, true);
		this.btnQuaranteneRestore = NewButton ("btnQuaranteneRestore", "Restore and add exception");
		AddToBox (this.hbox3, this.btnQuaranteneRestore, 2, false);
		this.alignment4.Add (this.hbox3);
		PutInFixed (this.fixed10, this.alignment4, 12, 311);
		this.label4 = AddPage (this.tabMain, this.fixed10, 1, "label4", "page2");

		// main page: complete scan
		this.fixed11 = NewFixed ("fixed11");
		this.image5 = NewImage ("image5", "./main.png");
		this.fixed11.Add (this.image5);
		this.label25 = NewLabel ("label25", "Complete scan", false);
		PutInFixed (this.fixed11, this.label25, 8, 5);
		this.alignment2 = NewAlignment ("alignment2", 338);
		this.hbox6 = NewHBox ("hbox6");
		this.btnAvCompleteScan = NewButton ("btnAvCompleteScan", "Execute");
		AddToBox (this.hbox6, this.btnAvCompleteScan, 0, false);
		this.barAvScan = new Gtk.ProgressBar ();
		this.barAvScan.Name = "barAvScan";
		this.barAvScan.Text = "";
		AddToBox (this.hbox6, this.barAvScan, 1, true);
		this.btnAvCompleteScanStop = new Gtk.Button ();
		this.btnAvCompleteScanStop.CanFocus = true;
		this.btnAvCompleteScanStop.Name = "btnAvCompleteScanStop";
		// With UseStock on, the label "gtk-stop" names a stock item, so GTK shows its standard
		// icon and translated text instead of the literal string.
		this.btnAvCompleteScanStop.UseStock = true;
		this.btnAvCompleteScanStop.UseUnderline = true;
		this.btnAvCompleteScanStop.Label = "gtk-stop";
		AddToBox (this.hbox6, this.btnAvCompleteScanStop, 2, false);
		this.alignment2.Add (this.hbox6);
		PutInFixed (this.fixed11, this.alignment2, 12, 50);
		this.label19 = NewLabel ("label19", "Is suggested to apply this procedure only if you think that is present a virus on you computer, or if it is a datacenter", false);
		this.label19.WidthRequest = 338;
		this.label19.Wrap = true;
		PutInFixed (this.fixed11, this.label19, 12, 111);
		this.label5 = AddPage (this.tabMain, this.fixed11, 2, "label5", "page4");

		// main page: update
		this.fixed19 = NewFixed ("fixed19");
		this.image11 = NewImage ("image11", "./main.png");
		this.fixed19.Add (this.image11);
		this.chkAppUpdate = NewCheck ("chkAppUpdate", "Update antivirus engine with OpenUpdate");
		PutInFixed (this.fixed19, this.chkAppUpdate, 12, 123);
		this.alignment5 = NewAlignment ("alignment5", 338);
		this.hbox4 = NewHBox ("hbox4");
		this.chkDbUpdate = NewCheck ("chkDbUpdate", "Update antivirus databse evry");
		AddToBox (this.hbox4, this.chkDbUpdate, 0, true);
		// Interval spin button built with bounds 0 and 100 and step 1. The number sits before the
		// "days" label and is saved by OnNAvUpdateValueChanged.
		this.nAvUpdate = new Gtk.SpinButton (0d, 100d, 1d);
		this.nAvUpdate.CanFocus = true;
		this.nAvUpdate.Name = "nAvUpdate";
		this.nAvUpdate.Adjustment.PageIncrement = 10d;
		this.nAvUpdate.Adjustment.PageSize = 10d;
		this.nAvUpdate.ClimbRate = 1d;
		this.nAvUpdate.Numeric = true;
		this.nAvUpdate.Value = 1d;
		AddToBox (this.hbox4, this.nAvUpdate, 1, false);
		this.label32 = NewLabel ("label32", "days", false);
		AddToBox (this.hbox4, this.label32, 2, false);
		this.alignment5.Add (this.hbox4);
		PutInFixed (this.fixed19, this.alignment5, 12, 42);
		this.alignment1 = NewAlignment ("alignment1", 338);
		this.hbox5 = NewHBox ("hbox5");
		this.btnUpdateNow = NewButton ("btnUpdateNow", "Execute");
		AddToBox (this.hbox5, this.btnUpdateNow, 0, false);
		this.barDbUpdate = new Gtk.ProgressBar ();
		this.barDbUpdate.Name = "barDbUpdate";
		AddToBox (this.hbox5, this.barDbUpdate, 1, true);
		this.alignment1.Add (this.hbox5);
		PutInFixed (this.fixed19, this.alignment1, 12, 83);
		// The update settings page goes in at position 3, after the complete scan page.
		this.label24 = AddPage (this.tabMain, this.fixed19, 3, "label24", "page3");

		AddToBox (this.hbox1, this.tabMain, 1, false);
		AddToBox (this.vbox1, this.hbox1, 1, false);
		this.Add (this.vbox1);
		// ShowAll makes every widget under the root visible. GTK widgets start hidden, so without
		// this the window would open empty.
		if (this.Child != null) {
			this.Child.ShowAll ();
		}
		this.DefaultWidth = 594;
		this.DefaultHeight = 417;
		// Hidden after ShowAll, which would otherwise show it; nothing in Build shows it again.
		this.barDbUpdate.Hide ();
		this.Show ();
		// Handlers are attached only after every widget property is set, so none of the setup
		// above triggers them. The MainWindow constructor still changes values after Build, which
		// is why the saving handlers check guiRedy.
		this.btnProtectionFile.Clicked += new System.EventHandler (this.OnBtnProtectionFileClicked);
		this.btnQuarantene.Clicked += new System.EventHandler (this.OnBtnQuaranteneClicked);
		this.btnScanner1.Clicked += new System.EventHandler (this.OnBtnScanner1Clicked);
		this.btnUpdate1.Clicked += new System.EventHandler (this.OnBtnUpdate1Clicked);
		this.btnDefence2.Clicked += new System.EventHandler (this.OnBtnDefence2Clicked);
		this.btnUpdate2.Clicked += new System.EventHandler (this.OnBtnUpdate2Clicked);
		this.btnDefence3.Clicked += new System.EventHandler (this.OnBtnDefence3Clicked);
		this.btnScanner3.Clicked += new System.EventHandler (this.OnBtnScanner3Clicked);
		this.chkAvFileScan.Clicked += new System.EventHandler (this.OnChkAvFileScanClicked);
		this.nThreads.ValueChanged += new System.EventHandler (this.OnNThreadsValueChanged);
		this.treeAvRules.CursorChanged += new System.EventHandler (this.OnTreeAvRulesCursorChanged);
		this.btnAvRuleRemove.Clicked += new System.EventHandler (this.OnBtnAvRuleRemoveClicked);
		this.btnAvRuleAdd.Clicked += new System.EventHandler (this.OnBtnAvRuleAddClicked);
		this.treeQuarantene.CursorChanged += new System.EventHandler (this.OnTreeQuaranteneCursorChanged);
		this.btnQuaranteneRemove.Clicked += new System.EventHandler (this.OnBtnQuaranteneRemoveClicked);
		this.btnQuaranteneRestore.Clicked += new System.EventHandler (this.OnBtnQuaranteneRestoreClicked);
		this.btnAvCompleteScan.Clicked += new System.EventHandler (this.OnBtnAvCompleteScanClicked);
		this.btnAvCompleteScanStop.Clicked += new System.EventHandler (this.OnBtnAvCompleteScanStopClicked);
		this.chkAppUpdate.Clicked += new System.EventHandler (this.OnChkAppUpdateClicked);
		this.chkDbUpdate.Clicked += new System.EventHandler (this.OnChkDbUpdateClicked);
		this.nAvUpdate.ValueChanged += new System.EventHandler (this.OnNAvUpdateValueChanged);
		this.btnUpdateNow.Clicked += new System.EventHandler (this.OnBtnUpdateNowClicked);
		// button5 is the only link on the Update menu. It shows content page 3 and leaves the menu
		// page unchanged.
		this.button5.Clicked += new System.EventHandler (this.OnBtnUpdateClicked);
	}
}
