/*
 * Drives the main window at run time. The constructor builds the widgets, fills the rule tree and
 * the quarantine list, and loads settings from files in the conf/openav folder under
 * Module.localPath. Handlers write each setting back to its file only once guiRedy is set, because
 * loading values in the constructor raises the same events. The two trees store the last selected
 * row in lastAvRules and lastQuarantene, which the Add, Remove and Restore buttons read. Each
 * reload and each ShowInterface call clears both, so a row path from a rebuilt model is not
 * reused.
 */
using System;
using System.IO;
using Gtk;

public partial class MainWindow: Gtk.Window
{	
	/// <summary>
	/// The columns are kept so the next reload can remove them before appending new ones; otherwise
	/// each reload would add another copy.
	/// </summary>
	private TreeViewColumn avRuleColumn;
	private TreeViewColumn quaranteneNameColumn;
	private TreeViewColumn quaranteneDirColumn;
	/// <summary>
	/// False until the first reload, when the view has no column yet to remove.
	/// </summary>
	private bool avRuleGuiUsed = false;
	private bool quaranteneGuiUsed = false;
	/// <summary>
	/// TreePath string of the last rule row selected: "2" for a category, "2:3" for rule 3 under
	/// it. Null means nothing selected since the last reload.
	/// </summary>
	private string lastAvRules = null;
	/// <summary>
	/// Row index of the last quarantine entry selected; -1 means none.
	/// </summary>
	private int lastQuarantene = -1;
	
	/// <summary>
	/// Set at the end of the constructor. While it is false, the handlers that write files or start
	/// work do nothing.
	/// </summary>
	private bool guiRedy=false;

	public MainWindow () : base(Gtk.WindowType.Toplevel)
	{	
		Build ();
		// The lists are filled before the settings are loaded; both reloads also reset the two
		// selection fields.
		reloadQuaranteneGui();
		reloadRuleAv();
		// Setting Active and Value here raises Clicked and ValueChanged, and the guiRedy check
		// stops those handlers from writing the values straight back.
		chkAvFileScan.Active=getConfBool(Module.localPath+"conf"+System.IO.Path.DirectorySeparatorChar+"openav"+System.IO.Path.DirectorySeparatorChar+"enableavfile");
		// The thread count is set as text, which the spin button parses. nAvUpdate below uses
		// Int32.Parse instead, which throws FormatException unless the file holds a plain integer.
		nThreads.Text=new FileFS(Module.localPath+"conf"+System.IO.Path.DirectorySeparatorChar+"openav"+System.IO.Path.DirectorySeparatorChar+"threads").Read().Trim();
		chkAppUpdate.Active=getConfBool(Module.localPath+"conf"+System.IO.Path.DirectorySeparatorChar+"openav"+System.IO.Path.DirectorySeparatorChar+"enableappupdate");
		nAvUpdate.Value=Int32.Parse(new FileFS(Module.localPath+"conf"+System.IO.Path.DirectorySeparatorChar+"openav"+System.IO.Path.DirectorySeparatorChar+"updateday").Read().Trim());
		chkDbUpdate.Active=getConfBool(Module.localPath+"conf"+System.IO.Path.DirectorySeparatorChar+"openav"+System.IO.Path.DirectorySeparatorChar+"enabledbupdate");
		guiRedy=true;
	}
	
	/// <summary>
	/// Stores the flag as "1" or "0", the only two values getConfBool tells apart.
	/// </summary>
	private void setConfBool(string file,bool b){
		if(b){
			FileFS f=new FileFS(file);
			f.Write("1");
		}else{
			FileFS f=new FileFS(file);
			f.Write("0");
		}
	}
	
	/// <summary>
	/// True only when the trimmed contents are exactly "1". For example, "1\n" gives true, while
	/// "true" or "0" give false.
	/// </summary>
	private bool getConfBool(string file){
		FileFS f=new FileFS(file);
		return (f.Read().Trim()=="1")?true:false;
	}
	
	//manage rules AV
	public void reloadRuleAv(){
		// Both selections are cleared because their row paths point into the model about to be
		// replaced.
		lastAvRules=null;
		lastQuarantene=-1;
		if(avRuleGuiUsed){
			treeAvRules.RemoveColumn(avRuleColumn);
		}else{
			avRuleGuiUsed=true;
		}
		avRuleColumn= new TreeViewColumn();
       	avRuleColumn.Title = "Rules";
        CellRendererText avRuleRow = new CellRendererText();
        avRuleColumn.PackStart(avRuleRow, true);
        treeAvRules.AppendColumn (avRuleColumn);
        avRuleColumn.AddAttribute(avRuleRow, "text", 0);
		// The store has two string columns, but only column 0 is rendered, through the attribute
		// set above.
		TreeStore store = new TreeStore (typeof (string),typeof(string));
		
		// The six category rows are added in a fixed order, 0 to 5. The Add and Remove handlers
		// map the first number of the selected path back to a prefix by this same order, so any
		// reordering here must be matched there.
		TreeIter row =store.AppendValues("Excluded files");
		AvFileRules rules=new AvFileRules();
		string[] load=rules.GetStartWith("EFI",false);
		for(int i=0;i<load.Length;i++){
			store.AppendValues(row,load[i]);
		}
		row =store.AppendValues("Excluded folders");
		load=rules.GetStartWith("EFL",false);
		for(int i=0;i<load.Length;i++){
			store.AppendValues(row,load[i]);
		}
		row =store.AppendValues("Exluded extension");
		load=rules.GetStartWith("EEX",false);
		for(int i=0;i<load.Length;i++){
			store.AppendValues(row,load[i]);
		}
		
		row =store.AppendValues("Scan only file");
		load=rules.GetStartWith("AFI",false);
		for(int i=0;i<load.Length;i++){
			store.AppendValues(row,load[i]);
		}
		row =store.AppendValues("Scan only folder");
		load=rules.GetStartWith("AFL",false);
		for(int i=0;i<load.Length;i++){
			store.AppendValues(row,load[i]);
		}
		row =store.AppendValues("Scan only extension");
		load=rules.GetStartWith("AEX",false);
		for(int i=0;i<load.Length;i++){
			store.AppendValues(row,load[i]);
		}
		treeAvRules.Model = store;
	}
	
	
	//manage rule quarantene
	public void reloadQuaranteneGui(){
		lastAvRules=null;
		lastQuarantene=-1;
		if(quaranteneGuiUsed){
			treeQuarantene.RemoveColumn(quaranteneNameColumn);
			treeQuarantene.RemoveColumn(quaranteneDirColumn);
		}else{
			quaranteneGuiUsed=true;
		}
		quaranteneNameColumn= new TreeViewColumn();
       	quaranteneNameColumn.Title = "Virus";
        CellRendererText quaranteneNameRow = new CellRendererText();
        quaranteneNameColumn.PackStart(quaranteneNameRow, true);
		quaranteneDirColumn= new TreeViewColumn();
       	quaranteneDirColumn.Title = "Where found";
        CellRendererText quaranteneDirRow = new CellRendererText();
        quaranteneDirColumn.PackStart(quaranteneDirRow, true);
        treeQuarantene.AppendColumn (quaranteneNameColumn);
		treeQuarantene.AppendColumn (quaranteneDirColumn);
        quaranteneNameColumn.AddAttribute(quaranteneNameRow, "text", 0);
		quaranteneDirColumn.AddAttribute(quaranteneDirRow, "text", 1);
		Gtk.ListStore store = new Gtk.ListStore (typeof (string),typeof(string));
		QuaranteneRules rules=new QuaranteneRules();
		// Each entry is "original path|stored path|virus name": field 2 is shown as the virus column
		// and field 0 as the location column, so every entry needs at least three fields.
		foreach(string record in rules.GetAll()){
			string[] p=record.Split('|');
			store.AppendValues(p[2],p[0]);
		}
		treeQuarantene.Model = store;
	}
	

	
	public void SetAvScanPer(double i,string s){
		// Fraction takes a value from 0 to 1.
		barAvScan.Fraction=i;
	}
	
	public void SetAvUpdatePer(double i,string s){
		barDbUpdate.Fraction=i;
	}
	
	public void ScanAnsware(string prefix,double i,double tot){
		// Converts a count into a fraction: 25 of 200 gives 0.125, an eighth-filled bar. Double
		// division by a tot of 0 gives infinity or NaN rather than an exception.
		SetAvScanPer(i/tot,"");
	}
	protected virtual void OnBtnUpdate1Clicked (object sender, System.EventArgs e)
	{
		// Menu page 2 (Update) with content page 3 (update settings); the second Update header
		// below does the same.
		ShowInterface(2,3);
	}

	protected virtual void OnBtnUpdate2Clicked (object sender, System.EventArgs e)
	{
		ShowInterface(2,3);
	}

	protected virtual void OnBtnScanner1Clicked (object sender, System.EventArgs e)
	{
		// Menu page 1 (Scanner) with content page 2 (complete scan).
		ShowInterface(1,2);
	}

	protected virtual void OnBtnScanner3Clicked (object sender, System.EventArgs e)
	{
		ShowInterface(1,2);
	}

	protected virtual void OnBtnProtectionFileClicked (object sender, System.EventArgs e)
	{
		// Changes only the content page; the menu page and both selections stay as they are.
		tabMain.CurrentPage=0;
	}

	protected virtual void OnBtnQuaranteneClicked (object sender, System.EventArgs e)
	{
		tabMain.CurrentPage=1;
	}

	protected virtual void OnBtnDefence3Clicked (object sender, System.EventArgs e)
	{
		ShowInterface(0,0);
	}

	protected virtual void OnBtnDefence2Clicked (object sender, System.EventArgs e)
	{
		ShowInterface(0,0);
	}

	/// <summary>
	/// Switching pages also clears both selections, so a row chosen before the switch cannot drive
	/// a later Add, Remove or Restore.
	/// </summary>
	private void ShowInterface(int menu,int main){
		tabMain.CurrentPage=main;
		tabMenu.CurrentPage=menu;
		lastAvRules=null;
		lastQuarantene=-1;
	}
	
	
	protected virtual void OnNThreadsValueChanged (object sender, System.EventArgs e)
	{
		if(guiRedy){
			FileFS f=new FileFS(Module.localPath+"conf"+System.IO.Path.DirectorySeparatorChar+"openav"+System.IO.Path.DirectorySeparatorChar+"threads");
			// Writes the displayed text rather than Value, so the file holds exactly what the spin
			// button shows and the constructor reads it back as text.
			f.Write(nThreads.Text);
		}
	}

	/// <summary>
	/// The root of the system drive that Complete scan walks: %SystemDrive% and a separator ("C:\" on
	/// Windows), the file system root where SystemDrive is unset.
	/// </summary>
	private static string SystemRoot(){
		return Environment.GetEnvironmentVariable("SystemDrive")+System.IO.Path.DirectorySeparatorChar;
	}

	protected virtual void OnBtnAvCompleteScanClicked (object sender, System.EventArgs e)
	{
		if(guiRedy){
			ScanFolder scan=new ScanFolder(SystemRoot());
		}
	}

	protected virtual void OnChkAvFileScanClicked (object sender, System.EventArgs e)
	{
		if(guiRedy){
			setConfBool(Module.localPath+"conf"+System.IO.Path.DirectorySeparatorChar+"openav"+System.IO.Path.DirectorySeparatorChar+"enableavfile",chkAvFileScan.Active);
		}
	}

	protected virtual void OnChkAppUpdateClicked (object sender, System.EventArgs e)
	{
		if(guiRedy){
			setConfBool(Module.localPath+"conf"+System.IO.Path.DirectorySeparatorChar+"openav"+System.IO.Path.DirectorySeparatorChar+"enableappupdate",chkAppUpdate.Active);
		}
	}
	
	protected virtual void OnBtnUpdateClicked (object sender, System.EventArgs e)
	{
		tabMain.CurrentPage=3;
	}

	protected virtual void OnBtnAvCompleteScanStopClicked (object sender, System.EventArgs e)
	{
		if(guiRedy){
			// Passes the same root string that the Execute button scans.
			ThreadHub.UndoScan(SystemRoot());
		}
	}

	protected virtual void OnBtnUpdateNowClicked (object sender, System.EventArgs e)
	{
		if(guiRedy){
			new Update(true);
		}
	}

	protected virtual void OnNAvUpdateValueChanged (object sender, System.EventArgs e)
	{
		if(guiRedy){
			FileFS f=new FileFS(Module.localPath+"conf"+System.IO.Path.DirectorySeparatorChar+"openav"+System.IO.Path.DirectorySeparatorChar+"updateday");
			f.Write(nAvUpdate.Text);
		}
	}

	protected virtual void OnChkDbUpdateClicked (object sender, System.EventArgs e)
	{
		if(guiRedy){
			setConfBool(Module.localPath+"conf"+System.IO.Path.DirectorySeparatorChar+"openav"+System.IO.Path.DirectorySeparatorChar+"enabledbupdate",chkDbUpdate.Active);
		}
	}
	
	//manage av
	protected virtual void OnTreeAvRulesCursorChanged (object sender, System.EventArgs e)
	{	
		TreeSelection s=((TreeView)sender).Selection;
		TreeIter iter;
		Gtk.TreeModel model;
		if(s.GetSelected(out model,out iter)){
			// The path string is "N" for a category row and "N:M" for rule M under category N.
			lastAvRules=model.GetPath(iter).ToString();
		}
	}

	protected virtual void OnBtnAvRuleRemoveClicked (object sender, System.EventArgs e)
	{
		if(lastAvRules!=null){
			string[] indexes=lastAvRules.Split(':');
			// Only rule rows, whose paths have two parts, can be removed; a category row is
			// ignored. Example: "2:3" takes the entry at index 3 of the list fetched for EEX and
			// removes it.
			if(indexes.Length==2){
				AvFileRules rules=new AvFileRules();
				// Only the first digit of the category part is read, which is enough for the six
				// categories 0 to 5.
				if(indexes[0][0]=='0'){
					rules.Remove(rules.GetStartWith("EFI",true)[int.Parse(indexes[1])]);
				}else
				if(indexes[0][0]=='1'){
					rules.Remove(rules.GetStartWith("EFL",true)[int.Parse(indexes[1])]);
				}else
				if(indexes[0][0]=='2'){
					rules.Remove(rules.GetStartWith("EEX",true)[int.Parse(indexes[1])]);
				}else
				if(indexes[0][0]=='3'){
					rules.Remove(rules.GetStartWith("AFI",true)[int.Parse(indexes[1])]);
				}else
				if(indexes[0][0]=='4'){
					rules.Remove(rules.GetStartWith("AFL",true)[int.Parse(indexes[1])]);
				}else
				if(indexes[0][0]=='5'){
					rules.Remove(rules.GetStartWith("AEX",true)[int.Parse(indexes[1])]);
				}
				// Rebuilding the tree clears lastAvRules, so another removal needs a new
				// selection.
				reloadRuleAv();
				FileEvent.RefreshExluded();
			}
		}
	}

	protected virtual void OnBtnAvRuleAddClicked (object sender, System.EventArgs e)
	{
		if(lastAvRules!=null){
			string[] indexes=lastAvRules.Split(':');
			// Either a category row or a rule row selects the category. Paths "4" and "4:1" both
			// add the entry text as an AFL rule.
			if(indexes.Length==1||indexes.Length==2){
				AvFileRules rules=new AvFileRules();
				if(indexes[0][0]=='0'){
					rules.Add("EFI",txtAvRule.Text);
				}else
				if(indexes[0][0]=='1'){
					rules.Add("EFL",txtAvRule.Text);
				}else
				if(indexes[0][0]=='2'){
					rules.Add("EEX",txtAvRule.Text);
				}else
				if(indexes[0][0]=='3'){
					rules.Add("AFI",txtAvRule.Text);
				}else
				if(indexes[0][0]=='4'){
					rules.Add("AFL",txtAvRule.Text);
				}else
				if(indexes[0][0]=='5'){
					rules.Add("AEX",txtAvRule.Text);
				}
				reloadRuleAv();
				FileEvent.RefreshExluded();
			}
		}
	}

	//manage quarantene
	protected virtual void OnTreeQuaranteneCursorChanged (object sender, System.EventArgs e)
	{
		TreeSelection s=((TreeView)sender).Selection;
		TreeIter iter;
		Gtk.TreeModel model;
		if(s.GetSelected(out model,out iter)){
			// A ListStore path is a single index such as "4", so it parses straight to an int that
			// matches the record position used by QuaranteneRules.
			lastQuarantene=int.Parse(model.GetPath(iter).ToString());
		}
	}

	protected virtual void OnBtnQuaranteneRemoveClicked (object sender, System.EventArgs e)
	{
		if(lastQuarantene!=-1){
			QuaranteneRules quarantene=new QuaranteneRules();
			// The stored copy is deleted first. The record is dropped and the list reloaded only
			// when the delete succeeds, so after a failure the entry stays listed.
			string actualPath=quarantene.GetActualPath(lastQuarantene);
			FileFS fm=new FileFS(actualPath);
			if(fm.Remove()){
				quarantene.Remove(lastQuarantene);
				reloadQuaranteneGui();
			}else{
				Console.WriteLine("Erase fails for access file exception");
			}
		}
	}

	protected virtual void OnBtnQuaranteneRestoreClicked (object sender, System.EventArgs e)
	{
		if(lastQuarantene!=-1){
			//first of all add the file exception
			QuaranteneRules quarantene=new QuaranteneRules();
			// Field 0 is the original path and field 1 the stored copy, following the record
			// layout read in reloadQuaranteneGui.
			string[] v=quarantene.Get(lastQuarantene).Split('|');
			AvFileRules avRules=new AvFileRules();
			avRules.Add("EFI",v[0]);
			// The exclusion list is refreshed before the file reappears at its original path.
			FileEvent.RefreshExluded();
			FileFS fm=new FileFS(v[1]);
			// Moves the stored copy back to its original path. On success the record is dropped
			// and both views are rebuilt; the rule tree needs this because it now holds the new
			// exclusion.
			if(fm.Move(v[0])){
				quarantene.Remove(lastQuarantene);
				reloadQuaranteneGui();
				reloadRuleAv();
			}else{
				Console.WriteLine("Quarantene restore fails for access file exception");
			}
		}
	}
}
