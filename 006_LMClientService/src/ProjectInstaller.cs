using System.ServiceProcess;
using Microsoft.Win32;

namespace LMClientService {
	/// <summary>
	/// Lets installutil discover this installer and register the service.
	/// </summary>
	[System.ComponentModel.RunInstaller(true)]
	public class ProjectInstaller: System.Configuration.Install.Installer {
		// Required designer variable.
		private System.ComponentModel.IContainer components = null;
		private ServiceProcessInstaller serviceProcessInstaller1;
		private ServiceInstaller serviceInstaller1;

		public ProjectInstaller() {
			// This call is required by the Designer.
			InitializeComponent();
		}

		protected override void Dispose(bool disposing) {
			// Clean up any resources being used.
			if (disposing && this.components != null)
				this.components.Dispose();

			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller1 = new ServiceInstaller();

            this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;

            this.serviceInstaller1.Description = "Enables the GFC License Manager Client service. See the GFC user guide for more information";
            this.serviceInstaller1.DisplayName = "GFC License Manager Client";
            this.serviceInstaller1.ServiceName = "LMCService";
            this.serviceInstaller1.StartType = ServiceStartMode.Automatic;
            this.serviceInstaller1.ServicesDependedOn = new string[] { "HTTP" };

			using (Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
			{
				int clusterEnabled = 0;
				Microsoft.Win32.RegistryKey briririoKey = hklm.OpenSubKey(@"Software\Briririo");
				if (briririoKey != null)
				{
					clusterEnabled = (int)briririoKey.GetValue("ClusterEnabled", 0);
				}

				// Disable  License Client service because it should only be run on demand during cluster failovers
				if (clusterEnabled != 0)
				{
					this.serviceInstaller1.StartType = ServiceStartMode.Disabled;
				}

			}

			this.Installers.AddRange(new System.Configuration.Install.Installer[] {this.serviceProcessInstaller1,
														this.serviceInstaller1});

		}

		#endregion
	}
} // namespace
