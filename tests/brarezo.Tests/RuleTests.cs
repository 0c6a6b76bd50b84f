/*
 * Tests that reach single rules of the service directly rather than through the pipe. They cover
 * merging a backup agent.json, parsing module lines, pruning old logs and building reply JSON.
 * setModuleInfo is private and is reached by reflection. The class joins the "install" collection
 * so the laid install and running service exist. Files it changes are put back in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;

namespace brarezo.Tests
{
    [Collection("install")]
    public class RuleTests
    {
        /// <summary>
        /// Takes the fixture only so that xUnit lays the install before these tests run.
        /// </summary>
        public RuleTests(InstallFixture install)
        {
        }

        [Fact]
        public void UpdateConfigMergesTheBackupAgentJsonIntoTheNewOne()
        {
            // UpdateConfig reads the previous settings from _qua_backup/qua/agent.json.
            string backup = Path.Combine(InstallFixture.Install, "_qua_backup", "qua");
            string current = System.IO.File.ReadAllText(InstallFixture.AgentJson);
            Directory.CreateDirectory(backup);
            // The backup holds the old values: a filled agentId, an old gate address with proxy,
            // and two LocalRequest entries in the order HttpRequester, FileRequester.
            System.IO.File.WriteAllText(Path.Combine(backup, "agent.json"), "{\"agentId\":\"old\",\"gate\":[{\"baseURL\":\"http://old/\",\"proxyHost\":\"p\",\"proxyPort\":\"8\"}],"
                + "\"LocalRequest\":[{\"requesterClassName\":\"x.http.HttpRequester\",\"authPath\":\"a\"},{\"requesterClassName\":\"x.FileRequester\"}]}");
            // The new file has an empty agentId, keys the backup lacks (agentKey, extra, apiKey,
            // port, rootFolder) and three LocalRequest entries in a different order.
            System.IO.File.WriteAllText(InstallFixture.AgentJson, "{\"agentId\":\"\",\"agentKey\":\"k\",\"logLevel\":\"INFO\",\"extra\":{\"on\":true},"
                + "\"gate\":[{\"baseURL\":\"http://new/\",\"proxyHost\":\"\",\"proxyPort\":\"\",\"apiKey\":\"\"}],"
                + "\"LocalRequest\":[{\"requesterClassName\":\"x.CommonJDBCRequester\"},{\"requesterClassName\":\"x.FileRequester\",\"rootFolder\":\"r\"},{\"requesterClassName\":\"x.http.HttpRequester\",\"authPath\":\"*\",\"port\":1}]}");
            try
            {
                AgentConfigSetting.getInstance().UpdateConfig();
                dynamic merged = Codeplex.Data.DynamicJson.Parse(System.IO.File.ReadAllText(InstallFixture.AgentJson));
                // An empty agentId in the new file is filled from the backup.
                Assert.Equal("old", merged.agentId);
                Assert.Equal("k", merged.agentKey);
                Assert.True(merged.extra.on);
                // The backup's baseURL replaces the new one even though the new value is not
                // empty.
                Assert.Equal("http://old/", merged.gate[0].baseURL);
                Assert.Equal("", merged.gate[0].apiKey);
                // LocalRequest entries are paired by requesterClassName, and the result follows
                // the backup's order. Index 0 is the HttpRequester, holding the backup's authPath
                // "a" and the new file's port 1. Index 1 is the FileRequester, holding the new
                // rootFolder "r".
                Assert.Equal("a", merged.LocalRequest[0].authPath);
                // DynamicJson reads JSON numbers as doubles, hence 1.0.
                Assert.Equal(1.0, merged.LocalRequest[0].port);
                Assert.Equal("r", merged.LocalRequest[1].rootFolder);
                // Keys do not cross between entries: the FileRequester's rootFolder does not
                // appear on the HttpRequester.
                Assert.False(((Codeplex.Data.DynamicJson)merged.LocalRequest[0]).IsDefined("rootFolder"));
            }
            finally
            {
                System.IO.File.WriteAllText(InstallFixture.AgentJson, current);
                // Removing the backup folder keeps later update tests from finding a leftover
                // _qua_backup.
                Directory.Delete(Path.Combine(InstallFixture.Install, "_qua_backup"), true);
            }
        }

        [Fact]
        public void SetModuleInfoReadsNameAndVersionOfEachBracketedLine()
        {
            MethodInfo setModuleInfo = typeof(AgentOparation).GetMethod("setModuleInfo", BindingFlags.NonPublic | BindingFlags.Instance);
            // The input mixes \r\n and \n line ends. One line has no brackets, and one has empty
            // brackets.
            var modules = (Dictionary<string, string>)setModuleInfo.Invoke(new AgentOparation(), new object[] { "Util.jar[1.2.3]\r\nno version here\r\nQuConnect.jar[2.0]\nlast.jar[]" });
            // The unbracketed line is skipped, leaving three entries. Empty brackets give an empty
            // version rather than dropping the line.
            Assert.Equal(3, modules.Count);
            Assert.Equal("1.2.3", modules["Util.jar"]);
            Assert.Equal("2.0", modules["QuConnect.jar"]);
            Assert.Equal("", modules["last.jar"]);
        }

        [Fact]
        public void LoggerDeletesOnlyItsOwnFilesOlderThanThirtyDays()
        {
            string logs = Path.GetDirectoryName(InstallFixture.Log);
            // 31 days old is past the limit and 30 days is not, which pins the boundary of the
            // pruning.
            string old = Path.Combine(logs, "brarezo_" + DateTime.Now.AddDays(-31).ToString("yyyyMMdd") + ".log");
            string kept = Path.Combine(logs, "brarezo_" + DateTime.Now.AddDays(-30).ToString("yyyyMMdd") + ".log");
            // A brarezo_ name without a date, and a file with another prefix, must both survive.
            string notDated = Path.Combine(logs, "brarezo_notadate.log");
            string other = Path.Combine(logs, "other_20000101.log");
            foreach (string f in new[] { old, kept, notDated, other }) System.IO.File.WriteAllText(f, "");
            // The assertions require getInstance itself to prune the folder, even though a logger
            // was already used when the service started.
            Logger.getInstance();
            Assert.False(System.IO.File.Exists(old));
            Assert.True(System.IO.File.Exists(kept) && System.IO.File.Exists(notDated) && System.IO.File.Exists(other));
            foreach (string f in new[] { kept, notDated, other }) System.IO.File.Delete(f);
        }

        [Fact]
        public void MakeResponseJsonAddsLabelsOnlyWithDataAndTheyWin()
        {
            Json json = new Json();
            // Without data, the reply holds only status and message in that order, with no data
            // key.
            Assert.Equal("{\"status\":\"failed\",\"message\":\"m\"}", json.makeResponseJson("failed", "m", null));
            dynamic reply = Codeplex.Data.DynamicJson.Parse(json.makeResponseJson("success", "", new Dictionary<string, string> { { "a", "1" }, { "dialogTitle", "mine" } }));
            Assert.Equal("1", reply.data.a);
            Assert.Equal(Label.AGENT_NAME, reply.data.dialogTitle);
            // With data, the label fields are added. A dialogTitle sent in the data is overwritten
            // by Label.AGENT_NAME.
            Assert.Equal(Label.PRODUCT_SERVICE_NAME, reply.data.agentName);
        }
    }
}
