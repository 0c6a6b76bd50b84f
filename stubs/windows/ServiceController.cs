// Stand-in for the Windows service control manager, compiled into a part only when it is built off
// Windows (Mono throws NotImplementedException for ServiceController). Each service is a folder
// under SERVICE_STATE_DIR (default: <temp>/services) holding its status, display name and
// description, so every process sees the same services. An executable "start" or "stop" file in
// that folder is run when the service is started or stopped; one that exits non-zero stands for a
// service that fails during startup (it returns to Stopped) or refuses to stop (it stays Running).
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace System.ServiceProcess
{
    public class ServiceController : Component
    {
        public static string StateFolder
        {
            get { return Environment.GetEnvironmentVariable("SERVICE_STATE_DIR") ?? Path.Combine(Path.GetTempPath(), "services"); }
        }

        public string ServiceName { get; private set; }

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        private string Folder
        {
            get
            {
                string folder = Path.Combine(StateFolder, ServiceName);
                if (!Directory.Exists(folder)) throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
                return folder;
            }
        }

        public ServiceControllerStatus Status
        {
            get { return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(Path.Combine(Folder, "status")).Trim()); }
        }

        public void Start()
        {
            File.WriteAllText(Path.Combine(Folder, "status"), (Run("start") ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped).ToString());
        }

        public void Stop()
        {
            File.WriteAllText(Path.Combine(Folder, "status"), (Run("stop") ? ServiceControllerStatus.Stopped : ServiceControllerStatus.Running).ToString());
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            WaitForStatus(desiredStatus, TimeSpan.MaxValue);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime start = DateTime.Now;
            while (Status != desiredStatus)
            {
                if (DateTime.Now - start > timeout) throw new System.ServiceProcess.TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(250);
            }
        }

        public static ServiceController[] GetServices()
        {
            if (!Directory.Exists(StateFolder)) return new ServiceController[0];
            return Directory.GetDirectories(StateFolder).Select(d => new ServiceController(Path.GetFileName(d))).ToArray();
        }

        /// <summary>
        /// Registers a service as stopped, as the installer does.
        /// </summary>
        public static void Register(string name, string displayName, string description)
        {
            string folder = Path.Combine(StateFolder, name);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "displayname"), displayName);
            File.WriteAllText(Path.Combine(folder, "description"), description);
            File.WriteAllText(Path.Combine(folder, "status"), ServiceControllerStatus.Stopped.ToString());
        }

        public static void Unregister(string name)
        {
            Directory.Delete(Path.Combine(StateFolder, name), true);
        }

        private bool Run(string hook)
        {
            string script = Path.Combine(Folder, hook);
            if (!File.Exists(script)) return true;
            using (Process p = Process.Start(new ProcessStartInfo("/bin/sh", "\"" + script + "\"") { UseShellExecute = false }))
            {
                p.WaitForExit();
                return p.ExitCode == 0;
            }
        }
    }
}
