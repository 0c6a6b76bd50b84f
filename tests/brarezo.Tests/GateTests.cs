/*
 * Update-flow tests that send requests through the service's pipe. The shared InstallFixture lays
 * an agent at 1.0.0 and a gate folder offering 1.1.0. The gate process serves that folder. A
 * failed update is provoked by deleting the gate's module.zip. The hourly check is driven
 * in-process by ServiceHost.Instance.Tick. Each test that changes the install or the gate folder
 * calls install.Lay() in finally, so later tests in the collection see the laid state again.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace brarezo.Tests
{
    [Collection("install")]
    public class GateTests
    {
        /// <summary>
        /// Kept only so tests can call Lay() to restore the install after they change it.
        /// </summary>
        private readonly InstallFixture install;
        /// <summary>
        /// The same folder InstallFixture passes to gate.exe, so files written or deleted here
        /// change what the gate serves.
        /// </summary>
        private readonly string gate = Path.Combine(InstallFixture.Demo, "gate");

        public GateTests(InstallFixture install)
        {
            this.install = install;
        }

        /// <summary>
        /// Treats the QuConnect.jar entry of version_dialog as the installed agent version. It is
        /// "1.0.0" after Lay() and "1.1.0" after a successful update.
        /// </summary>
        private static string AgentVersion()
        {
            return InstallFixture.Reply("{\"operation\":\"version_dialog\"}").data["QuConnect.jar"];
        }

        [Fact]
        public void UpdateInfoDialogComparesTheLocalVersionWithTheServers()
        {
            dynamic data = InstallFixture.Reply("{\"operation\":\"updateinfo_dialog\"}").data;
            Assert.Equal("1.0.0", data.localVersion);
            Assert.Equal("1.1.0", data.serverVersion);
            Assert.Equal("1.0.0 から 1.1.0 への更新です。", data.releaseNote);
            // The reply carries every value as a string, so isUpdate is compared with "true"
            // rather than a bool.
            Assert.Equal("true", data.isUpdate);
        }

        [Fact]
        public void UpdateNotifycationGivesIsUpdateAndTheNotificationSetting()
        {
            dynamic data = InstallFixture.Reply("{\"operation\":\"update_notifycation\"}").data;
            Assert.Equal("true", data.isUpdate);
            // "0" is the notification setting that the tests restore in updater.json after
            // changing it.
            Assert.Equal("0", data.updatenotification);
        }

        [Fact]
        public void AgentUpdateRunsEveryStepAndLeavesTheNewVersion()
        {
            try
            {
                // agent_update replies at once with the start message and runs its steps in the
                // background, so the outcome is read by polling.
                Assert.Equal(Label.AGENT_UPDATE_START, InstallFixture.Reply("{\"operation\":\"agent_update\"}").message);
                // Poll returns "operation:status:message". Here the last step "test" ended with
                // success and an empty message.
                Assert.Equal("test:success:", InstallFixture.Poll("agent_update_status", "test"));
                Assert.Equal("1.1.0", AgentVersion());
                // Once local and server versions are both 1.1.0, updateinfo_dialog stops offering
                // an update.
                Assert.Equal("false", InstallFixture.Reply("{\"operation\":\"updateinfo_dialog\"}").data.isUpdate);
                // The agentId survives the update, so agent.json settings are carried into the new
                // install rather than replaced by the shipped file.
                Assert.Equal("demo-agent", Codeplex.Data.DynamicJson.Parse(System.IO.File.ReadAllText(InstallFixture.AgentJson)).agentId);
                Assert.Equal("Running", InstallFixture.Reply("{\"operation\":\"agent_status\"}").data.status);
            }
            finally
            {
                install.Lay();
            }
        }

        [Fact]
        public void FailedAgentUpdateIsRolledBackToTheOldVersion()
        {
            try
            {
                // Without module.zip on the gate, the download step of agent_update fails.
                System.IO.File.Delete(Path.Combine(gate, "agent", "module.zip"));
                InstallFixture.Reply("{\"operation\":\"agent_update\"}");
                // Poll stops at the first failed step, so the result names download rather than
                // the last step "test".
                Assert.StartsWith("download:failed:", InstallFixture.Poll("agent_update_status", "test"));
                Assert.Equal(Label.AGENT_ROLLBACK_START, InstallFixture.Reply("{\"operation\":\"agent_rollback\"}").message);
                Assert.Equal("start:success:", InstallFixture.Poll("agent_rollback_status", "start"));
                Assert.Equal("1.0.0", AgentVersion());
                // A completed rollback leaves no _qua_backup folder behind.
                Assert.False(Directory.Exists(Path.Combine(InstallFixture.Install, "_qua_backup")));
            }
            finally
            {
                install.Lay();
            }
        }

        [Fact]
        public void UpdaterUpdateSavesThePidAndUnpacksTheUpdaterModule()
        {
            dynamic info = InstallFixture.Reply("{\"operation\":\"updater_update_dialog\"}").data;
            Assert.Equal("1.0.0.0", info.localVersion);
            Assert.Equal("1.1.0.0", info.serverVersion);
            Assert.Equal("アップデーター 1.1.0.0 の更新です。", info.releaseNote);
            Assert.Equal("true", info.isUpdate);
            dynamic reply = InstallFixture.Reply("{\"operation\":\"updater_update\",\"processId\":\"4242\"}").data;
            Assert.Equal(InstallFixture.Install, reply.path);
            // client.pid may begin with a UTF-8 byte order mark, so it is trimmed before comparing
            // with the processId sent.
            Assert.Equal("4242", System.IO.File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "client.pid")).TrimStart('\uFEFF'));
            // The updater module is unpacked into _brarezotmp under the install folder, the same
            // folder the reply returns as path.
            Assert.True(System.IO.File.Exists(Path.Combine(InstallFixture.Install, "_brarezotmp", "brarezosupport.exe")));
        }

        /// <summary>
        /// Two ticks, neither of which may start an update. The first runs with updatemethod 1. The
        /// second runs with updatemethod 0 but with the gate reporting 1.0.0, the same as the local
        /// version. Finding no _qua_backup and an unchanged version shows nothing ran.
        /// </summary>
        [Fact]
        public void HourlyCheckChangesNothingWithManualUpdatesOrNoNewerVersion()
        {
            string updater = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updater.json");
            try
            {
                System.IO.File.WriteAllText(updater, "{\"updatemethod\":1,\"updatenotification\":0}");
                ServiceHost.Instance.Tick();
                System.IO.File.WriteAllText(updater, "{\"updatemethod\":0,\"updatenotification\":0}");
                System.IO.File.WriteAllText(Path.Combine(gate, "agent", "version"), "1.0.0");
                // Gives the gate a release note file for the version it now reports.
                System.IO.File.WriteAllText(Path.Combine(gate, "agent", "releasenote", "1.0.0.txt"), "");
                ServiceHost.Instance.Tick();
                Assert.False(Directory.Exists(Path.Combine(InstallFixture.Install, "_qua_backup")));
                Assert.Equal("1.0.0", AgentVersion());
            }
            finally
            {
                install.Lay();
            }
        }

        [Fact]
        public async Task HourlyCheckUpdatesAndRollsBackAFailedUpdateWhileRefusingAgentOperations()
        {
            try
            {
                System.IO.File.Delete(Path.Combine(gate, "agent", "module.zip"));
                // The tick runs on another task so requests can be sent while it works. The
                // one-second sleep gives it time to set AutoUpdateStatus before the checks below.
                Task tick = Task.Run(() => ServiceHost.Instance.Tick());
                System.Threading.Thread.Sleep(1000);
                Assert.True(AutoUpdateStatus.getInstance().status);
                // While the hourly update runs, agent operations are answered with
                // AUTO_UPDATE_DOING instead of being carried out.
                Assert.Equal(Label.AUTO_UPDATE_DOING, InstallFixture.Reply("{\"operation\":\"agent_start\"}").message);
                await tick;
                // The flag is cleared once the tick returns, even though the update failed.
                Assert.False(AutoUpdateStatus.getInstance().status);
                Assert.StartsWith("download:failed:", InstallFixture.Poll("agent_update_status", "test"));
                // The tick rolled back the failed download by itself, without an agent_rollback
                // request.
                Assert.Equal("start:success:", InstallFixture.Poll("agent_rollback_status", "start"));
                Assert.Equal("1.0.0", AgentVersion());
            }
            finally
            {
                install.Lay();
            }
        }

        [Fact]
        public void RmoduleJoinsEveryChunkAndChecksumRefusesOtherText()
        {
            // Calls rmodule in-process, not through the pipe. The result must equal module.zip
            // byte for byte.
            byte[] module = new GateHttpService().rmodule();
            Assert.Equal(System.IO.File.ReadAllBytes(Path.Combine(gate, "agent", "module.zip")), module);
            // The bound 2 * 512 uses the same 512 that InstallFixture passes to gate.exe.
            Assert.True(module.Length > 2 * 512);
            string data = Convert.ToBase64String(module);
            // The expected checksum is the SHA-256 of the ASCII bytes of the Base64 text. It is
            // written as uppercase hex with BitConverter's dashes removed.
            string hash = BitConverter.ToString(System.Security.Cryptography.SHA256.Create().ComputeHash(System.Text.Encoding.ASCII.GetBytes(data))).Replace("-", "");
            Assert.True(new Checksum().Check(hash, data));
            Assert.False(new Checksum().Check(hash, data + "A"));
            // Check compares case-sensitively, so the lowercase form of a correct hash is refused.
            Assert.False(new Checksum().Check(hash.ToLower(), data));
        }
    }
}
