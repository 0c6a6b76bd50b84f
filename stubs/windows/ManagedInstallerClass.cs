// Stand-in for the Windows installer, compiled into a part only when it is built off Windows
// (Mono throws NotImplementedException for InstallHelper). It registers, or with /u removes, the
// services of the assembly's [RunInstaller(true)] installers in the service-manager stand-in.
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

namespace System.Configuration.Install
{
    public static class ManagedInstallerClass
    {
        public static void InstallHelper(string[] args)
        {
            bool uninstall = args.Contains("/u");
            Assembly assembly = Assembly.LoadFrom(args.Last());
            foreach (Type type in assembly.GetTypes().Where(t => t.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller)))
            {
                Installer installer = (Installer)Activator.CreateInstance(type);
                foreach (ServiceInstaller service in installer.Installers.OfType<ServiceInstaller>())
                {
                    if (uninstall) ServiceController.Unregister(service.ServiceName);
                    else ServiceController.Register(service.ServiceName, service.DisplayName, service.Description);
                }
            }
        }
    }
}
