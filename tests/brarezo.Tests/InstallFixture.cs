using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace brarezo.Tests
{
    /// <summary>
    /// Lays an install around the test output (stubs/agent/lay.sh), starts the gate stand-in and
    /// starts the service as mono-service would, so that requests reach it through its pipe.
    /// </summary>
    public class InstallFixture : IDisposable
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        public static readonly string Demo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../.."));
        public static readonly string Install = Path.Combine(Demo, "install");
        public static readonly string AgentJson = Path.Combine(Install, "_qua", "qua", "agent.json");
        public static readonly string Log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "brarezo_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
        public readonly int Port;
        private Process gate;

        public InstallFixture()
        {
            Environment.SetEnvironmentVariable("SERVICE_STATE_DIR", Path.Combine(Demo, "services"));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Lay();
            System.IO.File.WriteAllText(AgentJson, System.IO.File.ReadAllText(AgentJson).Replace("\"INFO\"", "\"TRACE\""));
            if (System.IO.File.Exists(Log)) System.IO.File.Delete(Log);
            StartGate();
            ServiceHost.Instance.Start();
        }

        /// <summary>
        /// Lays the agent at version 1.0.0 and the gate folder (1.1.0) again.
        /// </summary>
        public void Lay()
        {
            Run("bash", Path.Combine(Root, "stubs/agent/lay.sh") + " " + Demo + " " + Port);
        }

        public void StartGate()
        {
            gate = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gate.exe") + " " + Port + " " + Path.Combine(Demo, "gate") + " 512") { UseShellExecute = false, RedirectStandardOutput = true });
            gate.StandardOutput.ReadLine();
        }

        public void StopGate()
        {
            gate.Kill();
            gate.WaitForExit();
        }

        public void Dispose()
        {
            StopGate();
        }

        public static int Run(string file, string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        /// <summary>
        /// One request through the service's pipe, as the tray client sends it.
        /// </summary>
        public static string Send(string request)
        {
            using (var pipe = new NamedPipeClientStream(".", Label.PIPE_NAME, PipeDirection.InOut))
            {
                pipe.Connect(10000);
                new BinaryWriter(pipe, Encoding.UTF8, true).Write(request);
                return new BinaryReader(pipe, Encoding.UTF8, true).ReadString();
            }
        }

        public static dynamic Reply(string request)
        {
            return Codeplex.Data.DynamicJson.Parse(Send(request));
        }

        /// <summary>
        /// Polls a status operation, as the progress dialogs do, until last step ends or a step fails.
        /// </summary>
        public static string Poll(string operation, string lastStep)
        {
            for (int i = 0; i < 120; i++)
            {
                dynamic status = Reply("{\"operation\":\"" + operation + "\"}");
                if (status.status == "failed" || (status.operation == lastStep && status.status != "doing")) return status.operation + ":" + status.status + ":" + status.message;
                Thread.Sleep(500);
            }
            return "timeout";
        }
    }

    /// <summary>
    /// The service, started once for the whole run as the service control manager would.
    /// </summary>
    public class ServiceHost : QuaUpdateService
    {
        public static readonly ServiceHost Instance = new ServiceHost();

        public void Start() { OnStart(new string[0]); }
        public new void Stop() { OnStop(); }
        public void Tick() { typeof(QuaUpdateService).GetMethod("UpdateTimer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(this, new object[] { null, null }); }
    }

    [CollectionDefinition("install")]
    public class InstallCollection : ICollectionFixture<InstallFixture>
    {
    }
}
