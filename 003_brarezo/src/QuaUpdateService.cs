/*
 * Windows service that, once started, applies the configured log level, launches the client
 * connection on a background task and checks hourly whether the agent should update itself. Each
 * timer tick asks UpdateDialogInfo for local and server versions and, under the automatic update
 * method, runs AgentUpdate and falls back to AgentRollback on failure, with
 * AutoUpdateStatus.status raised while it runs. OnStop cancels the token and disposes the timer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace brarezo
{
    public partial class QuaUpdateService : ServiceBase
    {
        private CancellationTokenSource cts;
        private System.Timers.Timer timer;
        private Logger logger;

        public QuaUpdateService()
        {
            InitializeComponent();
            cts = new CancellationTokenSource();
            logger = Logger.getInstance();
        }

        protected override void OnStart(string[] args)
        {
            // agent.jsonのlogLevelをログレベルにする
            Logger.Level level;
            // Case-insensitive; numeric strings parse too, so "3" gives INFO. On failure the
            // default level stays.
            if (Enum.TryParse(AgentConfigSetting.getInstance().logLeve, true, out level))
            {
                Logger.setLevel(level);
            }
            logger.info(Label.WINDOWS_SERVICE_START);
            EventLog.WriteEntry(Label.SERVICE_NAME, Label.WINDOWS_SERVICE_START, EventLogEntryType.Information);
            // The token only keeps the task from starting if already cancelled; it is not passed
            // into Connection.
            Task.Run(() => ClientConnect.Connection(), cts.Token);
            timer = new System.Timers.Timer();
            // 3,600,000 ms is one hour; the first check happens an hour after start, and the timer
            // repeats because AutoReset defaults to true.
            timer.Interval = 60 * 60 * 1000;
            // Elapsed runs on thread-pool threads, so a check lasting over an hour can overlap the
            // next.
            timer.Elapsed += new System.Timers.ElapsedEventHandler(UpdateTimer);
            timer.Start();
        }

        protected override void OnStop()
        {
            if (cts != null)
            {
                cts.Cancel();
            }
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
            }
            logger.info(Label.WINDOWS_SERVICE_STOP);
            EventLog.WriteEntry(Label.SERVICE_NAME, Label.WINDOWS_SERVICE_STOP, EventLogEntryType.Information);
        }

        private void UpdateTimer(object sender, ElapsedEventArgs e)
        {
            try
            {
                UpdaterConfigSetting uc = new UpdaterConfigSetting();
                Dictionary<string, string> updateTypeInfo = uc.getUpdaterSetting();
                UpdateDialogInfo ud = new UpdateDialogInfo();
                Dictionary<string, string> updateStat = ud.getUpdateInfo();
                // Updates only when update method "0" is configured and the server version is
                // newer; a missing key throws and is logged below.
                if (updateTypeInfo["updatemethod"] == "0" && updateStat["isUpdate"] == "true")
                {
                    AutoUpdateStatus autoUpdateStatus = AutoUpdateStatus.getInstance();
                    autoUpdateStatus.status = true;
                    AgentUpdateStatus aUs = AgentUpdateStatus.getInstance("");
                    AgentUpdate aUp = new AgentUpdate();
                    string status = aUp.update(aUs);
                    // Any result other than the literal "success" triggers a rollback.
                    if (status != "success")
                    {
                        AgentRollbackStatus aRs = AgentRollbackStatus.getInstance("");
                        AgentRollback aRb = new AgentRollback();
                        aRb.rollback(aRs);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and go no further, so a failed check never stops the
                // timer.
                logger.error(ex);
                return;
            }
            finally
            {
                // Runs after the catch's return as well, so the status flag is cleared on every
                // tick.
                AutoUpdateStatus autoUpdateStatus = AutoUpdateStatus.getInstance();
                autoUpdateStatus.status = false;
            }
        }
    }
}
