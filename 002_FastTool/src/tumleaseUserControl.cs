using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace FastTool
{
	/// <summary>
	/// The "Tumsvc" pane of MainFrm. Nothing in the product hands it lease entries, so it holds
	/// no list of its own.
	/// </summary>
	public class tumleaseUserControl : System.Windows.Forms.UserControl
	{
        private System.ComponentModel.Container components = null;

		public tumleaseUserControl()
		{
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.SuspendLayout();
            // 
            // tumleaseUserControl
            // 
            this.Name = "tumleaseUserControl";
            this.Size = new System.Drawing.Size(840, 676);
            this.ResumeLayout(false);

		}
		#endregion

        #region FindBar
        // Called by Find, Find Next and Find Previous while the Tumsvc node is selected. The pane
        // holds no entries, so there is nothing to match or select.
        public void findText(string searchString, bool bDown)
        {
        }
        #endregion
	}
}
