namespace brarezo
{
    partial class ProjectInstaller
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.QUAUpdServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.QUAUpdServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // QUAUpdServiceProcessInstaller
            // 
            this.QUAUpdServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.QUAUpdServiceProcessInstaller.Password = null;
            this.QUAUpdServiceProcessInstaller.Username = null;
            // 
            // QUAUpdServiceInstaller
            // 
            this.QUAUpdServiceInstaller.Description = "QanatUniverseAgentUpdater";
            this.QUAUpdServiceInstaller.DisplayName = "QanatUniverseAgentUpdater";
            this.QUAUpdServiceInstaller.ServiceName = "QUAUpdService";
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.QUAUpdServiceProcessInstaller,
            this.QUAUpdServiceInstaller});
        }

        private System.ServiceProcess.ServiceProcessInstaller QUAUpdServiceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller QUAUpdServiceInstaller;
    }
}
