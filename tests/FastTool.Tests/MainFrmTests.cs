/*
 * Drives MainFrm, the support tool's main window, through xUnit. Each test gets a new window,
 * built after the constructor has written the version values, a dirty-file list, two filesets and
 * a state dump under a temporary DebugLogDir. Private controls and handlers are reached by
 * reflection through Get and Call. Answer closes the modal boxes a handler opens and returns their
 * captions, so a test can assert which boxes came up and in what order. List contents are mostly
 * compared after sorting, so no test depends on the order the window adds items in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using FastTool;
using Xunit;

// The support tool's jobs, run through MainFrm's own handlers on a shown window (needs a display:
// Xvfb). Each test writes the registry values and tafsState.xml the TAFS driver would give.
public class MainFrmTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), "fasttool-" + Guid.NewGuid().ToString("N"));
    readonly MainFrm frm;

    public MainFrmTests()
    {
        // Rewritten on every construction, so a value deleted by one test, such as Version_BUILD,
        // is back for the next; the label joins the five values as "4 . 2 . 0 . 1 - 310".
        RegistryKey k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Briririo");
        k.SetValue("Version_MAJ", "4"); k.SetValue("Version_MIN", "2"); k.SetValue("Version_PATCH", "0");
        k.SetValue("Version_FIX", "1"); k.SetValue("Version_BUILD", "310"); k.SetValue("DebugLogDir", dir);
        // The TAFS tree is removed first, so the value "9" added by one test and the value deleted
        // by another do not reach the next test.
        Registry.LocalMachine.DeleteSubKeyTree("TAFS", false);
        k = Registry.LocalMachine.CreateSubKey(@"TAFS\DirtyFiles");
        // Each value is a path in UTF-16 between zero bytes; for example @"L:\fs1\a.txt" is 12
        // characters, so 24 bytes, and Bin(4, …, 4) makes 32.
        k.SetValue("1", Bin(4, @"L:\fs1\a.txt", 4)); k.SetValue("2", Bin(4, @"L:\fs1\b.doc", 4)); k.SetValue("3", Bin(4, @"L:\fs2\c.txt", 4));
        k = Registry.LocalMachine.CreateSubKey(@"TAFS\FileSets\fsa");
        k.SetValue("0:0", new byte[32]); k.SetValue("1:1", Bin(32, @"L:\fs1\a.txt", 0)); k.SetValue("1:2", Bin(32, @"L:\fs1\b.doc", 0));
        k = Registry.LocalMachine.CreateSubKey(@"TAFS\FileSets\fsb");
        k.SetValue("2:1", Bin(32, @"L:\fs2\c.txt", 0));
        Directory.CreateDirectory(dir);
        // The dump holds two FCB entries, one with an object name and one without, and 501 log
        // entries for the tests of the XML pane.
        File.WriteAllText(Path.Combine(dir, "tafsState.xml"), "<TAFSFsdStateInfo><TAFSFsdGlobalInfo>" +
            "<NTCSFsdFlags>0x00000021</NTCSFsdFlags><MaxWGBytes>5242880</MaxWGBytes></TAFSFsdGlobalInfo>" +
            "<TAFSFsdVCBInfo><VCBOpenCount>3</VCBOpenCount></TAFSFsdVCBInfo><TAFSFsdFCBRootInfo>" +
            "<TAFSFsdFCBInfo id=\"1\"><FCBFlags>0x00000008</FCBFlags><TAFSFCBFlags>0x20000108</TAFSFCBFlags><PtrCCBList><PtrCCB0>" +
            "<PtrObjectName>\\fs1\\docs\\report.docx</PtrObjectName><CCBFlags>0x90000022</CCBFlags></PtrCCB0></PtrCCBList></TAFSFsdFCBInfo>" +
            "<TAFSFsdFCBInfo id=\"2\"><PtrCCBList><PtrCCB0><CCBFlags>0x0</CCBFlags></PtrCCB0></PtrCCBList></TAFSFsdFCBInfo>" +
            "</TAFSFsdFCBRootInfo><LogHeader><LogVersion>1</LogVersion></LogHeader><LogData>" +
            string.Concat(Enumerable.Range(1, 501).Select(i => "<LogEntry>e" + i + "</LogEntry>")) + "</LogData></TAFSFsdStateInfo>");
        frm = new MainFrm();
        frm.Show();
    }

    public void Dispose()
    {
        frm.Close();
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Builds head zero bytes, then the path's UTF-16 bytes, then tail zero bytes; the array starts
    /// zeroed, so only the path is copied.
    /// </summary>
    static byte[] Bin(int head, string path, int tail)
    {
        byte[] p = Encoding.Unicode.GetBytes(path);
        byte[] b = new byte[head + p.Length + tail];
        Array.Copy(p, 0, b, head, p.Length);
        return b;
    }

    /// <summary>
    /// Reads a private instance field of the window; a wrong name fails with a null reference
    /// rather than a clear message.
    /// </summary>
    T Get<T>(string field) => (T)typeof(MainFrm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frm);

    /// <summary>
    /// Invokes a private handler as if the event fired, with a null sender and empty EventArgs
    /// unless e is given.
    /// </summary>
    void Call(string handler, EventArgs e = null) =>
        typeof(MainFrm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frm, new object[] { null, e ?? EventArgs.Empty });

    // Runs a handler and answers each modal dialog it opens from a timer of the dialog's own loop.
    // Returns the dialogs' captions in order.
    static List<string> Answer(Action run, Action<Form> answer)
    {
        // Forms already open, such as the main window, are left out, so only dialogs the handler
        // opens are answered.
        var before = new HashSet<Form>(Application.OpenForms.Cast<Form>());
        var captions = new List<string>();
        var timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            // A Windows Forms timer ticks on the UI thread, and a modal dialog's loop pumps its
            // messages, so this runs while the handler is blocked in ShowDialog; before.Add is
            // true once per form, so each dialog is answered only once.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                if (f.Visible && before.Add(f)) { captions.Add(f.Text); answer(f); }
        };
        timer.Start();
        try { run(); } finally { timer.Stop(); timer.Dispose(); }
        return captions;
    }

    /// <summary>
    /// Matches the button text exactly, including the &amp; of a mnemonic such as "&amp;Find".
    /// </summary>
    static void Click(Form f, string text) =>
        All(f).OfType<Button>().First(b => b.Text == text).PerformClick();

    static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

    void SelectOption(string text) =>
        Get<TreeView>("treeVwOptions").SelectedNode = Nodes(Get<TreeView>("treeVwOptions").Nodes).First(n => n.Text == text);

    static IEnumerable<TreeNode> Nodes(TreeNodeCollection c) => c.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodes(n.Nodes)));

    static string[] Texts(ListBox l) => l.Items.Cast<object>().Select(o => o.ToString()).ToArray();

    [Fact]
    public void GeneralPane_ShowsHostIpAndVersion_AndReportsAMissingVersionValue()
    {
        Assert.Equal(Dns.GetHostName(), Get<Label>("lblHostNameVal").Text);
        Assert.Equal(Dns.GetHostEntry(Dns.GetHostName()).AddressList[0].ToString(), Get<Label>("lblIPAddrVal").Text);
        Assert.Equal("4 . 2 . 0 . 1 - 310", Get<Label>("lblVersionVal").Text);

        // A second window is built without Version_BUILD: it shows one Error box and leaves the
        // version label empty, while the first window keeps its text.
        Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Briririo", true).DeleteValue("Version_BUILD");
        MainFrm second = null;
        Assert.Equal(new[] { "Error" }, Answer(() => second = new MainFrm(), f => Click(f, "OK")));
        Assert.Equal("", ((Label)second.Controls.Find("lblVersionVal", true)[0]).Text);
        second.Dispose();
    }

    [Fact]
    public void OptionTree_ShowsOnePaneForEachNode()
    {
        SelectOption("List");
        // Each node shows its own pane and hides the other two.
        Assert.True(Get<TabControl>("tabCtrlTAFS").Visible && !Get<Panel>("pnlMain").Visible && !Get<tumleaseUserControl>("tumdlcontrol").Visible);
        SelectOption("Tumsvc");
        Assert.True(Get<tumleaseUserControl>("tumdlcontrol").Visible && !Get<TabControl>("tabCtrlTAFS").Visible && !Get<Panel>("pnlMain").Visible);
        SelectOption("TAFS");
        Assert.True(Get<Panel>("pnlMain").Visible && !Get<TabControl>("tabCtrlTAFS").Visible && !Get<tumleaseUserControl>("tumdlcontrol").Visible);
    }

    [Fact]
    public void ModifiedFileList_ListsDeletesAfterConfirmationSelectsAllAndClears()
    {
        Registry.LocalMachine.OpenSubKey(@"TAFS\DirtyFiles", true).SetValue("9", new byte[12]);
        var list = Get<ListBox>("lstBxDirtyFileList");
        // The extra value "9" makes List_Click show one Error box, yet the three paths from the
        // constructor are still listed.
        Assert.Equal(new[] { "Error" }, Answer(() => Call("List_Click"), f => Click(f, "OK")));
        Assert.Equal(new[] { @"L:\fs1\a.txt", @"L:\fs1\b.doc", @"L:\fs2\c.txt" }, Texts(list).OrderBy(s => s));

        list.SetSelected(list.Items.IndexOf(@"L:\fs1\b.doc"), true);
        // Answering No leaves all three items; the second Delete_Click, answered Yes, removes
        // b.doc from the list and its value "2" from the registry.
        Assert.Equal(new[] { "Confirm" }, Answer(() => Call("Delete_Click"), f => Click(f, "No")));
        Assert.Equal(3, list.Items.Count);
        list.SetSelected(list.Items.IndexOf(@"L:\fs1\b.doc"), true);
        Answer(() => Call("Delete_Click"), f => Click(f, "Yes"));
        Assert.Equal(new[] { @"L:\fs1\a.txt", @"L:\fs2\c.txt" }, Texts(list).OrderBy(s => s));
        Assert.Equal(new[] { "1", "3", "9" }, Registry.LocalMachine.OpenSubKey(@"TAFS\DirtyFiles").GetValueNames().OrderBy(s => s));

        // Checking AllSelect selects both remaining items; Clear_Click empties the list and
        // unchecks the box.
        Get<CheckBox>("AllSelect").Checked = true;
        Assert.Equal(2, list.SelectedItems.Count);
        Call("Clear_Click");
        Assert.Empty(list.Items);
        Assert.False(Get<CheckBox>("AllSelect").Checked);
    }

    [Fact]
    public void DisconnectedOperation_ListsFilesetsAndTheFilesOfTheChosenOne()
    {
        SelectOption("List");
        Get<TabControl>("tabCtrlTAFS").SelectedIndex = 1;
        var sets = Get<ListBox>("lstBxFilesetName");
        Assert.Equal(new[] { "fsa", "fsb" }, Texts(sets).OrderBy(s => s));
        // The bind selects the first fileset, and its files show at once.
        Assert.Equal((string)sets.SelectedItem == "fsa" ? 2 : 1, Texts(Get<ListBox>("lstBxDiscFiles")).Length);

        // Switching to fsb and back raises the selection change, so the file list is rebuilt for
        // fsa.
        sets.SelectedIndex = sets.Items.IndexOf("fsb");
        sets.SelectedIndex = sets.Items.IndexOf("fsa");
        Assert.Equal(new[] { @"L:\fs1\a.txt", @"L:\fs1\b.doc" }, Texts(Get<ListBox>("lstBxDiscFiles")));
        // Expected to be 2, the number of files under fsa.
        Assert.Equal("2", Get<TextBox>("pnl2dctextBox1").Text);
    }

    List<string> ViewXml()
    {
        SelectOption("List");
        Get<TabControl>("tabCtrlTAFS").SelectedIndex = 2;
        return Answer(() => Call("pnl2XMLbtn_Click"), f => Click(f, "OK"));
    }

    string Tooltip(TreeNode field)
    {
        // The handler sets the tooltip on the field's first child, the node holding the value,
        // which is where it is read from.
        Call("trVwXML_NodeMouseClick", new TreeNodeMouseClickEventArgs(field, MouseButtons.Left, 1, 0, 0));
        return field.FirstNode.ToolTipText;
    }

    [Fact]
    public void Xml_LoadsTheDumpExpandsNodesOnSelectionDecodesTooltipsAndClears()
    {
        // tafsutils.exe is not here: its error box comes first, then the loading notice.
        Assert.Equal(new[] { "Exception", "" }, ViewXml());
        var tree = Get<TreeView>("trVwXML");
        TreeNode root = tree.Nodes[0];
        Assert.Equal(new[] { "TAFSFsdGlobalInfo", "TAFSFsdVCBInfo", "TAFSFsdFCBRootInfo", "LogHeader", "LogData" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
        // FCB entries are named by their id attribute; the text is the object name when the entry
        // has one, otherwise the id.
        Assert.Equal(new[] { @"\fs1\docs\report.docx|1", "2|2" }, root.Nodes[2].Nodes.Cast<TreeNode>().Select(n => n.Text + "|" + n.Name));
        // Children of a section are only built when it is selected, so before the selection it has
        // none.
        Assert.Empty(root.Nodes[0].Nodes);

        tree.SelectedNode = root.Nodes[0];
        TreeNode flags = root.Nodes[0].Nodes[0], maxwg = root.Nodes[0].Nodes[1];
        Assert.Equal("0x00000021", flags.FirstNode.Text);
        Assert.Equal("RESOURCE INITIALIZED  | SYSTEM SHUTDOWN  ", Tooltip(flags));
        // 5242880 bytes is 5 × 1024 × 1024, shown as 5MB.
        Assert.Equal("5MB", Tooltip(maxwg));

        tree.SelectedNode = root.Nodes[4];
        // 501 entries were written; the pane keeps MAXLOGENTRIES of them, from e2 to e501, so the
        // oldest is dropped.
        Assert.Equal(MainFrm.MAXLOGENTRIES, root.Nodes[4].Nodes.Count);
        Assert.Equal(new[] { "e2", "e501" }, new[] { root.Nodes[4].FirstNode.Text, root.Nodes[4].LastNode.Text });

        Call("pnl2XMLClrbtn_Click");
        Assert.Empty(tree.Nodes);
    }

    [Fact]
    public void Xml_CcbAndTafsFcbFlagsTooltipsNameTheirHighFlags()
    {
        ViewXml();
        TreeNode entry = Get<TreeView>("trVwXML").Nodes[0].Nodes[2].Nodes[0];
        Get<TreeView>("trVwXML").SelectedNode = entry;
        // Under the FCB entry, Nodes[2] is PtrCCBList, its Nodes[0] is PtrCCB0, and Nodes[1] of
        // that is CCBFlags, after PtrObjectName; entry.Nodes[1] is TAFSFCBFlags, after FCBFlags.
        TreeNode ccbFlags = entry.Nodes[2].Nodes[0].Nodes[1];
        Assert.Equal("CCBFlags", ccbFlags.Text);
        Assert.Equal("CCB_OPENED_FOR_WRITE_THROUGH | CCB_MODIFIED | CCB_DIRECTORY | CCB_TUMSVC_OPEN ", Tooltip(ccbFlags));
        Assert.Equal("SETATTR_UPCALL_PENDING | HARDLINK_UPCALL_PENDING | ASYNC_UPCALL_PENDING ", Tooltip(entry.Nodes[1]));
    }

    [Fact]
    public void Find_FindNextAndFindPrevious_SelectTheMatchInTheListAndTheTree()
    {
        SelectOption("List");
        Call("List_Click");
        var list = Get<ListBox>("lstBxDirtyFileList");
        // Indices are taken from the list as filled, because the test does not sort it; first and
        // second are the first and last fs1 items.
        int first = Texts(list).ToList().FindIndex(s => s.Contains("fs1")), second = Texts(list).ToList().FindLastIndex(s => s.Contains("fs1"));
        Assert.Equal(new[] { "Find" }, Answer(() => Call("mnuEditFind_Click"), f => { f.Controls.Find("txtFind", true)[0].Text = " fs1 "; Click(f, "&Find"); }));
        // The text entered as " fs1 " is stored trimmed.
        Assert.Equal("fs1", frm.searchString);
        Assert.Equal(new[] { first }, list.SelectedIndices.Cast<int>());
        Call("mnuEditFindNext_Click");
        Assert.Equal(new[] { second }, list.SelectedIndices.Cast<int>());
        Call("mnuEditFindPrev_Click");
        Assert.Equal(new[] { first }, list.SelectedIndices.Cast<int>());
        Answer(() => Call("mnuEditFind_Click"), f => { f.Controls.Find("txtFind", true)[0].Text = @"fs2\c"; Click(f, "&Find"); });
        Assert.Equal(new[] { list.Items.IndexOf(@"L:\fs2\c.txt") }, list.SelectedIndices.Cast<int>());

        // After the pane switch, the same dialog searches the XML tree and selects the matching
        // node.
        ViewXml();
        Answer(() => Call("mnuEditFind_Click"), f => { f.Controls.Find("txtFind", true)[0].Text = "report"; Click(f, "&Find"); });
        Assert.Equal(@"\fs1\docs\report.docx", Get<TreeView>("trVwXML").SelectedNode.Text);
    }

    [Fact]
    public void About_Opens()
    {
        Assert.Equal(new[] { "About Support Tool" }, Answer(() => Call("MnMnuItemHAbt_Click"), f => Click(f, "OK")));
    }
}
