using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace CyviVia.AgentPortal
{
	[RunInstaller(true)]
	public class ProjectInstaller : System.Configuration.Install.Installer
	{
		private System.ServiceProcess.ServiceProcessInstaller APServiceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller APServiceInstaller;
		private static string _serviceName = "Quamenia(r) Agent Portal"; 
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ProjectInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			this.APServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.APServiceInstaller = new System.ServiceProcess.ServiceInstaller();

			// 
			// serviceProcessInstaller1
			// 
			this.APServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			this.APServiceProcessInstaller.Password = null;
			this.APServiceProcessInstaller.Username = null;
			// 
			// serviceInstaller1
			// 
			this.APServiceInstaller.ServiceName = _serviceName;
			this.APServiceInstaller.DisplayName = "Quamenia Agent Portal";
            this.APServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            this.APServiceInstaller.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.serviceInstaller1_AfterInstall);
            // 
			// ProjectInstaller
			// 
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {this.APServiceProcessInstaller,this.APServiceInstaller});

		}
		#endregion

        private void serviceInstaller1_AfterInstall(object sender, System.Configuration.Install.InstallEventArgs e)
        {
            // need to start the service here
            ServiceController APServiceController = new ServiceController(_serviceName);
            APServiceController.Start();
        }
	}
}
