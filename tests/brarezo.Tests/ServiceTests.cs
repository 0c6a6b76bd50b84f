/*
 * Tests of the service's behaviour as seen from outside. Requests go through its pipe, and
 * brarezo.exe is run with --register and --unregister. Results are read back from the log file,
 * from the service folders under SERVICE_STATE_DIR and from agent.json. Agent service state lives
 * under Demo/services, the folder InstallFixture sets as SERVICE_STATE_DIR. Tests that change a
 * start script, updater.json, agent.json, the branding file or static labels restore them in
 * finally. The AutoUpdateStatus singleton is put back the same way, since every test shares one
 * service and one install.
 */
using System;
using System.IO;
using Xunit;

namespace brarezo.Tests
{
    [Collection("install")]
    public class ServiceTests
    {
        private readonly InstallFixture install;

        public ServiceTests(InstallFixture install)
        {
            this.install = install;
        }

        [Fact]
        public void ServiceLogsItsStartAnswersOnItsPipeAndLogsItsStop()
        {
            // agent_status succeeds whether or not the agent is running.
            Assert.Equal("success", InstallFixture.Reply("{\"operation\":\"agent_status\"}").status);
            // Stop calls OnStop on the shared service instance. The start entry in the log comes
            // from the fixture's Start.
            ServiceHost.Instance.Stop();
            // The fixture deletes today's log before starting the service, so the file holds only
            // this run's entries.
            string log = System.IO.File.ReadAllText(InstallFixture.Log);
            Assert.Contains(Label.WINDOWS_SERVICE_START, log);
            Assert.Contains(Label.WINDOWS_SERVICE_STOP, log);
        }

        [Fact]
        public void RegisterRefusesASecondRegisterAndUnregisterRefusesAMissingService()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "brarezo.exe");
            string services = Path.Combine(InstallFixture.Demo, "services");
            // Registering writes the display name under services/QUAUpdService.
            InstallFixture.Run("mono", exe + " --register \"Demo Updater\" \"Demo description\"");
            Assert.Equal("Demo Updater", System.IO.File.ReadAllText(Path.Combine(services, "QUAUpdService", "displayname")));
            // Exit codes are not checked. The refusals of the second --register, the second
            // --unregister and --wrong are proved only by their log lines below.
            InstallFixture.Run("mono", exe + " --register");
            InstallFixture.Run("mono", exe + " --unregister");
            // Unregistering removes the whole service folder, so the next --unregister finds
            // nothing.
            Assert.False(Directory.Exists(Path.Combine(services, "QUAUpdService")));
            InstallFixture.Run("mono", exe + " --unregister");
            InstallFixture.Run("mono", exe + " --wrong");
            string log = System.IO.File.ReadAllText(InstallFixture.Log);
            Assert.Contains(Label.REGISTER_WINDOWS_SERVICE_ALREADY_REGISTERD, log);
            Assert.Contains(Label.UNREGISTER_WINDOWS_SERVICE_NOT_FOUND, log);
            // An unknown first argument is logged as the label followed by the input in
            // parentheses.
            Assert.Contains(Label.WINDOWS_SERVICE_FIRST_AGUMENT_ERR + "(input:--wrong)", log);
        }

        [Fact]
        public void AgentStartAndStopFlipTheAgentServiceStatus()
        {
            dynamic start = InstallFixture.Reply("{\"operation\":\"agent_start\"}");
            Assert.Equal("エージェントを起動しました。", start.message);
            Assert.Equal("Running", InstallFixture.Reply("{\"operation\":\"agent_status\"}").data.status);
            // A second agent_start while the agent is already running is answered with the failure
            // message instead of the start message.
            Assert.Equal("エージェントを起動できませんでした。", InstallFixture.Reply("{\"operation\":\"agent_start\"}").message);
            Assert.Equal("エージェントを停止しました", InstallFixture.Reply("{\"operation\":\"agent_stop\"}").message);
            Assert.Equal("Stopped", InstallFixture.Reply("{\"operation\":\"agent_status\"}").data.status);
        }

        [Fact]
        public void AgentStartFailsWhenTheAgentServiceFallsBackToStopped()
        {
            try
            {
                // Adding "exit 1" to the agent service's start script makes the start fail; Lay()
                // puts the script back.
                System.IO.File.AppendAllText(Path.Combine(InstallFixture.Demo, "services", "QUAService", "start"), "exit 1\n");
                // The request runs on its own task with a two-minute wait, so a service that never
                // answers fails the test instead of hanging it.
                var start = System.Threading.Tasks.Task.Run(() => InstallFixture.Send("{\"operation\":\"agent_start\"}"));
                Assert.True(start.Wait(TimeSpan.FromMinutes(2)));
                // The raw reply is checked, not a parsed one, so the status must be the first key.
                Assert.StartsWith("{\"status\":\"failed\"", start.Result);
                // After the failed start, the agent service is reported as Stopped.
                Assert.Equal("Stopped", InstallFixture.Reply("{\"operation\":\"agent_status\"}").data.status);
            }
            finally
            {
                install.Lay();
            }
        }

        [Fact]
        public void VersionDialogListsTheModulesThatUtilJarReports()
        {
            dynamic data = InstallFixture.Reply("{\"operation\":\"version_dialog\"}").data;
            // Module versions are keyed by jar name in the data, next to the label fields.
            Assert.Equal("1.0.0", data["QuConnect.jar"]);
            Assert.Equal("1.0.0", data["Util.jar"]);
            Assert.Equal(Label.AGENT_NAME, data.dialogTitle);
            Assert.Equal(Label.COPYRIGHT, data.copyRight);
            Assert.Equal(Label.PRODUCT_SERVICE_NAME, data.agentName);
        }

        [Fact]
        public void UpdaterSettingIsReadAndRewrittenWithTheValuesSent()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updater.json");
            try
            {
                Assert.Equal("0", InstallFixture.Reply("{\"operation\":\"updater_setting_dialog\"}").data.updatemethod);
                // The values are sent as JSON numbers, but the dialog reads them back as strings.
                dynamic set = InstallFixture.Reply("{\"operation\":\"updater_setting_dialog_set\",\"updatemethod\":1,\"updatenotification\":1}");
                Assert.Equal(Label.UPDATER_CONFIG_SETTING, set.message);
                dynamic data = InstallFixture.Reply("{\"operation\":\"updater_setting_dialog\"}").data;
                Assert.Equal("1", data.updatemethod);
                Assert.Equal("1", data.updatenotification);
            }
            finally
            {
                // Writes back 0/0, which is what other tests expect from updater_setting_dialog
                // and update_notifycation.
                System.IO.File.WriteAllText(path, "{\"updatemethod\":0,\"updatenotification\":0}");
            }
        }

        [Fact]
        public void AgentSettingDialogGivesThePathOfJsonrw()
        {
            // The path is the install folder with a backslash-separated tail, whatever the
            // platform's separator.
            Assert.Equal(InstallFixture.Install + @"\_qua\qua\jsonrw.exe", InstallFixture.Reply("{\"operation\":\"agent_setting_dialog\"}").data.path);
        }

        [Fact]
        public void UpdaterConfigUpdateReadsAgentJsonAgain()
        {
            string text = System.IO.File.ReadAllText(InstallFixture.AgentJson);
            try
            {
                // proxy.invalid makes the reloaded value easy to tell apart from the laid empty
                // proxyHost.
                System.IO.File.WriteAllText(InstallFixture.AgentJson, text.Replace("\"proxyHost\":\"\"", "\"proxyHost\":\"proxy.invalid\""));
                Assert.Equal("success", InstallFixture.Reply("{\"operation\":\"updater_config_update\"}").status);
                Assert.Equal("proxy.invalid", AgentConfigSetting.getInstance().proxyHost);
            }
            finally
            {
                System.IO.File.WriteAllText(InstallFixture.AgentJson, text);
                // After restoring the file, the settings singleton must be reloaded as well, or it
                // keeps the changed proxyHost for later tests.
                AgentConfigSetting.getInstance().updaterConfigUpdate();
            }
        }

        [Fact]
        public void UnknownOperationsAndAgentOperationsDuringTheHourlyUpdateFail()
        {
            dynamic unknown = InstallFixture.Reply("{\"operation\":\"no_such_operation\"}");
            Assert.Equal("failed", unknown.status);
            Assert.Contains("no_such_operation", unknown.message);
            // Setting the flag directly stands for an hourly update in progress, without running
            // Tick.
            AutoUpdateStatus.getInstance().status = true;
            try
            {
                // Each of these five operations is refused with AUTO_UPDATE_DOING while the flag
                // is set.
                foreach (string operation in new[] { "agent_start", "agent_stop", "agent_update", "agent_rollback", "updater_update" })
                {
                    dynamic reply = InstallFixture.Reply("{\"operation\":\"" + operation + "\"}");
                    Assert.Equal("failed", reply.status);
                    Assert.Equal(Label.AUTO_UPDATE_DOING, reply.message);
                }
                // Status requests are still answered while the flag is set.
                Assert.Equal("success", InstallFixture.Reply("{\"operation\":\"agent_status\"}").status);
            }
            finally
            {
                // Cleared in finally, because a flag left set would make every later agent
                // operation fail.
                AutoUpdateStatus.getInstance().status = false;
            }
        }

        [Fact]
        public void BrandingFileSuffixesPipeAndServiceNamesAndLabels()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "_brarezo.json");
            // Label fields are static and shared by all tests, so their current values are saved
            // for restoring.
            string pipe = Label.PIPE_NAME, service = Label.SERVICE_NAME, agentService = Label.AGENT_SERVICE_NAME, display = Label.DISPLAY_NAME, agent = Label.AGENT_NAME, product = Label.PRODUCT_SERVICE_NAME;
            System.IO.File.WriteAllText(path, "{\"usename\":\"X\",\"uselabel\":\"エックス\"}");
            try
            {
                // A new Label reads _brarezo.json from the base directory and rewrites the static
                // fields. usename is appended as is to pipe and service names, and uselabel in
                // full-width parentheses to display names.
                new Label();
                Assert.Equal(pipe + "X", Label.PIPE_NAME);
                Assert.Equal(service + "X", Label.SERVICE_NAME);
                Assert.Equal(agentService + "X", Label.AGENT_SERVICE_NAME);
                Assert.Equal(display + "（エックス）", Label.DISPLAY_NAME);
                Assert.Equal(agent + "（エックス）", Label.AGENT_NAME);
            }
            finally
            {
                System.IO.File.Delete(path);
                Label.PIPE_NAME = pipe; Label.SERVICE_NAME = service; Label.AGENT_SERVICE_NAME = agentService;
                // PRODUCT_SERVICE_NAME is restored too, though it is not asserted above.
                Label.DISPLAY_NAME = display; Label.AGENT_NAME = agent; Label.PRODUCT_SERVICE_NAME = product;
            }
        }

        [Fact]
        public void TraceLevelLogsRequestsAndReplies()
        {
            // Send skips parsing. Only the log entries are of interest.
            InstallFixture.Send("{\"operation\":\"agent_status\"}");
            string log = System.IO.File.ReadAllText(InstallFixture.Log);
            // The fixture switched agent.json's logLevel from INFO to TRACE, which is why requests
            // and replies are logged at all.
            Assert.Contains("[TRACE]", log);
            Assert.Contains(Label.CLIENT_REQUEST + "{\"operation\":\"agent_status\"}", log);
            Assert.Contains(Label.SERVICE_RESPONSE + "{\"status\":\"success\"", log);
        }
    }
}
