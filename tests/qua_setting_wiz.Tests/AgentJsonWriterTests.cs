/*
 * Tests of the setup wizard's AgentJsonWriter on a temporary copy of the shipped agent.json. No
 * fixture or service is needed. Write copies the file, lets the writer apply the wizard answers
 * for the listed pages, then parses the result and deletes the copy. Only pages named in the list
 * change their settings, and bad paths are refused without writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace qua_setting_wiz.Tests
{
    public class AgentJsonWriterTests
    {
        /// <summary>
        /// The agent.json shipped with the settings program, reached by a path relative to the test
        /// output.
        /// </summary>
        private static readonly string Shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../001_jsonrw/src/agent.json");
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own temporary file.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "wizard-" + Guid.NewGuid().ToString("N") + ".json");
        private readonly MyDataContext answers = new MyDataContext { agentkey = "key-1", localfile_folderpath = "/data", localhttp_authpath = "http://a/\nhttp://b/" };

        private JObject Write(params string[] pages)
        {
            System.IO.File.Copy(Shipped, path, true);
            // The page list and the path go to the constructor, and the path is passed again to
            // UpdateAgentJson.
            Assert.True(new AgentJsonWriter(new List<string>(pages), path).UpdateAgentJson(answers, path));
            JObject written = JObject.Parse(System.IO.File.ReadAllText(path));
            System.IO.File.Delete(path);
            return written;
        }

        [Fact]
        public void FinishWritesTheAnswersOfEveryPageInTheOrder()
        {
            JObject agent = Write("welcome", "agentkey", "localfile", "localhttp", "finish");
            Assert.Equal("key-1", (string)agent["agentKey"]);
            Assert.Equal("/data", (string)agent["LocalRequest"][1]["rootFolder"]);
            Assert.Equal("http://a/\nhttp://b/", (string)agent["LocalRequest"][2]["authPath"]);
            // The answers touch only the file and http entries, so entry 0 gains no authPath.
            Assert.Null(agent["LocalRequest"][0]["authPath"]);
            // logLevel is left at the shipped value.
            Assert.Equal("INFO", (string)agent["logLevel"]);
        }

        [Fact]
        public void PagesNotInTheOrderLeaveTheirSettings()
        {
            JObject agent = Write("welcome", "localhttp", "finish");
            // Without the agentkey and localfile pages, agentKey and rootFolder keep the shipped
            // empty values, while the localhttp answer is still written.
            Assert.Equal("", (string)agent["agentKey"]);
            Assert.Equal("", (string)agent["LocalRequest"][1]["rootFolder"]);
            Assert.Equal("http://a/\nhttp://b/", (string)agent["LocalRequest"][2]["authPath"]);
        }

        [Fact]
        public void NoPathAMissingFileOrAnEmptyFileIsRefused()
        {
            var writer = new AgentJsonWriter(new List<string> { "agentkey" }, path);
            // null, an empty path, a missing file and an empty file are all refused.
            Assert.False(writer.UpdateAgentJson(answers, null));
            Assert.False(writer.UpdateAgentJson(answers, ""));
            Assert.False(writer.UpdateAgentJson(answers, path));
            System.IO.File.WriteAllText(path, "");
            Assert.False(writer.UpdateAgentJson(answers, path));
            // The refused empty file is left as it was.
            Assert.Equal("", System.IO.File.ReadAllText(path));
            System.IO.File.Delete(path);
        }
    }
}
