/*
 * Runs the tray program's ServiceConnect, ServiceStatus and dialog models against the running
 * service's pipe, so the models read real replies. Request sends an operation, waits for the reply
 * text and wraps it in ServiceStatus. Each dialog model is then built from its data. Tests that
 * change settings restore the laid install with Lay(). The branding test restores the static Label
 * fields it overwrites.
 */
using System.IO;
using System.Threading.Tasks;
using brarezo.Tests;
using Xunit;

namespace zalravex.Tests
{
    /// <summary>
    /// The tray menu's requests through ServiceConnect to the service's own pipe server, and the
    /// dialogs' models reading the real replies.
    /// </summary>
    [Collection("install")]
    public class TrayTests
    {
        private readonly InstallFixture install;

        public TrayTests(InstallFixture install)
        {
            this.install = install;
        }

        private static ServiceStatus Request(string operation)
        {
            // Blocks on Result, so each request finishes before the test goes on.
            return new ServiceStatus(ServiceConnect.Connection(operation).Result);
        }

        [Fact]
        public void RightClickReadsTheAgentStatus()
        {
            ServiceStatus status = Request(@"{""operation"":""agent_status""}");
            Assert.Equal("success", status.status);
            // The status value is read from the data with getDataParam, which returns text.
            Assert.Equal("Stopped", status.getDataParam("status"));
        }

        [Fact]
        public void StartAndStopReplyWithTheirMessages()
        {
            Assert.Equal("エージェントを起動しました。", Request(@"{""operation"":""agent_start""}").message);
            Assert.Equal("Running", Request(@"{""operation"":""agent_status""}").getDataParam("status"));
            // The stop reply keeps both its status and its message.
            ServiceStatus stop = Request(@"{""operation"":""agent_stop""}");
            Assert.Equal("success", stop.status);
            Assert.Equal("エージェントを停止しました", stop.message);
        }

        [Fact]
        public void VersionDialogModelListsTheModules()
        {
            ServiceStatus status = Request(@"{""operation"":""version_dialog""}");
            VersionDialogModel model = new VersionDialogModel(status.data);
            // The laid agent reports two modules.
            Assert.Equal(2, model.moduleInfo.Count);
            Assert.Contains(model.moduleInfo, m => m.name == "Util.jar" && m.version == "1.0.0");
            Assert.Equal("Version 1.0.0", model.agentVersion);
            Assert.Equal("Qanat Universe", model.agentName);
            Assert.Equal("Qanat Universe エージェント", model.dialogTitle);
        }

        [Fact]
        public void UpdaterSettingDialogShowsTheSettingAndOkSendsTheChoice()
        {
            try
            {
                UpdaterSettingDialogModel model = new UpdaterSettingDialogModel(Request(@"{""operation"":""updater_setting_dialog""}").data);
                // The "0" strings from the reply become combo-box indexes.
                Assert.Equal(0, model.updateMethodIndex);
                Assert.Equal(0, model.updateNotifycationIndex);
                model.updateMethodIndex = 1;
                // getParam builds the updater_setting_dialog_set request from the model's current
                // indexes.
                Assert.Equal("success", Request(model.getParam()).status);
                model = new UpdaterSettingDialogModel(Request(@"{""operation"":""updater_setting_dialog""}").data);
                Assert.Equal(1, model.updateMethodIndex);
                // Only the method changed, and the notification index stays 0.
                Assert.Equal(0, model.updateNotifycationIndex);
            }
            finally
            {
                install.Lay();
            }
        }

        [Fact]
        public void AgentUpdateInformationIsReadIntoItsModel()
        {
            ServiceStatus status = Request(@"{""operation"":""updateinfo_dialog""}");
            UpdateInfoDialogModel model = new UpdateInfoDialogModel(status.data);
            Assert.Equal("1.0.0", model.localVersion);
            Assert.Equal("1.1.0", model.serverVersion);
            Assert.Equal("1.0.0 から 1.1.0 への更新です。", model.releaseNote);
            // The string "true" from the reply becomes a bool in the model.
            Assert.True(model.isUpdate);
            Assert.Equal("Qanat Universe エージェント", model.dialogTitle);
        }

        [Fact]
        public void UpdaterUpdateDialogThenUpdaterUpdateGivesTheSupportProgramsFolder()
        {
            UpdaterUpdateDialogModel model = new UpdaterUpdateDialogModel(Request(@"{""operation"":""updater_update_dialog""}").data);
            Assert.Equal("1.1.0.0", model.serverVersion);
            Assert.True(model.isUpdate);
            // The processId is sent as a string, as the tray sends it.
            ServiceStatus status = Request(@"{""operation"":""updater_update"",""processId"":""77""}");
            Assert.Equal("success", status.status);
            // The returned path is the install folder, which now contains the unpacked support
            // program.
            Assert.True(System.IO.File.Exists(Path.Combine(status.getDataParam("path"), "_brarezotmp", "brarezosupport.exe")));
        }

        [Fact]
        public void AgentSettingGivesThePathOfTheSettingsProgram()
        {
            Assert.EndsWith(@"\_qua\qua\jsonrw.exe", Request(@"{""operation"":""agent_setting_dialog""}").getDataParam("path"));
        }

        [Fact]
        public void HourlyNoticeGetsIsUpdateAndTheNotificationSetting()
        {
            ServiceStatus status = Request(@"{""operation"":""update_notifycation""}");
            // Both values arrive as strings.
            Assert.Equal("true", status.getDataParam("isUpdate"));
            Assert.Equal("0", status.getDataParam("updatenotification"));
        }

        [Fact]
        public void FailedRepliesKeepTheMessageAndGetDataParamGivesEmptyForWhatIsMissing()
        {
            ServiceStatus failed = Request(@"{""operation"":""no_such_operation""}");
            Assert.Equal("failed", failed.status);
            // A failed reply has no data, so getDataParam gives "" rather than throwing.
            Assert.Equal("", failed.getDataParam("status"));
            ServiceStatus status = new ServiceStatus(@"{""status"":""success"",""message"":"""",""data"":{""n"":1}}");
            Assert.Equal("1", status.getDataParam("n"));
            // Keys are matched case-sensitively: "N" does not find "n".
            Assert.Equal("", status.getDataParam("N"));
            ServiceStatus broken = new ServiceStatus("timeout");
            // Text that is not JSON leaves status null.
            Assert.Null(broken.status);
        }

        [Fact]
        public void BrandingFileSuffixesPipeAndNames()
        {
            // Where Label looks: the parent of the parent of BaseDirectory, which under Mono has no
            // trailing separator.
            string folder = Path.Combine(Directory.GetParent(Directory.GetParent(System.AppDomain.CurrentDomain.BaseDirectory).FullName).FullName, "_brarezo");
            // This Label looks two folders above the base directory, in _brarezo, not in the base
            // directory itself. The folder is created if it is missing.
            string path = Path.Combine(Directory.CreateDirectory(folder).FullName, "_brarezo.json");
            // Label fields are static and shared, so their current values are saved for restoring.
            string pipe = Label.PIPE_NAME, check = Label.CHECK_NAME, solution = Label.SOLUTION_NAME, updater = Label.SOLUTION_NAME_UPDATER, err = Label.DOUBLE_STARTUP_ERR, copyright = Label.COPYRIGHT;
            System.IO.File.WriteAllText(path, @"{""usename"":""X"",""uselabel"":""エックス"",""oem_agentname"":""OEM""}");
            try
            {
                new Label();
                Assert.Equal(pipe + "X", Label.PIPE_NAME);
                Assert.Equal(check + "X", Label.CHECK_NAME);
                Assert.Equal(solution + "（エックス）", Label.SOLUTION_NAME);
                // The double-start error is built from the suffixed updater name.
                Assert.Equal(updater + "（エックス）は既に起動されています。", Label.DOUBLE_STARTUP_ERR);
                Assert.Equal("Copyright @ OEM. 2019 All Rights Reseved.", Label.COPYRIGHT);
            }
            finally
            {
                System.IO.File.Delete(path);
                // DOUBLE_STARTUP_ERR is restored as well, since the new Label rewrote it.
                Label.PIPE_NAME = pipe; Label.CHECK_NAME = check; Label.SOLUTION_NAME = solution; Label.SOLUTION_NAME_UPDATER = updater; Label.DOUBLE_STARTUP_ERR = err; Label.COPYRIGHT = copyright;
            }
        }
    }
}
