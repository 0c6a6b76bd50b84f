/*
 * Runs the tray icon. Each menu item sends one JSON operation to the service through
 * ServiceConnect and, depending on the reply's status, opens a modal dialog, launches a program or
 * shows a message box. dialogOpenFlg lets only one such action run at a time; it is set before the
 * request and cleared when the action or its last dialog ends. isUpdatingFlg is held from the
 * update confirmation through the progress and rollback dialogs. While it is set, it pauses both
 * the right-click status refresh and the hourly update check that the constructor starts in a
 * background loop.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using MessageBox = System.Windows.Forms.MessageBox;

namespace zalravex
{
    public partial class NotifyIconWrapper : System.ComponentModel.Component
    {
        /// <summary>
        /// Guard flag checked first by every menu handler; a click while it is set is ignored
        /// rather than queued.
        /// </summary>
        private bool dialogOpenFlg = false;

        /** アップデート中フラグ */
        private bool isUpdatingFlg = false;

        private Logger logger;

        public NotifyIconWrapper()
        {
            InitializeComponent();

            // Starts the endless hourly check on a pool thread; the task is discarded, so nothing
            // observes its outcome.
            _ = Task.Run(() => updateNotifycation());

            this.version.Click += versionClick;
            this.updatersetting.Click += updaterSettingClick;
            this.agentupdate.Click += agentUpdateClick;
            this.updaterupdate.Click += updaterUpdateClick;
            this.agentsetting.Click += agentSettingClick;
            this.start.Click += agentStart;
            this.stop.Click += agentStop;
            
            this.notifyIcon.Text = Label.SOLUTION_NAME;
            this.notifyIcon.BalloonTipTitle = Label.UPDATE_MESSAGE_TITLE;
            this.notifyIcon.BalloonTipText = Label.UPDATE_MESSAGE;
            this.notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
            // Clicking the balloon runs the same path as the agent update menu item.
            this.notifyIcon.BalloonTipClicked += agentUpdateClick;
            // Every click lands here, but only right-clicks refresh the Start and Stop states.
            this.notifyIcon.MouseClick += checkAgentStatus;

            // Both stay disabled until a status check or a start/stop reply sets them.
            this.start.Enabled = false;
            this.stop.Enabled = false;
            this.logger = Logger.getInstance();
        }

        /// <summary>
        /// Builds the controls only: no handlers, no balloon setup and no background check.
        /// </summary>
        public NotifyIconWrapper(IContainer container)
        {
            container.Add(this);
            InitializeComponent();
        }

        /** ダイアログを開いた */
        private void openedDialog()
        {
            this.dialogOpenFlg = true;
        }

        /** ダイアログを閉じた */
        private void closedDialog()
        {
            this.dialogOpenFlg = false;
        }

        /// <summary>
        /// ダイアログを閉じた
        /// </summary>
        private void dialogClosed(object sender, EventArgs e)
        {
            this.dialogOpenFlg = false;
            this.isUpdatingFlg = false;
        }

        /// <summary>
        /// Awaits the service reply with the guard set. On success it shows the version dialog
        /// modally and leaves clearing the guard to dialogClosed; otherwise it shows the service
        /// message and clears the guard here.
        /// </summary>
        private async void versionClick(object sender, EventArgs e)
        {
            if(this.dialogOpenFlg)
            {
                return;
            }
            openedDialog();

            string data = await ServiceConnect.Connection(@"{""operation"":""version_dialog""}");
            ServiceStatus status = new ServiceStatus(data);
            // On pipe failures Connection returns "timeout" or an exception message instead of a
            // reply; only a parsed status of exactly "success" opens the dialog.
            if (status.status == "success")
            {
                Window dialog = new VersionDialog(status.data);
                dialog.Closed += dialogClosed;
                dialog.ShowDialog();
            }
            else
            {
                MessageBox.Show(status.message, Label.SOLUTION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                closedDialog();
            }

        }

        /// <summary>
        /// Same shape as versionClick, for the updater settings dialog.
        /// </summary>
        private async void updaterSettingClick(object sender, EventArgs e)
        {
            if (this.dialogOpenFlg)
            {
                return;
            }
            openedDialog();

            string data = await ServiceConnect.Connection(@"{""operation"":""updater_setting_dialog""}");
            ServiceStatus status = new ServiceStatus(data);
            if (status.status == "success")
            {
                Window dialog = new UpdaterSettingDialog(status.data);
                dialog.Closed += dialogClosed;
                dialog.ShowDialog();
            }
            else
            {
                MessageBox.Show(status.message, Label.SOLUTION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                closedDialog();
            }
        }

        private async void agentUpdateClick(object sender, EventArgs e)
        {
            if (this.dialogOpenFlg)
            {
                return;
            }
            openedDialog();

            string data = await ServiceConnect.Connection(@"{""operation"":""updateinfo_dialog""}");
            ServiceStatus status = new ServiceStatus(data);
            if (status.status == "success")
            {
                // Set before the dialog opens so polling stops for the whole update flow.
                // updateClickAftr, not dialogClosed, handles the close, so the flag survives into
                // the progress dialog.
                this.isUpdatingFlg = true;
                Window dialog = new UpdateInfoDialog(status.data);
                dialog.Closed += updateClickAftr;
                dialog.ShowDialog();
            }
            else
            {
                MessageBox.Show(status.message, Label.SOLUTION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                closedDialog();
            }
        }

        private void updateClickAftr(object sender, EventArgs e)
        {
            // The sender is the UpdateInfoDialog, whose buttons set DialogResult before closing.
            UpdateInfoDialog dialog = (UpdateInfoDialog)sender;
            // True comes from the Update button. The progress dialog is modal, so closedDialog
            // below runs only after it, and any rollback dialog, has closed. A cancel clears the
            // updating flag here.
            if (dialog.DialogResult.Value)
            {
                // The progress dialog receives the confirmation dialog's title.
                Window nextdialog = new UpdateProgressDialog(dialog.Title);
                nextdialog.Closed += updateProgressClose;
                nextdialog.ShowDialog();
            }
            else
            {
                this.isUpdatingFlg = false;
            }
            closedDialog();
        }

        /// <summary>
        /// A false result from the progress dialog opens the rollback dialog, whose close clears
        /// both flags through dialogClosed. A true result clears the updating flag directly.
        /// </summary>
        private void updateProgressClose(object sender, EventArgs e)
        {
            UpdateProgressDialog dialog = (UpdateProgressDialog)sender;
            if(!dialog.DialogResult.Value)
            {
                Window nextdialog = new RollbackProgressDialog(dialog.Title);
                nextdialog.Closed += dialogClosed;
                nextdialog.ShowDialog();
            }
            else
            {
                this.isUpdatingFlg = false;
            }

            closedDialog();
        }

        /// <summary>
        /// Like agentUpdateClick, but the confirmation dialog's close goes to
        /// updaterUpdateClickAftr.
        /// </summary>
        private async void updaterUpdateClick(object sender, EventArgs e)
        {
            if (this.dialogOpenFlg)
            {
                return;
            }
            openedDialog();

            string data = await ServiceConnect.Connection(@"{""operation"":""updater_update_dialog""}");
            ServiceStatus status = new ServiceStatus(data);
            if (status.status == "success")
            {
                this.isUpdatingFlg = true;
                Window dialog = new UpdaterUpdateDialog(status.data);
                dialog.Closed += updaterUpdateClickAftr;
                dialog.ShowDialog();
            }
            else
            {
                MessageBox.Show(status.message, Label.SOLUTION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                closedDialog();
            }
        }

        /// <summary>
        /// On confirmation, asks the service to prepare the updater update and then launches the
        /// helper elevated. In every case it ends by calling dialogClosed, which clears both flags,
        /// but only after the awaited request returns.
        /// </summary>
        private async void updaterUpdateClickAftr(object sender, EventArgs e)
        {
            UpdaterUpdateDialog dialog = (UpdaterUpdateDialog)sender;
            if (dialog.DialogResult.Value)
            {
                System.Diagnostics.Process thisProc = System.Diagnostics.Process.GetCurrentProcess();
                int processId = thisProc.Id;
                // The current process ID goes into the request as a JSON string value, for example
                // "processId":"1234".
                string data = await ServiceConnect.Connection(@"{""operation"":""updater_update"",""processId"":""" + processId.ToString() + @"""}");
                ServiceStatus status = new ServiceStatus(data);
                if (status.status == "success")
                {
                    // Tells the user the program will stop for the update and restart
                    // automatically; the helper is launched only after this box is dismissed.
                    MessageBox.Show(@"更新を行うためにプログラムを停止します。更新後、自動で起動されます。", Label.SOLUTION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // The helper runs from the _brarezotmp folder under the path returned by
                    // the service.
                    string supporterPath = status.getDataParam("path") + @"\_brarezotmp\brarezosupport.exe";
                    try
                    {
                        // The RunAs verb requires UseShellExecute. Any launch failure, including a
                        // declined elevation prompt, is shown as an error.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = supporterPath,
                            WorkingDirectory = status.getDataParam("path") + @"\_brarezotmp",
                            CreateNoWindow = true,
                            UseShellExecute = true,
                            Verb = "RunAs"
                        });
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, Label.SOLUTION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                }
                else
                {
                    MessageBox.Show(status.message, Label.SOLUTION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            dialogClosed(sender, e);
        }

        /// <summary>
        /// Runs the settings program at the path in the service reply instead of opening a dialog;
        /// a failed reply only shows the message.
        /// </summary>
        private async void agentSettingClick(object sender, EventArgs e)
        {
            if (this.dialogOpenFlg)
            {
                return;
            }
            openedDialog();
            string data = await ServiceConnect.Connection(@"{""operation"":""agent_setting_dialog""}");
            ServiceStatus status = new ServiceStatus(data);
            if (status.status == "success")
            {
                // The using block disposes the Process object only after the awaited wait returns.
                using (var p = new System.Diagnostics.Process()
                {
                    StartInfo = { FileName = status.getDataParam("path")}
                })
                {
                    p.Start();
                    // Neither the handler nor the dialog flag finishes until the launched settings
                    // program exits; the wait runs on a pool thread so the tray stays responsive.
                    await Task.Run(() => p.WaitForExit());
                }
            }
            else
            {
                MessageBox.Show(status.message, Label.SOLUTION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            closedDialog();
        }

        /// <summary>
        /// On success, switches the menu to the running state straight from the reply, without a
        /// status query, and shows the service message as information.
        /// </summary>
        private async void agentStart(object sender, EventArgs e)
        {
            if (this.dialogOpenFlg)
            {
                return;
            }
            openedDialog();
            string data = await ServiceConnect.Connection(@"{""operation"":""agent_start""}");
            ServiceStatus status = new ServiceStatus(data);
            if (status.status == "success")
            {
                this.start.Enabled = false;
                this.stop.Enabled = true;
                MessageBox.Show(status.message, Label.SOLUTION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(status.message, Label.SOLUTION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            closedDialog();
        }

        /// <summary>
        /// Mirror of agentStart for agent_stop: success enables Start and disables Stop.
        /// </summary>
        private async void agentStop(object sender, EventArgs e)
        {
            if (this.dialogOpenFlg)
            {
                return;
            }
            openedDialog();
            string data = await ServiceConnect.Connection(@"{""operation"":""agent_stop""}");
            ServiceStatus status = new ServiceStatus(data);
            if (status.status == "success")
            {
                this.start.Enabled = true;
                this.stop.Enabled = false;
                MessageBox.Show(status.message, Label.SOLUTION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(status.message, Label.SOLUTION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            closedDialog();
        }

        /// <summary>
        /// On right-click, refreshes Start and Stop from the status the service reports. Running
        /// enables only Stop and Stopped enables only Start; unknown, any other value or a failed
        /// reply disables both.
        /// </summary>
        private async void checkAgentStatus(object sender, EventArgs e)
        {
            try
            {
                // The cast relies on this handler being attached to MouseClick, whose arguments
                // are MouseEventArgs.
                if (((MouseEventArgs)e).Button != MouseButtons.Right)
                {
                    return;
                }

                // No query runs while an update is in progress, so the menu keeps its last state.
                if(this.isUpdatingFlg == true)
                {
                    return;
                }

                string data = await ServiceConnect.Connection(@"{""operation"":""agent_status""}");
                ServiceStatus status = new ServiceStatus(data);
                if(status.status != "success")
                {
                    this.start.Enabled = false;
                    this.stop.Enabled = false;
                    return;
                }
                switch (status.getDataParam("status"))
                {
                    case "Running":
                        this.start.Enabled = false;
                        this.stop.Enabled = true;
                        return;
                    case "Stopped":
                        this.start.Enabled = true;
                        this.stop.Enabled = false;
                        return;
                    case "unknown":
                        this.start.Enabled = false;
                        this.stop.Enabled = false;
                        return;
                }
                this.start.Enabled = false;
                this.stop.Enabled = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs forever, checking once at start and then every hour, and skips the query while an
        /// update is in progress. The balloon shows only when isUpdate is "true" and
        /// updatenotification is "0".
        /// </summary>
        private async void updateNotifycation()
        {
            while (true)
            {
                try
                {
                    if (!isUpdatingFlg)
                    {
                        string data = await ServiceConnect.Connection(@"{""operation"":""update_notifycation""}");
                        ServiceStatus status = new ServiceStatus(data);
                        if (status.status == "success")
                        {
                            if(status.getDataParam("isUpdate") == "true")
                            {
                                if(status.getDataParam("updatenotification") == "0")
                                {
                                    // Shows the balloon text set in the constructor, passing a
                                    // 7000 ms timeout.
                                    this.notifyIcon.ShowBalloonTip(7000);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                // 3,600,000 ms is one hour. The delay follows every pass, including failed ones,
                // because exceptions are swallowed above.
                await Task.Delay(3600000);
            }
        }

    }
}
