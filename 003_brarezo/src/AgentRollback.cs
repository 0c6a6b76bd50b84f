/*
 * Restores the agent from the _qua_backup folder and reports each step into the
 * AgentRollbackStatus it is given. It runs stop, remove, backup and start in that order. Each step
 * sets operation, then status "doing", then "success" or "skip", with two-second sleeps so each
 * state stays visible for a while to anything reading the status. With no backup folder, the first
 * three steps are all reported as skipped, but start still runs. The finally block always clears
 * AgentUpdateStatus.isUpdating, so a rollback also ends the update flag.
 */
using System;
using System.Threading;

namespace brarezo
{
    class AgentRollback
    {
        Logger logger;
        public AgentRollback()
        {
            logger = Logger.getInstance();
        }
        public string rollback(AgentRollbackStatus ars)
        {
            try
            {
                File file = new File();
                AgentOparation agentOparation = new AgentOparation();
                AgentConfigSetting setting = AgentConfigSetting.getInstance();
                // The backup folder decides the branch. Without it, the installed _qua is left
                // untouched, since deleting it would leave nothing to put back.
                if (file.CheckFolder(setting.QUAInstallFolder + "\\_qua_backup"))
                {
                    //stop
                    if (agentOparation.checkAgentStatus() == "Running")
                    {
                        ars.operation = "stop";
                        ars.status = "doing";
                        agentOparation.stopAgent();
                        Thread.Sleep(2000);
                        ars.status = "success";
                        Thread.Sleep(2000);
                    }
                    else
                    {
                        ars.operation = "stop";
                        ars.status = "doing";
                        Thread.Sleep(2000);
                        ars.status = "skip";
                        Thread.Sleep(2000);
                    }
                    //remove
                    if (file.CheckFolder(setting.QUAInstallFolder + "\\_qua"))
                    {
                        ars.operation = "remove";
                        ars.status = "doing";
                        file.delete(setting.QUAInstallFolder + "\\_qua");
                        Thread.Sleep(2000);
                        ars.status = "success";
                        Thread.Sleep(2000);
                    }
                    else
                    {
                        ars.operation = "remove";
                        ars.status = "doing";
                        Thread.Sleep(2000);
                        ars.status = "skip";
                        Thread.Sleep(2000);
                    }
                    //backup
                    ars.operation = "backup";
                    ars.status = "doing";
                    // Renames _qua_backup to _qua, so after a successful rollback no backup folder
                    // is left and a second rollback takes the all-skip branch.
                    file.move(setting.QUAInstallFolder + "\\_qua_backup", setting.QUAInstallFolder + "\\_qua");
                    Thread.Sleep(2000);
                    ars.status = "success";
                    Thread.Sleep(2000);
                }
                else
                {
                    //stop
                    ars.operation = "stop";
                    ars.status = "doing";
                    Thread.Sleep(2000);
                    ars.status = "skip";
                    Thread.Sleep(2000);
                    //remove
                    ars.operation = "remove";
                    ars.status = "doing";
                    Thread.Sleep(2000);
                    ars.status = "skip";
                    Thread.Sleep(2000);
                    //backup
                    ars.operation = "backup";
                    ars.status = "doing";
                    Thread.Sleep(2000);
                    ars.status = "skip";
                    Thread.Sleep(2000);
                }
                //start
                if (agentOparation.checkAgentStatus() == "Stopped")
                {
                    ars.operation = "start";
                    ars.status = "doing";
                    agentOparation.startAgent();
                    Thread.Sleep(2000);
                    ars.status = "success";
                }
                else
                {
                    ars.operation = "start";
                    ars.status = "doing";
                    Thread.Sleep(2000);
                    ars.status = "skip";
                }
                // Returns "success" even when every step was skipped; only an exception changes
                // the result.
                return "success";
            }
            catch (Exception e)
            {
                // The failing step keeps its operation name, so the status shows which step failed
                // next to the exception message.
                ars.status = "failed";
                ars.message = e.Message;
                logger.error(e);
                return e.Message;
            }
            finally
            {
                AgentUpdateStatus.getInstance().isUpdating = false;
            }
        }
    }
}
