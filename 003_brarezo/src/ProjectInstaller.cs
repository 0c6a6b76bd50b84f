/*
 * Installer that InstallHelper discovers through RunInstaller; it applies the service name,
 * display name and description from InstallInfo over the designer defaults and sets automatic
 * start.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace brarezo
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        private static Logger logger;
        public ProjectInstaller()
        {
            InitializeComponent();

            logger = Logger.getInstance();

            InstallInfo instans = InstallInfo.GetInstans();
            // Must follow InitializeComponent, which creates these installers.
            QUAUpdServiceInstaller.ServiceName = instans.ServiceName;
            QUAUpdServiceInstaller.DisplayName = instans.DisplayName;
            QUAUpdServiceInstaller.Description = instans.Description;
            QUAUpdServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
        }
    }
}
