using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace rvasvc {
/// <summary>
/// Summary description for ProjectInstaller.
/// </summary>
[RunInstaller(true)]
public class ProjectInstaller : System.Configuration.Install.Installer
{
	/// <summary>
	/// Required designer variable.
	/// </summary>
	private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
	private System.ServiceProcess.ServiceInstaller serviceInstaller1;
	private System.ComponentModel.Container components = null;

	public ProjectInstaller()
	{
		// This call is required by the Designer.
		InitializeComponent();
	}

	/// <summary> 
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose(bool disposing )
	{
		if ( disposing && components != null )
		{
			components.Dispose();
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
		//
		// serviceProcessInstaller1
		//
		this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
		this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
		this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
		this.serviceProcessInstaller1.Password = "0";
		this.serviceProcessInstaller1.Username = "0";
		this.serviceInstaller1.ServiceName = "Radius Voice Accounting";

		//
		// call this to build the setup by adding both installers
		//
		this.Installers.AddRange(new System.Configuration.Install.Installer[] {
						this.serviceProcessInstaller1,this.serviceInstaller1});

	}
	#endregion
}
}
