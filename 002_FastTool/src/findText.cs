/*
 * Modal dialog that prefills its box with the caller's search text and, through the second
 * constructor, can hide the direction choice; Enter runs the Find click and Esc maps to Cancel,
 * and Find's click handler runs before the button's DialogResult.OK closes the form, so the owner
 * holds the new values as soon as ShowDialog returns.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace FastTool
{
	/// <summary>
	/// Find dialog of the Edit menu. Find hands the text and the direction to the owning MainFrm
	/// through its public searchString and searchDown properties; Cancel leaves them as they were.
	/// </summary>
	public class findText : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Label lblFindWhat;
        private System.Windows.Forms.TextBox txtFind;
        private System.Windows.Forms.GroupBox grpDirection;
        private System.Windows.Forms.RadioButton rdBtnUp;
        private System.Windows.Forms.RadioButton rdBtnDown;
        private System.Windows.Forms.Button btnFind;
        private System.Windows.Forms.Button btnCancel;
        private System.ComponentModel.Container components = null;

		public findText(string searchString)
		{
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Starts the box with the caller's text; the direction defaults to Down as set in
            // InitializeComponent.
            txtFind.Text = searchString;
		}

        // The XML tree is searched forward only, so the direction is not offered there.
        public findText(string searchString, bool bForwardOnly) : this(searchString)
        {
            grpDirection.Visible = !bForwardOnly;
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
            this.lblFindWhat = new System.Windows.Forms.Label();
            this.txtFind = new System.Windows.Forms.TextBox();
            this.grpDirection = new System.Windows.Forms.GroupBox();
            this.rdBtnUp = new System.Windows.Forms.RadioButton();
            this.rdBtnDown = new System.Windows.Forms.RadioButton();
            this.btnFind = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.grpDirection.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblFindWhat
            // 
            this.lblFindWhat.Location = new System.Drawing.Point(8, 16);
            this.lblFindWhat.Name = "lblFindWhat";
            this.lblFindWhat.Size = new System.Drawing.Size(64, 16);
            this.lblFindWhat.TabIndex = 0;
            this.lblFindWhat.Text = "Find what:";
            // 
            // txtFind
            // 
            this.txtFind.Location = new System.Drawing.Point(72, 13);
            this.txtFind.Name = "txtFind";
            this.txtFind.Size = new System.Drawing.Size(232, 20);
            this.txtFind.TabIndex = 1;
            // 
            // grpDirection
            // 
            this.grpDirection.Controls.Add(this.rdBtnUp);
            this.grpDirection.Controls.Add(this.rdBtnDown);
            this.grpDirection.Location = new System.Drawing.Point(168, 44);
            this.grpDirection.Name = "grpDirection";
            this.grpDirection.Size = new System.Drawing.Size(136, 44);
            this.grpDirection.TabIndex = 2;
            this.grpDirection.TabStop = false;
            this.grpDirection.Text = "Direction";
            // 
            // rdBtnUp
            // 
            this.rdBtnUp.Location = new System.Drawing.Point(10, 18);
            this.rdBtnUp.Name = "rdBtnUp";
            this.rdBtnUp.Size = new System.Drawing.Size(48, 18);
            this.rdBtnUp.TabIndex = 0;
            this.rdBtnUp.Text = "&Up";
            // 
            // rdBtnDown
            // 
            this.rdBtnDown.Checked = true;
            this.rdBtnDown.Location = new System.Drawing.Point(64, 18);
            this.rdBtnDown.Name = "rdBtnDown";
            this.rdBtnDown.Size = new System.Drawing.Size(60, 18);
            this.rdBtnDown.TabIndex = 1;
            this.rdBtnDown.TabStop = true;
            this.rdBtnDown.Text = "&Down";
            // 
            // btnFind
            // 
            this.btnFind.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnFind.Location = new System.Drawing.Point(312, 12);
            this.btnFind.Name = "btnFind";
            this.btnFind.Size = new System.Drawing.Size(75, 23);
            this.btnFind.TabIndex = 3;
            this.btnFind.Text = "&Find";
            this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(312, 41);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            // 
            // findText
            // 
            this.AcceptButton = this.btnFind;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(396, 96);
            this.Controls.Add(this.lblFindWhat);
            this.Controls.Add(this.txtFind);
            this.Controls.Add(this.grpDirection);
            this.Controls.Add(this.btnFind);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "findText";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Find";
            this.grpDirection.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        #region Find button
        // The owner reads searchString and searchDown once this dialog has closed.
        private void btnFind_Click(object sender, System.EventArgs e)
        {
            // The dialog must be shown with a MainFrm as Owner: any other owner makes the cast
            // throw, and no owner leaves frm null.
            MainFrm frm = (MainFrm)this.Owner;
            frm.searchString = txtFind.Text;
            frm.searchDown = rdBtnDown.Checked;
        }
        #endregion
	}
}
