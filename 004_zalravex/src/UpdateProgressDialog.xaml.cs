/*
 * Runs an agent update through service requests and shows each stage's progress as a row of icons.
 * Once the window has rendered, UpdateStatus runs update on a worker task. update sends the start
 * request, then polls for status, and whenever the reported operation or status changes it hands
 * the matching PictureBox to ChangeProgressIcon. ChangeProgressIcon switches to the dispatcher
 * before drawing. The latest service message, or an exception's message, is kept in updmessage for
 * the error box.
 */
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Media;
using Newtonsoft.Json;
using System.Windows.Interop;

namespace zalravex
{
    // 処理中ダイアログの処理

    /// <summary>
    /// UpdateProgressDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class UpdateProgressDialog : MetroWindow
    {

        private Logger logger;

        /// <summary>
        /// These are the operation names and status values matched against the status reply. Each
        /// operation case marks the stage before it as succeeded, so the icons assume the order
        /// stop, backup, download, update, setting, start, test.
        /// </summary>
        private const String STOP = "stop";
        private const String BACKUP = "backup";
        private const String DOWNLOAD = "download";
        private const String UPDATE = "update";
        private const String SETTING = "setting";
        private const String START = "start";
        private const String TEST = "test";
        private const String SUCCESS = "success";
        private const String FAILED = "failed";
        private const String DOING = "doing";

        /// <summary>
        /// Holds the latest status message or exception text, which UpdateStatus shows when update
        /// returns false.
        /// </summary>
        private String updmessage = "";

        public UpdateProgressDialog(string title)
        {
            InitializeComponent();

            // Starting from ContentRendered means polling begins only after the window is first
            // drawn.
            this.ContentRendered += UpdateStatus;
            var Model = new UpdateProgressDialogModel(title);

            this.DataContext = Model;

            this.logger = Logger.getInstance();
        }

        /// <summary>
        /// 画面が表示されたときに更新を開始。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void UpdateStatus(object sender, System.EventArgs e)
        {
            bool status = false;
            // Polling runs on a thread-pool task so the UI thread stays free to repaint; status is
            // read only after the await completes.
            await Task.Run(async () => {
                status = await this.update();
            });
            if (status)
            {
                System.Windows.Forms.MessageBox.Show(Label.AGENT_UPDATE_SUCCESS, Label.SOLUTION_NAME, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(this.updmessage, Label.SOLUTION_NAME, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            // Setting DialogResult closes a window opened with ShowDialog and returns status to
            // the caller, but it throws InvalidOperationException if the window was opened with
            // Show.
            DialogResult = status;
            Close();
        }

        /// <summary>
        /// 更新処理を実行
        /// </summary>
        private async Task<bool> update()
        {
            try
            {
                // The reply to the start request is not read; progress is learned only from the
                // status requests below.
                await ServiceConnect.Connection("{\"operation\":\"agent_update\"}");

                bool statusCheckFlg = true;
                bool successflg = false;
                String beforeOperation = "";
                String beforeStatus = "";
                // For example, the replies backup/doing, backup/doing, test/success mark stop as
                // done and backup as loading, skip the repeated reply, then mark start and test
                // done, set successflg and exit the loop with true.
                while (statusCheckFlg)
                {
                    var resultString = await ServiceConnect.Connection("{\"operation\":\"agent_update_status\"}");

                    Json json = new Json();
                    dynamic resultJson = json.parse(resultString);

                    this.updmessage = resultJson.message;
                    // A reply with the same operation and status as the last one leaves the icons
                    // alone, though updmessage is still refreshed.
                    if (!((beforeOperation == resultJson.operation) && (beforeStatus == resultJson.status)))
                    {
                        switch (resultJson.operation as String)
                        {
                            case STOP:
                                statusCheckFlg = ChangeProgressIcon(this.agentstop, resultJson.status);
                                break;
                            case BACKUP:
                                // Reaching a stage implies the previous one finished, so its icon
                                // is forced to success.
                                ChangeProgressIcon(this.agentstop, SUCCESS);
                                statusCheckFlg = ChangeProgressIcon(this.agentbackup, resultJson.status);
                                break;
                            case DOWNLOAD:
                                ChangeProgressIcon(this.agentbackup, SUCCESS);
                                statusCheckFlg = ChangeProgressIcon(this.agentdownload, resultJson.status);
                                break;
                            case UPDATE:
                                ChangeProgressIcon(this.agentdownload, SUCCESS);
                                statusCheckFlg = ChangeProgressIcon(this.agentupdate, resultJson.status);
                                break;
                            case SETTING:
                                ChangeProgressIcon(this.agentupdate, SUCCESS);
                                statusCheckFlg = ChangeProgressIcon(this.agentsetting, resultJson.status);
                                break;
                            case START:
                                ChangeProgressIcon(this.agentsetting, SUCCESS);
                                statusCheckFlg = ChangeProgressIcon(this.agentstart, resultJson.status);
                                break;
                            case TEST:
                                ChangeProgressIcon(this.agentstart, SUCCESS);
                                statusCheckFlg = ChangeProgressIcon(this.agenttest, resultJson.status);
                                // Only a successful test stage ends the loop with success; doing
                                // keeps polling.
                                if (resultJson.status == SUCCESS)
                                {
                                    successflg = true;
                                }
                                break;
                            default:
                                // An unrecognised operation stops polling and makes update report
                                // failure.
                                statusCheckFlg = false;
                                break;
                        }

                        beforeOperation = resultJson.operation;
                        beforeStatus = resultJson.status;
                        if (successflg)
                        {
                            break;
                        }
                    }
                }
                // This is true only after the test-success break, because every other exit from
                // the loop leaves statusCheckFlg false.
                return statusCheckFlg;
            }
            catch (Exception ex)
            {
                // A failure in connecting, parsing or drawing ends the update as failed, and the
                // exception text becomes the message shown.
                logger.error(ex);
                this.updmessage = ex.Message;
                return false;
            }
        }


        /// <summary>
        /// statusに応じた対応するアイコンへ変更する。
        /// </summary>
        /// <param name="pictureBox">アイコンを表示するPictureBox</param>
        /// <param name="status">ステータス</param>
        private bool ChangeProgressIcon(System.Windows.Forms.PictureBox pictureBox, string status)
        {
            try
            {
                // The polling task calls this off the UI thread; the PictureBoxes are set on the
                // window's dispatcher.
                if (!Dispatcher.CheckAccess())
                {
                    return Dispatcher.Invoke(() => ChangeProgressIcon(pictureBox, status));
                }
                // doing and success return true to keep polling. failed draws the failed icon and
                // returns false. Any other status leaves the icon unchanged and also returns
                // false.
                switch (status)
                {
                    case DOING:
                        pictureBox.Image = System.Drawing.Image.FromStream(System.Windows.Application.GetResourceStream(new Uri("Image/loading.gif", UriKind.Relative))
                            .Stream);
                        return true;
                    case SUCCESS:
                        pictureBox.Image = System.Drawing.Image.FromStream(System.Windows.Application.GetResourceStream(new Uri("Image/success.png", UriKind.Relative))
                            .Stream);
                        return true;
                    case FAILED:
                        pictureBox.Image = System.Drawing.Image.FromStream(System.Windows.Application.GetResourceStream(new Uri("Image/failed.png", UriKind.Relative))
                            .Stream);
                        return false;
                    default:
                        return false;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
