/*
 * Main window of a Windows Forms support tool that shows one of three stacked views, chosen by the
 * node picked in the left tree: a general information panel, a tab control, or the embedded
 * tumdlcontrol. The tab control holds three tabs. One lists file paths decoded from binary values
 * under HKLM\TAFS\DirtyFiles and can delete them. One lists filesets and their files through the
 * disconnect helper. One loads an XML file into a tree that fills each node only when it is
 * selected. The dirtyregentryarray table is shared by the list and delete buttons, and dom is
 * loaded by View XML and then queried on every later node selection. The Edit menu's find commands
 * read searchText and searchDown and send the search either to tumdlcontrol or to this form's own
 * findText, depending on the selected view.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using Microsoft.Win32;

namespace FastTool
{
	/// <summary>
	/// Summary description for MainFrm.
	/// </summary>
	public class MainFrm : System.Windows.Forms.Form
	{
        /// <summary>
        /// Upper limit on the LogData children shown in the XML tree. AddLogNodes keeps only the
        /// last MAXLOGENTRIES of them.
        /// </summary>
        public const int MAXLOGENTRIES = 500;
        private System.Windows.Forms.MenuItem MnMnuItemConsole;
        private System.Windows.Forms.MenuItem MnMnuItemCExit;
        private System.Windows.Forms.MainMenu MnMainMnu;
        private System.Windows.Forms.MenuItem MnMnuItemHelp;
        private System.Windows.Forms.MenuItem MnMnuItemHAbt;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.Panel pnlMain;
		private System.Windows.Forms.Label lblHostName;
        private System.Windows.Forms.Label lblIPAddr;
		private System.Windows.Forms.TabControl tabCtrlTAFS;
        private System.Windows.Forms.TabPage tabXML;
		private System.Windows.Forms.TabPage tabDirtyFile;
        private System.Windows.Forms.TabPage tabDisconnectedOperation;
        

        private System.Windows.Forms.ListBox lstBxFilesetName;
        private System.Windows.Forms.Label lblFileSetName;
        private System.Windows.Forms.ListBox lstBxDiscFiles;

        private System.Windows.Forms.CheckBox AllSelect;
        private System.Windows.Forms.Button List;
        private System.Windows.Forms.Button Delete;
        private System.Windows.Forms.Button Clear;
        private System.Windows.Forms.ListBox lstBxDirtyFileList;
        /// <summary>
        /// Maps each registry value name to the path decoded from its bytes. List_Click fills it,
        /// and Delete_Click searches it to turn a displayed path back into the value name it must
        /// delete.
        /// </summary>
        private System.Collections.Hashtable dirtyregentryarray ;
        /// <summary>
        /// Disabled box that shows disconnect.filesetentries for the selected fileset.
        /// </summary>
        private System.Windows.Forms.TextBox pnl2dctextBox1;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Button pnl2XMLClrbtn;
        private System.Windows.Forms.Button pnl2XMLbtn;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TreeView trVwXML;
        
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lblIPAddrVal;
        private System.Windows.Forms.Label lblHostNameVal;
        private System.Windows.Forms.Label lblVersionVal;
        /// <summary>
        /// Left-hand navigation tree. The text of its selected node decides which view is shown and
        /// where find commands are sent.
        /// </summary>
        private System.Windows.Forms.TreeView treeVwOptions;
        
        #region TUMDL
        /// <summary>
        /// Embedded view shown for the "Tumsvc" node; find commands for that node are passed to its
        /// own findText.
        /// </summary>
        private tumleaseUserControl tumdlcontrol;
        #endregion
        private System.Windows.Forms.Label lblDisconnectedFiles;
        private System.Windows.Forms.Label lblTotalEntries;

        private System.Windows.Forms.MenuItem mnuEdit;
        private System.Windows.Forms.MenuItem mnuEditFind;
        /// <summary>
        /// Created once in the constructor and reloaded by each View XML click. trVwXML_AfterSelect
        /// queries it later, so the tree and this document must come from the same load.
        /// </summary>
        private XmlDocument dom;
        /// <summary>
        /// Trimmed search text, kept between Find, Find Next and Find Previous; an empty value
        /// makes Find Next and Find Previous do nothing.
        /// </summary>
        private
            string searchText;
        private System.Windows.Forms.MenuItem mnuEditFindNext;
        private System.Windows.Forms.MenuItem mnuEditFindPrev;
		/// <summary>
		/// InitializeComponent must run first because the label fields written below are created
		/// there. The table and the XmlDocument are created before any event handler can use them.
		/// </summary>
		public MainFrm()
		{
            //
            // Required for Windows Form Designer support
            //
            
            InitializeComponent();
            searchText = "";
            searchDown = true;
            treeVwOptions.Focus();
            dirtyregentryarray = new System.Collections.Hashtable ();
            dom = new System.Xml.XmlDocument();
            //initializing the label with host name, IP Address and FAST version
            lblHostNameVal.Text = FastTool.utils.GetHostByName();
            lblIPAddrVal.Text = FastTool.utils.GetHostIP();
            lblVersionVal.Text = FastTool.utils.Getfastversion();

		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("List");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("TAFS", new System.Windows.Forms.TreeNode[] {
            treeNode1});
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Tumsvc");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Objects", new System.Windows.Forms.TreeNode[] {
            treeNode2,
            treeNode3});
            this.MnMnuItemConsole = new System.Windows.Forms.MenuItem();
            this.MnMnuItemCExit = new System.Windows.Forms.MenuItem();
            this.MnMnuItemHelp = new System.Windows.Forms.MenuItem();
            this.MnMnuItemHAbt = new System.Windows.Forms.MenuItem();
            this.MnMainMnu = new System.Windows.Forms.MainMenu(this.components);
            this.mnuEdit = new System.Windows.Forms.MenuItem();
            this.mnuEditFind = new System.Windows.Forms.MenuItem();
            this.mnuEditFindNext = new System.Windows.Forms.MenuItem();
            this.mnuEditFindPrev = new System.Windows.Forms.MenuItem();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.pnlMain = new System.Windows.Forms.Panel();
            this.lblVersionVal = new System.Windows.Forms.Label();
            this.lblIPAddrVal = new System.Windows.Forms.Label();
            this.lblHostNameVal = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblHostName = new System.Windows.Forms.Label();
            this.lblIPAddr = new System.Windows.Forms.Label();
            this.tabCtrlTAFS = new System.Windows.Forms.TabControl();
            this.tabDirtyFile = new System.Windows.Forms.TabPage();
            this.AllSelect = new System.Windows.Forms.CheckBox();
            this.List = new System.Windows.Forms.Button();
            this.Delete = new System.Windows.Forms.Button();
            this.Clear = new System.Windows.Forms.Button();
            this.lstBxDirtyFileList = new System.Windows.Forms.ListBox();
            this.tabDisconnectedOperation = new System.Windows.Forms.TabPage();
            this.lblTotalEntries = new System.Windows.Forms.Label();
            this.lblDisconnectedFiles = new System.Windows.Forms.Label();
            this.pnl2dctextBox1 = new System.Windows.Forms.TextBox();
            this.lstBxDiscFiles = new System.Windows.Forms.ListBox();
            this.lblFileSetName = new System.Windows.Forms.Label();
            this.lstBxFilesetName = new System.Windows.Forms.ListBox();
            this.tabXML = new System.Windows.Forms.TabPage();
            this.trVwXML = new System.Windows.Forms.TreeView();
            this.pnl2XMLClrbtn = new System.Windows.Forms.Button();
            this.pnl2XMLbtn = new System.Windows.Forms.Button();
            this.treeVwOptions = new System.Windows.Forms.TreeView();
            this.tumdlcontrol = new FastTool.tumleaseUserControl();
            this.pnlMain.SuspendLayout();
            this.tabCtrlTAFS.SuspendLayout();
            this.tabDirtyFile.SuspendLayout();
            this.tabDisconnectedOperation.SuspendLayout();
            this.tabXML.SuspendLayout();
            this.SuspendLayout();
            // 
            // MnMnuItemConsole
            // 
            this.MnMnuItemConsole.Index = 0;
            this.MnMnuItemConsole.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MnMnuItemCExit});
            this.MnMnuItemConsole.Text = "&Console";
            // 
            // MnMnuItemCExit
            // 
            this.MnMnuItemCExit.Index = 0;
            this.MnMnuItemCExit.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
            this.MnMnuItemCExit.Text = "E&xit";
            this.MnMnuItemCExit.Click += new System.EventHandler(this.MnMnuItemCExit_Click);
            // 
            // MnMnuItemHelp
            // 
            this.MnMnuItemHelp.Index = 2;
            this.MnMnuItemHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MnMnuItemHAbt});
            this.MnMnuItemHelp.Text = "&Help";
            // 
            // MnMnuItemHAbt
            // 
            this.MnMnuItemHAbt.Index = 0;
            this.MnMnuItemHAbt.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
            this.MnMnuItemHAbt.Text = "&About";
            this.MnMnuItemHAbt.Click += new System.EventHandler(this.MnMnuItemHAbt_Click);
            // 
            // MnMainMnu
            // 
            this.MnMainMnu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MnMnuItemConsole,
            this.mnuEdit,
            this.MnMnuItemHelp});
            // 
            // mnuEdit
            // 
            this.mnuEdit.Index = 1;
            this.mnuEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuEditFind,
            this.mnuEditFindNext,
            this.mnuEditFindPrev});
            this.mnuEdit.Text = "&Edit";
            this.mnuEdit.Popup += new System.EventHandler(this.mnuEdit_Popup);
            // 
            // mnuEditFind
            // 
            this.mnuEditFind.Index = 0;
            this.mnuEditFind.Shortcut = System.Windows.Forms.Shortcut.CtrlF;
            this.mnuEditFind.Text = "&Find";
            this.mnuEditFind.Click += new System.EventHandler(this.mnuEditFind_Click);
            // 
            // mnuEditFindNext
            // 
            this.mnuEditFindNext.Index = 1;
            this.mnuEditFindNext.Shortcut = System.Windows.Forms.Shortcut.F3;
            this.mnuEditFindNext.Text = "Find &Next";
            this.mnuEditFindNext.Visible = false;
            this.mnuEditFindNext.Click += new System.EventHandler(this.mnuEditFindNext_Click);
            // 
            // mnuEditFindPrev
            // 
            this.mnuEditFindPrev.Index = 2;
            this.mnuEditFindPrev.Shortcut = System.Windows.Forms.Shortcut.ShiftF3;
            this.mnuEditFindPrev.Text = "Find &Previous";
            this.mnuEditFindPrev.Visible = false;
            this.mnuEditFindPrev.Click += new System.EventHandler(this.mnuEditFindPrev_Click);
            // 
            // splitter1
            // 
            this.splitter1.Enabled = false;
            this.splitter1.Location = new System.Drawing.Point(154, 0);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(1, 676);
            this.splitter1.TabIndex = 5;
            this.splitter1.TabStop = false;
            // 
            // pnlMain
            // 
            this.pnlMain.AutoSize = true;
            this.pnlMain.BackColor = System.Drawing.SystemColors.Control;
            this.pnlMain.Controls.Add(this.lblVersionVal);
            this.pnlMain.Controls.Add(this.lblIPAddrVal);
            this.pnlMain.Controls.Add(this.lblHostNameVal);
            this.pnlMain.Controls.Add(this.label3);
            this.pnlMain.Controls.Add(this.lblVersion);
            this.pnlMain.Controls.Add(this.lblHostName);
            this.pnlMain.Controls.Add(this.lblIPAddr);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(840, 676);
            this.pnlMain.TabIndex = 6;
            // 
            // lblVersionVal
            // 
            this.lblVersionVal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVersionVal.Location = new System.Drawing.Point(333, 340);
            this.lblVersionVal.Name = "lblVersionVal";
            this.lblVersionVal.Size = new System.Drawing.Size(128, 14);
            this.lblVersionVal.TabIndex = 11;
            // 
            // lblIPAddrVal
            // 
            this.lblIPAddrVal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblIPAddrVal.Location = new System.Drawing.Point(333, 312);
            this.lblIPAddrVal.Name = "lblIPAddrVal";
            this.lblIPAddrVal.Size = new System.Drawing.Size(128, 14);
            this.lblIPAddrVal.TabIndex = 10;
            // 
            // lblHostNameVal
            // 
            this.lblHostNameVal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHostNameVal.Location = new System.Drawing.Point(333, 284);
            this.lblHostNameVal.Name = "lblHostNameVal";
            this.lblHostNameVal.Size = new System.Drawing.Size(128, 14);
            this.lblHostNameVal.TabIndex = 9;
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(197, 256);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(128, 14);
            this.label3.TabIndex = 8;
            this.label3.Text = "General Information";
            // 
            // lblVersion
            // 
            this.lblVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVersion.Location = new System.Drawing.Point(197, 340);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(128, 14);
            this.lblVersion.TabIndex = 5;
            this.lblVersion.Text = "FAST Version";
            // 
            // lblHostName
            // 
            this.lblHostName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHostName.Location = new System.Drawing.Point(197, 284);
            this.lblHostName.Name = "lblHostName";
            this.lblHostName.Size = new System.Drawing.Size(128, 14);
            this.lblHostName.TabIndex = 1;
            this.lblHostName.Text = "Host Name";
            // 
            // lblIPAddr
            // 
            this.lblIPAddr.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblIPAddr.Location = new System.Drawing.Point(197, 312);
            this.lblIPAddr.Name = "lblIPAddr";
            this.lblIPAddr.Size = new System.Drawing.Size(128, 14);
            this.lblIPAddr.TabIndex = 2;
            this.lblIPAddr.Text = "IP Address";
            // 
            // tabCtrlTAFS
            // 
            this.tabCtrlTAFS.Controls.Add(this.tabDirtyFile);
            this.tabCtrlTAFS.Controls.Add(this.tabDisconnectedOperation);
            this.tabCtrlTAFS.Controls.Add(this.tabXML);
            this.tabCtrlTAFS.Location = new System.Drawing.Point(153, 0);
            this.tabCtrlTAFS.Name = "tabCtrlTAFS";
            this.tabCtrlTAFS.SelectedIndex = 0;
            this.tabCtrlTAFS.Size = new System.Drawing.Size(684, 678);
            this.tabCtrlTAFS.TabIndex = 0;
            this.tabCtrlTAFS.SelectedIndexChanged += new System.EventHandler(this.pn2tabctrl_SelectedIndexChanged);
            // 
            // tabDirtyFile
            // 
            this.tabDirtyFile.Controls.Add(this.AllSelect);
            this.tabDirtyFile.Controls.Add(this.List);
            this.tabDirtyFile.Controls.Add(this.Delete);
            this.tabDirtyFile.Controls.Add(this.Clear);
            this.tabDirtyFile.Controls.Add(this.lstBxDirtyFileList);
            this.tabDirtyFile.Location = new System.Drawing.Point(4, 22);
            this.tabDirtyFile.Name = "tabDirtyFile";
            this.tabDirtyFile.Size = new System.Drawing.Size(676, 652);
            this.tabDirtyFile.TabIndex = 1;
            this.tabDirtyFile.Text = "Modified file list";
            // 
            // AllSelect
            // 
            this.AllSelect.Location = new System.Drawing.Point(8, 512);
            this.AllSelect.Name = "AllSelect";
            this.AllSelect.Size = new System.Drawing.Size(70, 17);
            this.AllSelect.TabIndex = 12;
            this.AllSelect.Text = "Select All";
            this.AllSelect.CheckedChanged += new System.EventHandler(this.AllSelect_CheckedChanged);
            // 
            // List
            // 
            this.List.Location = new System.Drawing.Point(392, 512);
            this.List.Name = "List";
            this.List.Size = new System.Drawing.Size(86, 23);
            this.List.TabIndex = 11;
            this.List.Text = "List Entries";
            this.List.Click += new System.EventHandler(this.List_Click);
            // 
            // Delete
            // 
            this.Delete.Location = new System.Drawing.Point(574, 512);
            this.Delete.Name = "Delete";
            this.Delete.Size = new System.Drawing.Size(86, 23);
            this.Delete.TabIndex = 10;
            this.Delete.Text = "Delete";
            this.Delete.Click += new System.EventHandler(this.Delete_Click);
            // 
            // Clear
            // 
            this.Clear.Location = new System.Drawing.Point(483, 512);
            this.Clear.Name = "Clear";
            this.Clear.Size = new System.Drawing.Size(86, 23);
            this.Clear.TabIndex = 9;
            this.Clear.Text = "Clear";
            this.Clear.Click += new System.EventHandler(this.Clear_Click);
            // 
            // lstBxDirtyFileList
            // 
            this.lstBxDirtyFileList.HorizontalScrollbar = true;
            this.lstBxDirtyFileList.Location = new System.Drawing.Point(8, 20);
            this.lstBxDirtyFileList.Name = "lstBxDirtyFileList";
            this.lstBxDirtyFileList.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lstBxDirtyFileList.Size = new System.Drawing.Size(652, 472);
            this.lstBxDirtyFileList.TabIndex = 7;
            // 
            // tabDisconnectedOperation
            // 
            this.tabDisconnectedOperation.Controls.Add(this.lblTotalEntries);
            this.tabDisconnectedOperation.Controls.Add(this.lblDisconnectedFiles);
            this.tabDisconnectedOperation.Controls.Add(this.pnl2dctextBox1);
            this.tabDisconnectedOperation.Controls.Add(this.lstBxDiscFiles);
            this.tabDisconnectedOperation.Controls.Add(this.lblFileSetName);
            this.tabDisconnectedOperation.Controls.Add(this.lstBxFilesetName);
            this.tabDisconnectedOperation.Location = new System.Drawing.Point(4, 22);
            this.tabDisconnectedOperation.Name = "tabDisconnectedOperation";
            this.tabDisconnectedOperation.Size = new System.Drawing.Size(676, 652);
            this.tabDisconnectedOperation.TabIndex = 2;
            this.tabDisconnectedOperation.Text = "Disconnected Operation";
            // 
            // lblTotalEntries
            // 
            this.lblTotalEntries.AutoSize = true;
            this.lblTotalEntries.Location = new System.Drawing.Point(12, 513);
            this.lblTotalEntries.Name = "lblTotalEntries";
            this.lblTotalEntries.Size = new System.Drawing.Size(124, 13);
            this.lblTotalEntries.TabIndex = 6;
            this.lblTotalEntries.Text = "Total number of entries : ";
            // 
            // lblDisconnectedFiles
            // 
            this.lblDisconnectedFiles.AutoSize = true;
            this.lblDisconnectedFiles.Location = new System.Drawing.Point(13, 238);
            this.lblDisconnectedFiles.Name = "lblDisconnectedFiles";
            this.lblDisconnectedFiles.Size = new System.Drawing.Size(92, 13);
            this.lblDisconnectedFiles.TabIndex = 5;
            this.lblDisconnectedFiles.Text = "Diconnected Files";
            // 
            // pnl2dctextBox1
            // 
            this.pnl2dctextBox1.Enabled = false;
            this.pnl2dctextBox1.Location = new System.Drawing.Point(141, 509);
            this.pnl2dctextBox1.Name = "pnl2dctextBox1";
            this.pnl2dctextBox1.Size = new System.Drawing.Size(39, 20);
            this.pnl2dctextBox1.TabIndex = 4;
            // 
            // lstBxDiscFiles
            // 
            this.lstBxDiscFiles.HorizontalScrollbar = true;
            this.lstBxDiscFiles.Location = new System.Drawing.Point(12, 256);
            this.lstBxDiscFiles.Name = "lstBxDiscFiles";
            this.lstBxDiscFiles.Size = new System.Drawing.Size(655, 238);
            this.lstBxDiscFiles.Sorted = true;
            this.lstBxDiscFiles.TabIndex = 3;
            // 
            // lblFileSetName
            // 
            this.lblFileSetName.Location = new System.Drawing.Point(12, 32);
            this.lblFileSetName.Name = "lblFileSetName";
            this.lblFileSetName.Size = new System.Drawing.Size(98, 16);
            this.lblFileSetName.TabIndex = 1;
            this.lblFileSetName.Text = "Fileset Name";
            // 
            // lstBxFilesetName
            // 
            this.lstBxFilesetName.Location = new System.Drawing.Point(12, 56);
            this.lstBxFilesetName.Name = "lstBxFilesetName";
            this.lstBxFilesetName.Size = new System.Drawing.Size(655, 160);
            this.lstBxFilesetName.TabIndex = 0;
            this.lstBxFilesetName.SelectedIndexChanged += new System.EventHandler(this.pnl2disclistBox_SelectedIndexChanged);
            // 
            // tabXML
            // 
            this.tabXML.Controls.Add(this.trVwXML);
            this.tabXML.Controls.Add(this.pnl2XMLClrbtn);
            this.tabXML.Controls.Add(this.pnl2XMLbtn);
            this.tabXML.Location = new System.Drawing.Point(4, 22);
            this.tabXML.Name = "tabXML";
            this.tabXML.Size = new System.Drawing.Size(676, 652);
            this.tabXML.TabIndex = 0;
            this.tabXML.Text = "XML";
            // 
            // trVwXML
            // 
            this.trVwXML.HideSelection = false;
            this.trVwXML.Location = new System.Drawing.Point(15, 18);
            this.trVwXML.Name = "trVwXML";
            this.trVwXML.Size = new System.Drawing.Size(656, 461);
            this.trVwXML.TabIndex = 2;
            this.trVwXML.ShowNodeToolTips = true;
            this.trVwXML.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.trVwXML_AfterSelect);
            this.trVwXML.NodeMouseHover += new System.Windows.Forms.TreeNodeMouseHoverEventHandler(this.trVwXML_NodeMouseHover);
            this.trVwXML.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.trVwXML_NodeMouseClick);
            // 
            // pnl2XMLClrbtn
            // 
            this.pnl2XMLClrbtn.Location = new System.Drawing.Point(563, 485);
            this.pnl2XMLClrbtn.Name = "pnl2XMLClrbtn";
            this.pnl2XMLClrbtn.Size = new System.Drawing.Size(108, 24);
            this.pnl2XMLClrbtn.TabIndex = 1;
            this.pnl2XMLClrbtn.Text = "Clear";
            this.pnl2XMLClrbtn.UseVisualStyleBackColor = true;
            this.pnl2XMLClrbtn.Click += new System.EventHandler(this.pnl2XMLClrbtn_Click);
            // 
            // pnl2XMLbtn
            // 
            this.pnl2XMLbtn.Location = new System.Drawing.Point(445, 485);
            this.pnl2XMLbtn.Name = "pnl2XMLbtn";
            this.pnl2XMLbtn.Size = new System.Drawing.Size(112, 24);
            this.pnl2XMLbtn.TabIndex = 0;
            this.pnl2XMLbtn.Text = "View XML";
            this.pnl2XMLbtn.Click += new System.EventHandler(this.pnl2XMLbtn_Click);
            // 
            // treeVwOptions
            // 
            this.treeVwOptions.Dock = System.Windows.Forms.DockStyle.Left;
            this.treeVwOptions.HideSelection = false;
            this.treeVwOptions.Location = new System.Drawing.Point(0, 0);
            this.treeVwOptions.Name = "treeVwOptions";
            treeNode1.Name = "";
            treeNode1.Text = "List";
            treeNode2.Name = "";
            treeNode2.Text = "TAFS";
            treeNode3.Name = "";
            treeNode3.Text = "Tumsvc";
            treeNode4.Name = "";
            treeNode4.Text = "Objects";
            this.treeVwOptions.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode4});
            this.treeVwOptions.Size = new System.Drawing.Size(154, 676);
            this.treeVwOptions.TabIndex = 4;
            this.treeVwOptions.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeVwOptions_AfterSelect);
            // 
            // tumdlcontrol
            // 
            this.tumdlcontrol.BackColor = System.Drawing.SystemColors.Control;
            this.tumdlcontrol.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tumdlcontrol.Location = new System.Drawing.Point(0, 0);
            this.tumdlcontrol.Margin = new System.Windows.Forms.Padding(0);
            this.tumdlcontrol.Name = "tumdlcontrol";
            this.tumdlcontrol.Size = new System.Drawing.Size(840, 676);
            this.tumdlcontrol.TabIndex = 9;
            // 
            // MainFrm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(840, 676);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.treeVwOptions);
            this.Controls.Add(this.pnlMain);
            this.Controls.Add(this.tumdlcontrol);
            this.Controls.Add(this.tabCtrlTAFS);
            this.IsMdiContainer = true;
            this.MaximumSize = new System.Drawing.Size(848, 710);
            this.Menu = this.MnMainMnu;
            this.MinimumSize = new System.Drawing.Size(848, 710);
            this.Name = "MainFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Support Tool";
            this.Load += new System.EventHandler(this.MainFrm_Load);
            this.pnlMain.ResumeLayout(false);
            this.tabCtrlTAFS.ResumeLayout(false);
            this.tabDirtyFile.ResumeLayout(false);
            this.tabDisconnectedOperation.ResumeLayout(false);
            this.tabDisconnectedOperation.PerformLayout();
            this.tabXML.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #region Menu disabling
        //disable menu
        private void mnuEdit_Popup(object sender, System.EventArgs e)
        {
            
                // Find is enabled only when a tree node is selected and it is neither "Objects"
                // nor "TAFS", which leaves "List" and "Tumsvc".
                if (this.treeVwOptions.SelectedNode != null)
                {
                    if (this.treeVwOptions.SelectedNode.Text == "Objects" || this.treeVwOptions.SelectedNode.Text == "TAFS")
                    {
                        //Disable helpfind
                        mnuEditFind.Enabled = false;
                    }
                    else
                    {
                        mnuEditFind.Enabled = true;
                    }
                }
                else
                {
                    mnuEditFind.Enabled = false;
                }
            
        }
        #endregion
        
        #region Search text property
        /// <summary>
        /// The setter trims the value, so " abc " is stored as "abc". A null value would throw on
        /// Trim.
        /// </summary>
        public string searchString
        {
            get
            {
                return searchText;
            }
            set
            {
                searchText = value;
                searchText = searchText.Trim();
            }
        }
        #endregion
        #region search direction
        private
            bool searchDir;
        /// <summary>
        /// Direction for the initial Find: true searches toward the end. Find Next and Find
        /// Previous ignore it and pass a fixed direction.
        /// </summary>
        public bool searchDown
        {
            get
            {
                return searchDir;
            }
            set
            {
                searchDir = value;
            }

        }
        #endregion
        #region Program entry point
        /// <summary>
        /// STAThread is required for Windows Forms, whose dialogs and controls rely on a
        /// single-threaded COM apartment.
        /// </summary>
        [STAThread]
		static void Main() 
		{
			Application.Run(new MainFrm());
		}
		#endregion
        #region  Main form load
        private void MainFrm_Load(object sender, System.EventArgs e)
		{
		}
		#endregion
        #region Menu selection

        private void MnMnuItemCExit_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

        /// <summary>
        /// The About form is shown modally, so this form is blocked until it closes.
        /// </summary>
        private void MnMnuItemHAbt_Click(object sender, System.EventArgs e)
        {
            About frm = new About();
            frm.ShowDialog();
        }
        #endregion

        #region TreeView Selection
        /// <summary>
        /// Only one of the three views is visible at a time. "Objects" and "TAFS" both show the
        /// information panel, and nodes with other text leave the current view unchanged.
        /// </summary>
        private void treeVwOptions_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            if (e.Node.IsSelected)
            {
                switch (e.Node.Text)
                {
                    case "Objects":
                        {
                            tabCtrlTAFS.Hide();
                            tumdlcontrol.Hide();
                            pnlMain.Show();
                            break;
                        }
                    case "TAFS":
                        {
                            tabCtrlTAFS.Hide();
                            tumdlcontrol.Hide();
                            pnlMain.Show();
                            break;
                        }//END TAFS
                    case "List":
                        {
                            pnlMain.Hide();
                            tabCtrlTAFS.Show();
                            tumdlcontrol.Hide();
                            break;
                        }//END List
                    case "Tumsvc":
                        {
                            tabCtrlTAFS.Hide();
                            pnlMain.Hide();
                            tumdlcontrol.Show();
                            break;
                        }//END Tumsvc

                }
            }//END If Node is Selected
        }
        #endregion

        #region Panel 2 CheckList Box
        //Add to Panel 2 Checklist Controll 
        private void pn2tabctrl_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Index 0 is the modified file list and index 2 is the XML tab. Neither loads anything
            // on selection: the first fills through List Entries and the XML tree through View
            // XML.
            switch (tabCtrlTAFS.SelectedIndex)
            {
                case 0:
                    {
                        break;
                    }
                // Index 1 is the Disconnected Operation tab, following the order the tabs are
                // added. Resetting DataSource to null first forces a fresh bind. The file list is
                // emptied before the bind, which selects the first fileset and fills its files.
                case 1:
                    {
                        System.Collections.ArrayList tmpfilesetname;
                        tmpfilesetname = disconnect.listfilesets();
                        lstBxDiscFiles.DataSource = null;
                        lstBxFilesetName.DataSource = null;
                        lstBxFilesetName.DataSource = tmpfilesetname;
                        break;
                    }
                case 2:
                    {
                        break;
                    }

            }
        }
        #endregion
        #region XML Panel
        //Clears XML Treview Panel
        private void pnl2XMLClrbtn_Click(object sender, System.EventArgs e)
        {
            trVwXML.Nodes.Clear();
        }
        #region reading from Registry
        //Retrieve the Dirty Registry Values
        public void GetRegistryEntries()
        {
            // A missing key ends the method after a message. A value that is not binary makes the
            // byte[] cast throw, which leaves this method; List_Click catches it, and any values
            // after it are not loaded.
            RegistryKey localFAST = Registry.LocalMachine;

            localFAST = localFAST.OpenSubKey("TAFS\\DirtyFiles");
            if (localFAST == null)
            {
                MessageBox.Show("Unable open registry to read the list of entries.", "Error",
                    MessageBoxButtons.OK);
                return;
            }
            string[] valueNames = localFAST.GetValueNames();
            foreach (string s in valueNames)
            {
                // A false result, which comes from a value of 12 bytes or fewer, only shows a
                // message, and the loop goes on to the next value.
                if (!AddDirtyFileda((byte[])localFAST.GetValue(s), s))
                {
                    MessageBox.Show("Unable to add the value to entry " + s + " to the lookup table.", "Error",
                        MessageBoxButtons.OKCancel);
                }
            }
        }
        #endregion
        #region Delete Registry Entries
        //Delete Registry Dirty Values

        private bool DeleteDirtyFileEntry(string key)
        {
            // Returns true only when the value was removed. A missing key, or any exception such
            // as a missing value name or lack of write access to HKLM, yields false after a
            // message box.
            RegistryKey localFAST = Registry.LocalMachine;
            try
            {
                   
                // The second argument opens the key writable, which DeleteValue needs.
                localFAST = localFAST.OpenSubKey("TAFS\\DirtyFiles", true);
                if (localFAST == null)
                {
                    MessageBox.Show("Unable open registry to read the list of entries.", "Error",
                        MessageBoxButtons.OK);
                    return false;
                }
                localFAST.DeleteValue(key);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                MessageBox.Show(ex.Message, "Exception", MessageBoxButtons.OKCancel);
                return false;
            }
            return true;
        }
        #endregion
        #region Add to Hash Table
        /// <summary>
        /// Decodes a registry binary value by dropping its first 4 and last 4 bytes and reading the
        /// middle as UTF-16 little-endian text. The text is stored under keyname, and the method
        /// returns false only when the value is too short.
        /// </summary>
        public bool AddDirtyFileda(byte[] value, string keyname)
        {
            byte[] bytearray;
            int j = 0;
            try
            {
                if (value.Length > 12)
                {
                    // Example: a 20-byte value gives a 12-byte array filled from indexes 4 to 15,
                    // which decodes to 6 characters. The value must be longer than 12 bytes, so at
                    // least 13 bytes reach this point.
                    bytearray = new byte[(value.Length - 8)];
                }
                else
                {
                    
                    return false;
                }
                for (int i = 4; i < (value.Length - 4); i++)
                {
                    bytearray[j] = value[i];
                    ++j;
                }
                
                UnicodeEncoding unicode = new UnicodeEncoding();

                // Hashtable.Add throws on a key that is already present. The catch below shows the
                // message and the method still returns true. List_Click clears the table first, so
                // a normal refresh avoids this.
                dirtyregentryarray.Add(keyname, unicode.GetString(bytearray));

            }//end try
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Exception",
                                                     System.Windows.Forms.MessageBoxButtons.OKCancel);
            }
            return true;
        }
        #endregion
        #region Clear RegistryEntries
        //Clear entries on the list box
        private void Clear_Click(object sender, System.EventArgs e)
        {
            lstBxDirtyFileList.Items.Clear();
            AllSelect.CheckState = System.Windows.Forms.CheckState.Unchecked;
        }
        #endregion

        #region List Dirty Registry Entries
        //List entries on the list box
        private void List_Click(object sender, System.EventArgs e)
        {
            // Unchecking first fires AllSelect_CheckedChanged on the old items before they are
            // cleared.
            AllSelect.CheckState = System.Windows.Forms.CheckState.Unchecked;
            try
            {
                dirtyregentryarray.Clear();
                lstBxDirtyFileList.Items.Clear();
                GetRegistryEntries();
                // The list box was emptied just above and GetRegistryEntries adds nothing to it,
                // so this branch runs every time. Items appear in the Hashtable's enumeration
                // order, not the registry's order.
                if (lstBxDirtyFileList.Items.Count == 0)
                {
                    System.Collections.IDictionaryEnumerator enumerateregvalues = dirtyregentryarray.GetEnumerator();
                    while (enumerateregvalues.MoveNext())
                    {
                        lstBxDirtyFileList.Items.Add(enumerateregvalues.Value);
                    }
                }
            }//end try
            catch (Exception regentrye)
            {
                System.Windows.Forms.MessageBox.Show(regentrye.Message, "Exception", System.Windows.Forms.MessageBoxButtons.OKCancel);
            }

        }
        #endregion
        #region Check all Dirty Files Entries
        //Allows the user to select all entries from the list
        private void AllSelect_CheckedChanged(object sender, System.EventArgs e)
        {
            // Selects or deselects every item to follow the checkbox. Clear_Click, List_Click and
            // Delete_Click also reach this through their unchecking.
            lstBxDirtyFileList.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            if (AllSelect.CheckState == System.Windows.Forms.CheckState.Checked)
            {
                for (int i = 0; i < lstBxDirtyFileList.Items.Count; i++)
                {
                    lstBxDirtyFileList.SetSelected(i, true);
                }
            }
            else
            {
                for (int i = 0; i < lstBxDirtyFileList.Items.Count; i++)
                {
                    lstBxDirtyFileList.SetSelected(i, false);
                }
            }
        }
        #endregion
        #region Delete Registry Entries
        //Allows the user to select from the list box and delete the entries from the registry		
        private void Delete_Click(object sender, System.EventArgs e)
        {
            // Deletes the registry values behind the selected paths after a Yes/No confirmation.
            // Paths whose deletion failed are deselected so that they stay in the list, and every
            // path still selected is then removed from it.
            if (lstBxDirtyFileList.SelectedItems.Count > 0)
            {
                if (MessageBox.Show("Do you to proceed deleting entries?", "Confirm", MessageBoxButtons.YesNo
                    , MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                {
                    System.Collections.ArrayList failedItems = new System.Collections.ArrayList();
                    for (int i = 0; i < lstBxDirtyFileList.SelectedItems.Count; i++)
                    {
                        string itemSelected = lstBxDirtyFileList.SelectedItems[i].ToString();
                        System.Collections.IDictionaryEnumerator enumerateregvalues =
                                                                    dirtyregentryarray.GetEnumerator();
                        while (enumerateregvalues.MoveNext())
                        {
                            // Matching is by decoded path, so if two registry values hold the same
                            // path, both are deleted for one selected item.
                            if (enumerateregvalues.Value.Equals(itemSelected))
                            {
                                if (!DeleteDirtyFileEntry(enumerateregvalues.Key.ToString()))
                                {
                                    failedItems.Add(lstBxDirtyFileList.SelectedItems[i]);
                                }
                            }
                        }
                    }//End for loop
                    // Items whose registry value could not be deleted stay in the list.
                    foreach (object failedItem in failedItems)
                    {
                        int failedIndex = lstBxDirtyFileList.Items.IndexOf(failedItem);
                        if (failedIndex >= 0)
                        {
                            lstBxDirtyFileList.SetSelected(failedIndex, false);
                        }
                    }
                    int k = 0;
                    // k stays 0: removing an item also drops it from SelectedItems, so the loop
                    // ends when no selection is left.
                    while (k < lstBxDirtyFileList.SelectedItems.Count)
                    {
                        object itemdelete = lstBxDirtyFileList.SelectedItems[k];
                        lstBxDirtyFileList.Items.Remove(itemdelete);
                    }

                }//End If
            }//End if SelectedItems.Count>0
            else
            {
                System.Windows.Forms.MessageBox.Show("Please select one or more entries in the list." ,
                "Information",System.Windows.Forms.MessageBoxButtons.OKCancel);
            }
            // Runs on every path, including No and an empty selection. If Select All was checked,
            // this also clears any selection still in the list.
            AllSelect.CheckState = System.Windows.Forms.CheckState.Unchecked; 
        }
        #endregion



        #region view XML file
        //function to view XML file when the button is clicked
        private void pnl2XMLbtn_Click(object sender, System.EventArgs e)
        {
            // RunTAFSutilsd is called before the file path is read from the registry. Only the top
            // level of the document is built here, and deeper nodes are filled when they are
            // selected. Any exception, including one from a null path reaching dom.Load, is shown
            // in a message box.
            string xmlfilepath = null;

            try
            {
				FastTool.utils.RunTAFSutilsd();
                //getting the xml file path from registry
                if( ! FastTool.utils.GetTAFSxmlfilepath(ref xmlfilepath)  || xmlfilepath == null )
                {
                    MessageBox.Show("TAFS XML directory path not found, please check registry key");
                }

                MessageBox.Show ( "Loading XML file .....");
				dom.Load(xmlfilepath);
				trVwXML.Nodes.Clear();
				// The root tree node is labelled with the document element's name. AddNode with
				// recurse false adds one tree node per child, in document order.
				trVwXML.Nodes.Add(new TreeNode(dom.DocumentElement.Name));
				TreeNode tNode = new TreeNode();
				tNode = trVwXML.Nodes[0];
				AddNode(dom.DocumentElement, tNode, false);

				// GetNodeCount(true) counts all descendants, but only direct children exist at
				// this point, so tree index i lines up with dom.DocumentElement.ChildNodes[i].
				// Each "TAFSFsdFCBRootInfo" child then gets its entries listed by AddNode_PtrObj.
				int NoTAFSFsdFCBRootInfo = tNode.GetNodeCount(true);
				for(int i=0;i<NoTAFSFsdFCBRootInfo;i++)
				{
					TreeNode DeviceObjects = new TreeNode();
					if ( String.Compare(tNode.Nodes[i].Text, "TAFSFsdFCBRootInfo") == 0 )
					{
						DeviceObjects = tNode.Nodes[i];
						XmlNode DevObjNode = dom.DocumentElement.ChildNodes[i];
						AddNode_PtrObj(DevObjNode, DeviceObjects);
					}
				}

			}
            catch (Exception exc)
            {
                MessageBox.Show ( exc.Message, "Exception",  MessageBoxButtons.OKCancel);
            }
		}

        #region Display the tooltip in xml nodes
        /// <summary>
        /// Sets the node's tooltip to its own text and then hands the node to
        /// tafsstate.getchildnodetooltip. Any exception is shown in a message box.
        /// </summary>
        private void trVwXML_NodeMouseClick(object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e)
        {
            try
            {
                string nodeName = e.Node.Text;
                if (nodeName != null)
                {
                    e.Node.ToolTipText = nodeName;
                    tafsstate.getchildnodetooltip(e.Node);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exception",
                    System.Windows.Forms.MessageBoxButtons.OKCancel);
            }
       
        }
        #endregion

        private void trVwXML_NodeMouseHover(object sender, System.Windows.Forms.TreeNodeMouseHoverEventArgs e)
        {
        }
        
        #region Loading Parent/Child Node
        //Dynamically Load Parent/Child Node
        private void trVwXML_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
            try
            {
                
                // Lazy loading: only a selected node with no children yet is filled, so selecting
                // it again later adds nothing. Node text and Name decide which part of dom is
                // read.
                if (e.Node.IsSelected && e.Node.Nodes.Count == 0)
                {
                    bool isLogEntry = false;

                    //	Both the node can be loaded in a different thread, 
                    //	if we use a thread then we have a problem of marshalling between threads
                    XmlElement root = dom.DocumentElement;
                    XmlNode xNode = null;
                    string ttExpr = null;
                    string nodeName = e.Node.Text;
                    string nodeId = e.Node.Name;

                    //	Handle the nodes of TAFS FCB Root.
                    if (e.Node.Parent != null && e.Node.Parent.Text == "TAFSFsdFCBRootInfo" && e.Node.GetNodeCount(true) == 0)
                    {
                        // Entries under TAFSFsdFCBRootInfo carry the XML "id" attribute in their
                        // Name, set by AddNode_PtrObj. The id is joined into an XPath such as
                        // //TAFSFsdFCBInfo[@id='5'], and the match is expanded recursively. No
                        // match leaves xNode null, and AddNode then throws into the catch below.
                        ttExpr = "//TAFSFsdFCBInfo[@id='" + nodeId + "']";
                        xNode = root.SelectSingleNode(ttExpr);
                        AddNode(xNode, e.Node, true);

                    }
                    else if (e.Node.GetNodeCount(true) == 0)
                    {
                        switch (nodeName)
                        {
                            case "TAFSFsdStateInfo":
                                break;
                            case "TAFSFsdGlobalInfo":
                                ttExpr = "TAFSFsdGlobalInfo";
                                break;
                            case "TAFSFsdVCBInfo":
                                ttExpr = "TAFSFsdVCBInfo";
                                break;
                            case "LogHeader":
                                ttExpr = "LogHeader";
                                break;
                            case "LogData":
                                ttExpr = "LogData";
                                isLogEntry = true;
                                break;
                        }//END Switch

                        if (ttExpr != null)
                        {
                            // The expression is relative to the document element, so "LogHeader"
                            // matches the first LogHeader child of the root. "TAFSFsdStateInfo"
                            // and any other text leave ttExpr null, and nothing is loaded.
                            xNode = root.SelectSingleNode(ttExpr);
                            if (isLogEntry)
                            {
                                AddLogNodes(xNode, e.Node);
                            }
                            else
                                AddNode(xNode, e.Node, true);
                        }
                    }

                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "Exception", MessageBoxButtons.OKCancel);
            }
			return;
		}
        #endregion
        #region Build Node
        /// <summary>
        /// For each child of inXmlNode, adds a tree node named after it and, when recurse is true,
        /// fills that node the same way. A node without children instead replaces the tree node's
        /// text, and its Tag, with its trimmed OuterXml, so text content appears as the leaf label.
        /// </summary>
        private void AddNode(XmlNode inXmlNode, TreeNode inTreeNode, bool recurse)
		{
			if (inXmlNode.HasChildNodes)
			{
				XmlNode xNode; 
			    XmlNodeList nodeList = inXmlNode.ChildNodes;
				for(int i=0; i <= nodeList.Count - 1; i++)
				{
					xNode = inXmlNode.ChildNodes[i];
					inTreeNode.Nodes.Add(new TreeNode(xNode.Name));

					// Indexing by i assumes inTreeNode had no children before this call. Both
					// callers pass either a fresh node or one whose Nodes.Count was checked to be
					// 0.
					TreeNode tNode = inTreeNode.Nodes[i];
					if (recurse)
					{
						AddNode(xNode, tNode, true);
					}
				}
				return;
			}
			else
			{
				inTreeNode.Text = (inXmlNode.OuterXml).Trim();
				inTreeNode.Tag = inTreeNode.Text;
			}
		}//End of AddNode
		#endregion
        #region Build Log Node
        /// <summary>
        /// Adds one tree node per log child, labelled with the child's trimmed InnerText and not
        /// with its name. Only the newest MAXLOGENTRIES children are added.
        /// </summary>
        private void AddLogNodes(XmlNode inXmlNode, TreeNode inTreeNode)
		{
			if (inXmlNode.HasChildNodes)
			{
				XmlNode xNode; 
				XmlNodeList nodeList = inXmlNode.ChildNodes;
				int startIdx, j = 0, sIdx;
				if (nodeList.Count > MAXLOGENTRIES)
				{
					// Example: 1200 children give sIdx = 700, so indexes 700 to 1199 are shown,
					// which is 500 nodes. With 300 children, all of them are shown.
					sIdx = nodeList.Count - MAXLOGENTRIES;
				}
				else
				{
					sIdx = 0;
				}

				for(startIdx = sIdx; startIdx <= nodeList.Count - 1; startIdx++)
				{
					xNode = inXmlNode.ChildNodes[startIdx];
					inTreeNode.Nodes.Add(new TreeNode(xNode.Name));
					// j counts from 0 because the tree node's children are numbered from 0 while
					// startIdx begins at sIdx. Like AddNode, this assumes inTreeNode started
					// empty.
					inTreeNode.Nodes[j].Text = (xNode.InnerText).Trim();
					j++;
				}
			}
			return;
		}
		#endregion
        #region Build PtrObj node
        /// <summary>
        /// Lists each child of an FCB root element as one tree node. The label is the trimmed text
        /// of a "PtrObjectName" element if one exists, and otherwise the child's "id" attribute.
        /// The node's Name is always the id.
        /// </summary>
        private void AddNode_PtrObj(XmlNode inXmlNode, TreeNode inTreeNode)
		{

			if (inXmlNode.HasChildNodes)
			{
				bool bPtrObjNameExist = false;
				XmlNode xNode; 
				XmlNodeList nodeList = inXmlNode.ChildNodes;
				XmlNode ndPtrObjName;
				XmlNode xNode2;
				for(int i=0; i <= nodeList.Count - 1; i++)
				{
					bPtrObjNameExist = false;
					xNode = inXmlNode.ChildNodes[i];
					xNode2 = inXmlNode.ChildNodes[i];
					// Only the children of the first child of the child's last child are searched
					// for PtrObjectName. A child without these nodes or without an "id" attribute
					// throws, and the error reaches the catch in pnl2XMLbtn_Click.
					ndPtrObjName = xNode.LastChild.FirstChild;
					
					int j;
					for(j=0; j <= ndPtrObjName.ChildNodes.Count - 1; j++)
					{
						xNode2 = ndPtrObjName.ChildNodes[j];
						if (xNode2.Name == "PtrObjectName")
						{
							bPtrObjNameExist = true;
							break;
						}
					}

					if (bPtrObjNameExist)
						inTreeNode.Nodes.Add(new TreeNode(xNode2.Name));
					else
						inTreeNode.Nodes.Add(new TreeNode(xNode.Name));

					TreeNode tNode = inTreeNode.Nodes[i];
					XmlNode attrId = xNode.Attributes.GetNamedItem("id");
					if (!bPtrObjNameExist)
						tNode.Text = attrId.InnerText;
					else
						tNode.Text = xNode2.InnerText.Trim();

					// trVwXML_AfterSelect later reads this Name to build its XPath by id, so it
					// must stay the raw id even when the label is the object name.
					tNode.Name = attrId.InnerText;
				}
				return;
			}
			else
			{
				inTreeNode.Text = (inXmlNode.OuterXml).Trim();
			}


		}//End of AddNode_PtrObj
		#endregion

		#endregion

		#endregion
    
        #region Disconnected Operation
		//Display the Fileset Name
		private void pnl2disclistBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			
			// The file list is unbound first so that entries from the previous fileset do not
			// stay. disconnect.filesetentries is read only after getdisconnfilenames, and when it
			// is 0 the file list stays empty while the box still shows 0.
			lstBxDiscFiles.DataSource=null;
            System.Collections.ArrayList filenames = disconnect.getdisconnfilenames((string)lstBxFilesetName.SelectedItem);
            if (disconnect.filesetentries != 0)
            {
                lstBxDiscFiles.DataSource = filenames;
            }
            pnl2dctextBox1.Text = disconnect.filesetentries.ToString();
		}
        #endregion
        #region FindBar
        //find given file or file less match with current file
        private bool performSearchAndSelect(int index, string searchString)
        {
            // Tests one list item at index and, on a match, focuses that list and selects the
            // item. The tab is recognised by its caption, so renaming a tab breaks the search. The
            // XML tab is not handled here and returns false.
            if ("Modified file list" == tabCtrlTAFS.SelectedTab.Text)
            {
                // The item's backslashes are doubled before matching, as findText doubles the
                // search string's. Both sides are uppercased, so matching ignores case.
                string Cstr = lstBxDirtyFileList.Items[index].ToString().Replace("\\", "\\\\").ToUpper();
                searchString = searchString.ToUpper();
                if (Cstr.Contains(searchString))
                {
                    lstBxDirtyFileList.Focus();
                    lstBxDirtyFileList.SelectedIndex = index;
                    return true;
                }
                return false;
            }
            else if ("Disconnected Operation" == tabCtrlTAFS.SelectedTab.Text)
            {
                string Cstr2 = lstBxDiscFiles.Items[index].ToString().Replace("\\", "\\\\").ToUpper();
                searchString = searchString.ToUpper();
                if (Cstr2.Contains(searchString))
                {
                    lstBxDiscFiles.Focus();
                    lstBxDiscFiles.SelectedIndex = index;
                    return true;
                }
                return false;
            }
            return false;
        }


        /// <summary>
        /// Depth-first search in display order that returns the first node after the currently
        /// selected one whose text contains searchString, ignoring case. While SelectedNode is set,
        /// nothing matches; reaching the selected node clears SelectedNode, and later nodes become
        /// candidates. Example: with B selected in A, B, C, the result is the first match in C or
        /// in B's children. The selected node itself is never returned.
        /// </summary>
        private TreeNode searchTree(string searchString, TreeNodeCollection nodeColl)
        {
            int index = 0;
            TreeNode node=null;
            while (index < nodeColl.Count)
            {
                node = nodeColl[index++];
                // With no node selected at the start, the very first node can match, so the search
                // runs from the top of the tree.
                if (trVwXML.SelectedNode == null)
                {
                    string nodename = node.Text.Replace("\\", "\\\\").ToUpper();
                    searchString = searchString.ToUpper();
                    if (nodename.Contains(searchString))
                        return node;
                }
                if (node == trVwXML.SelectedNode)
                    trVwXML.SelectedNode = null;

                //Recursive call
                if (node.Nodes.Count != 0)
                {
                    node = searchTree(searchString, node.Nodes);

                    if (node != null)
                        return node;
                }
            }

            return null;
        }



        /// <summary>
        /// Searches the list on the current tab from the item next to the single selected one, in
        /// the direction bDown gives. The search stops at either end and does not wrap. On the XML
        /// tab it runs searchTree, which always searches forward. Backslashes are doubled here, to
        /// match the doubling in performSearchAndSelect and searchTree.
        /// </summary>
        private void findText(string searchString,bool bDown)
        {
            int idx=0,i=0,totalItems=0;
            searchString = searchString.Replace("\\", "\\\\");
            if ("Modified file list" == tabCtrlTAFS.SelectedTab.Text)
            {
                totalItems = lstBxDirtyFileList.Items.Count;
                if (lstBxDirtyFileList.SelectedItems.Count == 1)
                {
                    object item = lstBxDirtyFileList.SelectedItems[0];
                    idx = lstBxDirtyFileList.Items.IndexOf(item);
                    // Example: with 10 items and item 3 selected, a downward search checks items 4
                    // to 9. With the last item selected, idx becomes 10 and the loop does not run.
                    // If no single item is selected, the search starts at the first or the last
                    // item.
                    idx = bDown == true ? idx + 1 : idx - 1;
                }
                else
                    idx = bDown == true ? 0 : lstBxDirtyFileList.Items.Count - 1;

                // The selection is cleared before searching, so an unsuccessful search leaves
                // nothing selected.
                lstBxDirtyFileList.SelectedItems.Clear();
            }
            else if ("Disconnected Operation" == tabCtrlTAFS.SelectedTab.Text)
            {
                totalItems = lstBxDiscFiles.Items.Count;
                if (lstBxDiscFiles.SelectedItems.Count == 1)
                {
                    object item = lstBxDiscFiles.SelectedItems[0];
                    idx = lstBxDiscFiles.Items.IndexOf(item);
                    idx = bDown == true ? idx + 1 : idx - 1;
                }
                else
                    idx = bDown == true ? 0 : lstBxDiscFiles.Items.Count - 1;

                lstBxDiscFiles.SelectedItems.Clear();
            }
            else if ("XML" == tabCtrlTAFS.SelectedTab.Text)
            {
                // searchTree may set SelectedNode to null while it walks. Assigning its result,
                // which is null when nothing is found, leaves no node selected.
                TreeNode tNode = null;
                tNode = searchTree(searchString, trVwXML.Nodes);
                trVwXML.Focus();
                trVwXML.SelectedNode = tNode;
                return;
            }
            else
            {
                return;
            }

            if (bDown)
            {
                for (i = idx; i < totalItems; i++)
                {
                    if (performSearchAndSelect(i, searchString))
                        return;
                }
            }
            else
            {
                // Upward search, checking items idx down to 0. With the first item selected, idx
                // is -1 and nothing is checked.
                for (i = idx; i >= 0; i--)
                {
                    if (performSearchAndSelect(i, searchString))
                        return;
                }
            }
        }


        /// <summary>
        /// Shows the find dialog modally with the current search text and then runs one search. The
        /// dialog gets a second argument only while "List" is selected and the XML tab is showing.
        /// </summary>
        private void mnuEditFind_Click(object sender, System.EventArgs e)
        {
            
            
            //Disply find dialog
            if (treeVwOptions.SelectedNode == null)
                return;

            findText frm;
            if ("List" == treeVwOptions.SelectedNode.Text && "XML" == tabCtrlTAFS.SelectedTab.Text)
            {
                 frm = new findText(searchString,true);
            }
            else
            {
             frm = new findText(searchString);
            }    
            frm.Owner = this;
            frm.ShowDialog();

            // searchText and searchDown are read only after ShowDialog returns, so any value set
            // on this form while the dialog is open is the one used.
            if ("Tumsvc" == treeVwOptions.SelectedNode.Text)
            {
                tumdlcontrol.findText(searchText, searchDown);
            }
            else if ("List" == treeVwOptions.SelectedNode.Text)
            {
                findText(searchText, searchDown);
            }
            
        }
        private void mnuEditFindNext_Click(object sender, System.EventArgs e)
        {

            // Find Next repeats the last search toward the end, from the current selection. It
            // does nothing when no tree node is selected or when no text has been searched for.
            if (treeVwOptions.SelectedNode == null || searchText.Length == 0) return;

            if ("Tumsvc" == treeVwOptions.SelectedNode.Text)
            {
                tumdlcontrol.findText(searchText, true);
            }
            else if ("List" == treeVwOptions.SelectedNode.Text)
            {
                findText(searchText, true);
            }
            
        }
        private void mnuEditFindPrev_Click(object sender, System.EventArgs e)
        {
            // Same as Find Next but searches toward the start. On the XML tab the tree search
            // still runs forward.
            if (treeVwOptions.SelectedNode == null || searchText.Length == 0) return;

            if ("Tumsvc" == treeVwOptions.SelectedNode.Text)
            {
                tumdlcontrol.findText(searchText, false);
            }
            else if ("List" == treeVwOptions.SelectedNode.Text)
            {
                findText(searchText, false);
            }
          }
        #endregion


    }

}//End of main Namespace 
