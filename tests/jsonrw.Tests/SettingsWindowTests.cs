/*
 * Tests of the settings program's MainViewModel against the laid install's agent.json, and of its
 * pipe client. The model reads the panels to show and, through FirstLR, the index of the first
 * LocalRequest entry of each kind (db, file, http). Apply writes the choices back, has the service
 * reload them and restarts the agent if it was running. The changes are undone with Lay().
 */
using System.IO;
using brarezo.Tests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace jsonrw.Tests
{
    [Collection("install")]
    public class SettingsWindowTests
    {
        private readonly InstallFixture install;
        /// <summary>
        /// Folder of the laid agent.json that MainViewModel opens.
        /// </summary>
        private readonly string folder = Path.Combine(InstallFixture.Install, "_qua", "qua");

        public SettingsWindowTests(InstallFixture install)
        {
            this.install = install;
        }

        private JToken LocalRequest(int index)
        {
            // Reads the file again on each call, so it shows what Apply wrote rather than what the
            // model holds.
            return JObject.Parse(System.IO.File.ReadAllText(InstallFixture.AgentJson))["LocalRequest"][index];
        }

        [Fact]
        public void ViewModelReadsAgentJsonAndThePanelsToShow()
        {
            MainViewModel model = new MainViewModel(folder);
            Assert.Equal("demo-agent", model.agentId);
            Assert.Equal("demo-key", model.agentKey);
            // In the laid file the db, file and http entries sit at indexes 0, 1 and 2.
            Assert.Equal(new[] { "agentkey", "file", "http" }, model.StraUIElements);
            Assert.Equal(0, model.FirstLR["db"]);
            Assert.Equal(1, model.FirstLR["file"]);
            Assert.Equal(2, model.FirstLR["http"]);
            Assert.Equal("", model.rootFolder);
            // The laid authPath of "*" is read as ALL. Apply writes "*" again for ALL.
            Assert.Equal(AuthUrlsSetting.ALL, model.authUrlsSetting);
        }

        [Fact]
        public void FirstLRFindsTheFirstEntryOfEachKindAndMinusOneForAMissingKind()
        {
            string other = Path.Combine(InstallFixture.Demo, "jsonrw-other");
            Directory.CreateDirectory(other);
            // A folder of its own, with one http entry holding two URLs on separate lines and a
            // second entry whose class name also contains HttpRequester.
            System.IO.File.WriteAllText(Path.Combine(other, "agent.json"), "{\"agentId\":\"a\",\"agentKey\":\"k\",\"LocalRequest\":["
                + "{\"requesterClassName\":\"x.http.HttpRequester\",\"authPath\":\"http://a/\\nhttp://b/\"},{\"requesterClassName\":\"x.HttpRequester2\",\"authPath\":\"*\"}]}");
            MainViewModel model = new MainViewModel(other);
            Assert.Equal(-1, model.FirstLR["db"]);
            Assert.Equal(-1, model.FirstLR["file"]);
            // Only the first http-kind entry counts, so FirstLR gives 0 and its authPath decides
            // the setting.
            Assert.Equal(0, model.FirstLR["http"]);
            Assert.Equal(AuthUrlsSetting.SPECIFY, model.authUrlsSetting);
            Assert.Equal("http://a/\nhttp://b/", model.authPath);
            Assert.Empty(model.StraUIElements);
        }

        [Fact]
        public void ApplyWritesTheChoicesReloadsTheServiceAndRestartsARunningAgent()
        {
            try
            {
                // Starts the agent first so that Apply has to stop it and start it again.
                InstallFixture.Send("{\"operation\":\"agent_start\"}");
                MainViewModel model = new MainViewModel(folder);
                model.rootFolder = "/data";
                model.authUrlsSetting = AuthUrlsSetting.SPECIFY;
                model.authPath = "http://a/\nhttp://b/";
                Assert.Equal("設定を適用しました。", model.Apply());
                // Indexes 1 and 2 are the file and http entries found by FirstLR in the laid file.
                Assert.Equal("/data", (string)LocalRequest(1)["rootFolder"]);
                Assert.Equal("http://a/\nhttp://b/", (string)LocalRequest(2)["authPath"]);
                // The stop message in the log and the Running status below show that the agent was
                // restarted, not left stopped.
                Assert.Contains("エージェントを停止しました", System.IO.File.ReadAllText(InstallFixture.Log));
                Assert.Equal("Running", InstallFixture.Reply("{\"operation\":\"agent_status\"}").data.status);

                model.authUrlsSetting = AuthUrlsSetting.ALL;
                model.Apply();
                // Going back to ALL writes "*" over the URL list, and keys the model does not
                // edit, such as agentId, stay as they were.
                Assert.Equal("*", (string)LocalRequest(2)["authPath"]);
                Assert.Equal("demo-agent", (string)JObject.Parse(System.IO.File.ReadAllText(InstallFixture.AgentJson))["agentId"]);
            }
            finally
            {
                install.Lay();
            }
        }

        [Fact]
        public void SendCommandGetsTheServicesReplyToUpdaterConfigUpdate()
        {
            // SendCommand returns the service's reply text unparsed.
            Assert.Equal("{\"status\":\"success\",\"message\":\"\"}", QuaupdserviceAccesser.SendCommand("{\"operation\":\"updater_config_update\"}"));
        }
    }
}
