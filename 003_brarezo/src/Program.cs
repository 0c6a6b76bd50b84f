/*
 * Entry point that either runs the update service under the service control manager or, given a
 * first argument, registers or unregisters the executable as a Windows service. Registration
 * passes an optional display name and description through the InstallInfo object that the
 * installer reads, and both modes first check the installed services for Label.SERVICE_NAME.
 */
using System.Configuration.Install;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

namespace brarezo
{

    internal static class Program
    {
        private const string REGISTER_MODE = "--register";
        private const string UNREGISTER_MODE = "--unregister";
        private static Logger logger;

        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        static void Main(string[] args)
        {   
            logger = Logger.getInstance();
            Label lb = new Label();
            // No arguments means a service start: ServiceBase.Run blocks until the service stops.
            if (args.Length == 0)
            {
                ServiceBase[] services;
                services = new ServiceBase[]
                {
                    new QuaUpdateService()
                };

                ServiceBase.Run(services);
            }
            else
            {
                SelectRunMode(args);
            }
        }

        static void SelectRunMode(string[] args)
        {
            string arg = args[0];
            switch (arg)
            {
                case REGISTER_MODE:
                    //登録
                    ServiceRegister(args);
                    break;

                case UNREGISTER_MODE:
                    //登録解除
                    ServiceUnRegister();
                    break;

                default:
                    // Any other first argument, including a differently cased flag, is only logged
                    // as an error.
                    logger.error(Label.WINDOWS_SERVICE_FIRST_AGUMENT_ERR + "(input:" + args[0] + ")");
                    break;
            }
        }

        static void ServiceRegister(string[] args)
        {
            if (IsServiceRegisted())
            {
                logger.error(Label.REGISTER_WINDOWS_SERVICE_ALREADY_REGISTERD);
                return;
            }

            // Display name (args[1]) and description (args[2]) must be set before InstallHelper,
            // because ProjectInstaller's constructor reads them from InstallInfo.GetInstans.
            InstallInfo instans = InstallInfo.GetInstans();
            if (args.Length >= 2)
            {
                instans.DisplayName = args[1];
            }
            if (args.Length >= 3)
            {
                instans.Description = args[2];
            }

            var exePath = Assembly.GetEntryAssembly().Location;
            // InstallHelper runs the assembly's RunInstaller installers; with /u it uninstalls
            // instead.
            ManagedInstallerClass.InstallHelper(new[] { exePath });
            // These info lines are written only when the logger level is INFO or TRACE.
            logger.info("サービス名：" + Label.SERVICE_NAME);
            logger.info("表示名：" + instans.DisplayName);
            logger.info("説明：" + instans.Description);
            logger.info(Label.REGISTER_WINDOWS_SERVICE_SUCCESS);
        }

        static void ServiceUnRegister()
        {
            if (!IsServiceRegisted())
            {
                logger.error(Label.UNREGISTER_WINDOWS_SERVICE_NOT_FOUND);
                return;
            }

            var exePath = Assembly.GetEntryAssembly().Location;
            ManagedInstallerClass.InstallHelper(new[] { "/u", exePath });
            logger.info(Label.UNREGISTER_WINDOWS_SERVIC_SUCCESS);
        }

        static bool IsServiceRegisted()
        {
            // Exact, case-sensitive comparison with the service name.
            return ServiceController.GetServices().Any(s => s.ServiceName == Label.SERVICE_NAME);
        }
    }
}
