/*
 * Runs an agent rollback once the window has rendered and shows its progress step by step. A
 * background task sends an agent_rollback request through ServiceConnect, then polls
 * agent_rollback_status, parses each reply and updates the icon and label for the stop, remove,
 * backup or start step it names. Polling ends when a step fails, an unrecognised operation or
 * status arrives, or the start step reports success or skip. The outcome is then shown in a
 * message box and the window closes, with rbkmessage carrying the last server or exception message
 * from the task to that box.
 */
using System;
using System.IO;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Media;

using MahApps.Metro.Controls;

using System.Windows.Forms;

namespace zalravex
{
    public partial class RollbackProgressDialog : MetroWindow
    {
        /// <summary>
        /// Written by the rollback task from each status reply or from a caught exception, and read
        /// on the UI thread only after that task has finished, for the failure message box.
        /// </summary>
        private string rbkmessage = "";
        /// <summary>
        /// These strings are matched against the parsed reply's operation and status fields.
        /// </summary>
        private const string STOP = "stop";
        private const string REMOVE = "remove";
        private const string BACKUP = "backup";
        private const string START = "start";
        private const string SUCCESS = "success";
        private const string FAILED = "failed";
        private const string DOING = "doing";
        private const string SKIP = "skip";

        private Logger logger;
        // Constructor
        public RollbackProgressDialog(string title)
        {
            InitializeComponent();
            // Starting on ContentRendered rather than in the constructor means the step icons are
            // already on screen before the first status reply changes them.
            this.ContentRendered += RollbackStatus;
            RollbackProgressDialogModel view = new RollbackProgressDialogModel(title);
            this.DataContext = view;
            logger = Logger.getInstance();
        }

        private async void RollbackStatus(object sender, EventArgs e)
        {
            bool status = false;
            // Task.Run is given an async lambda, so the await completes only when rollback itself
            // has finished, which is why status is already set when it is read below.
            await Task.Run(async () => {
                status = await rollback();
            });

            if (status)
            {
                System.Windows.Forms.MessageBox.Show(Label.AGENT_ROLLBACK_SUCCESS, Label.SOLUTION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(rbkmessage, Label.SOLUTION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            this.Close();
        }

        /// <summary>
        /// Returns true only when the start step ends with success or skip. Any other way out of
        /// the polling loop, or any exception, returns false.
        /// </summary>
        private async Task<bool> rollback()
        {
            try
            {
                await ServiceConnect.Connection("{\"operation\":\"agent_rollback\"}");
                bool statusCheckFlg = true;
                bool successflg = false;
                // Both start empty, so the first reply is always handled, and are later compared
                // with each reply to drop repeats.
                string beforeOperation = "";
                string beforeStatus = "";
                while (statusCheckFlg)
                {
                    string json = await ServiceConnect.Connection("{\"operation\":\"agent_rollback_status\"}");

                    Json js = new Json();
                    var obj = js.parse(json);
                    rbkmessage = obj.message;
                    // A reply whose operation and status both match the previous one changes
                    // nothing on screen, so it is skipped and the service is asked again.
                    if (beforeStatus == obj.status && beforeOperation == obj.operation)
                    {
                        continue;
                    }

                    // Each case keeps polling only while ChangeProgressIcon reports that the
                    // step's status is doing, skip or success. For example, remove with failed
                    // returns false, the loop stops and the dialog shows that reply's message.
                    switch (obj.operation)
                    {
                        case STOP:
                            statusCheckFlg = ChangeProgressIcon(agentstop, stoplabel, obj.status);
                            break;

                        case REMOVE:
                            statusCheckFlg = ChangeProgressIcon(agentdelete, deletlabel, obj.status);
                            break;

                        case BACKUP:
                            statusCheckFlg = ChangeProgressIcon(agentbackup, backuplabel, obj.status);
                            break;

                        case START:
                            statusCheckFlg = ChangeProgressIcon(agentstart, startlabel, obj.status);
                            // Only the start step can finish the rollback. Its doing status keeps
                            // the loop running until the next reply.
                            if (obj.status == SUCCESS || obj.status == SKIP)
                            {
                                successflg = true;
                            }

                            break;

                        default:
                            statusCheckFlg = false;
                            break;
                    }

                    beforeStatus = obj.status;
                    beforeOperation = obj.operation;

                    // Here statusCheckFlg is still true, because success and skip both return
                    // true, so leaving the loop makes rollback return true.
                    if (successflg)
                    {
                        break;
                    }
                }

                return statusCheckFlg;
            }
            catch (Exception ex)
            {
                logger.error(ex);
                rbkmessage = ex.Message;
                return false;
            }
        }

        // 処理によってプログレスバーのアイコンを変える
        private bool ChangeProgressIcon(PictureBox pictureBox, System.Windows.Controls.Label label, string status)
        {
            // The return value tells the caller whether to keep polling: true for doing, skip and
            // success, and false for failed or any other status.
            // The rollback task calls this off the UI thread; the icons and the label are set on
            // the window's dispatcher.
            if (!Dispatcher.CheckAccess())
            {
                // Invoke blocks the background task until the call has run on the UI thread, then
                // hands back that call's keep-polling result.
                return Dispatcher.Invoke(() => ChangeProgressIcon(pictureBox, label, status));
            }
            switch (status)
            {
                case DOING:
                    // The icon is read from an application resource stream and decoded into a
                    // System.Drawing image for the PictureBox.
                    var uri = new Uri("Image/loading.gif", UriKind.Relative);
                    pictureBox.Image = System.Drawing.Image.FromStream(System.Windows.Application.GetResourceStream(uri).Stream);
                    return true;
                case SKIP:
                    label.Foreground = new SolidColorBrush(Colors.LightGray);
                    uri = new Uri("Image/skip.png", UriKind.Relative);
                    pictureBox.Image = System.Drawing.Image.FromStream(System.Windows.Application.GetResourceStream(uri).Stream);
                    return true;
                case SUCCESS:
                    uri = new Uri("Image/success.png", UriKind.Relative);
                    pictureBox.Image = System.Drawing.Image.FromStream(System.Windows.Application.GetResourceStream(uri).Stream);
                    return true;
                case FAILED:
                    uri = new Uri("Image/failed.png", UriKind.Relative);
                    pictureBox.Image = System.Drawing.Image.FromStream(System.Windows.Application.GetResourceStream(uri).Stream);
                    return false;
                default:
                    return false;
            }
        }
    }
}
