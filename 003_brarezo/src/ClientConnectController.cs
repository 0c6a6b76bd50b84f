/*
 * Turns one request text into one reply text. The request is parsed to a dynamic object, and its
 * operation field chooses a case. Replies are built by makeResponseJson with "success" or
 * "failed", except the two *_status cases, which return getStatus output as is. While the
 * AutoUpdateStatus flag is set, operations that start, stop or replace modules are refused. Update
 * and rollback run in the background and reply at once. Any exception is logged and returned as a
 * failed reply carrying its message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace brarezo
{
    /// <summary>
    /// Runs the operation of one pipe request and builds the reply.
    /// </summary>
    class ClientConnectController
    {
        /** 自動アップデート中は実行できない操作 */
        private static readonly string[] AUTO_UPDATE_BLOCKED = { "agent_start", "agent_stop", "agent_update", "agent_rollback", "updater_update" };

        private Logger logger;
        private Json json;

        public ClientConnectController()
        {
            logger = Logger.getInstance();
            json = new Json();
        }

        public string Execution(string request)
        {
            try
            {
                dynamic req = json.parse(request);
                string operation = req.operation;
                // Status and dialog operations are not in the blocked list and stay allowed during
                // an automatic update.
                if (AutoUpdateStatus.getInstance().status && AUTO_UPDATE_BLOCKED.Contains(operation))
                {
                    return json.makeResponseJson("failed", Label.AUTO_UPDATE_DOING, null);
                }

                AgentOparation ao = new AgentOparation();
                switch (operation)
                {
                    case "agent_status":
                        return success("", new Dictionary<string, string> { { "status", ao.checkAgentStatus() } });
                    case "agent_start":
                        return success(ao.startAgent(), null);
                    case "agent_stop":
                        return success(ao.stopAgent(), null);
                    case "version_dialog":
                        return success("", ao.getAgentModuleVersion());
                    case "updater_setting_dialog":
                        return success("", new UpdaterConfigSetting().getUpdaterSetting());
                    case "updater_setting_dialog_set":
                        new UpdaterConfigSetting().saveUpdaterConfig(req);
                        return success(Label.UPDATER_CONFIG_SETTING, null);
                    case "updateinfo_dialog":
                        return success("", new UpdateDialogInfo().getUpdateInfo());
                    case "update_notifycation":
                        Dictionary<string, string> notice = new Dictionary<string, string>();
                        // Each value comes from its own fresh object. A missing key throws and
                        // ends in the failed reply below.
                        notice.Add("isUpdate", new UpdateDialogInfo().getUpdateInfo()["isUpdate"]);
                        notice.Add("updatenotification", new UpdaterConfigSetting().getUpdaterSetting()["updatenotification"]);
                        return success("", notice);
                    case "agent_update":
                        AgentUpdateStatus aus = AgentUpdateStatus.getInstance("");
                        // Exceptions inside the Task.Run body are not caught by this method's
                        // catch; the reply only says the update was started.
                        Task.Run(() => new AgentUpdate().update(aus));
                        return success(Label.AGENT_UPDATE_START, null);
                    case "agent_update_status":
                        // This reply is the string getStatus returns, not wrapped by success.
                        return AgentUpdateStatus.getInstance().getStatus();
                    case "agent_rollback":
                        AgentRollbackStatus ars = AgentRollbackStatus.getInstance("");
                        // As with agent_update, the reply comes back before the rollback ends, and
                        // the task's exceptions escape the catch below.
                        Task.Run(() => new AgentRollback().rollback(ars));
                        return success(Label.AGENT_ROLLBACK_START, null);
                    case "agent_rollback_status":
                        return AgentRollbackStatus.getInstance().getStatus();
                    case "updater_update_dialog":
                        return success("", new UpdaterUpdateInfo().getUpdaterUpdateInfo());
                    case "updater_update":
                        UpdaterUpdateInfo uui = new UpdaterUpdateInfo();
                        // The process id is saved before module() is called.
                        uui.savePid((string)req.processId);
                        return success("", uui.module());
                    case "agent_setting_dialog":
                        // Plain concatenation, with no check that the file exists. For example, an
                        // install folder "C:\Q" gives "C:\Q\_qua\qua\jsonrw.exe".
                        return success("", new Dictionary<string, string> { { "path", AgentConfigSetting.getInstance().QUAInstallFolder + @"\_qua\qua\jsonrw.exe" } });
                    case "updater_config_update":
                        AgentConfigSetting.getInstance().updaterConfigUpdate();
                        return success("", null);
                    default:
                        // The unknown operation text is echoed after the colon.
                        return json.makeResponseJson("failed", "不明な操作です：" + operation, null);
                }
            }
            catch (Exception e)
            {
                // Logged before the reply is built, so the full exception is kept even though the
                // reply carries only its message.
                logger.error(e);
                return json.makeResponseJson("failed", e.Message, null);
            }
        }

        /// <summary>
        /// Used by the success cases; failed replies call makeResponseJson directly.
        /// </summary>
        private string success(string message, Dictionary<string, string> datas)
        {
            return json.makeResponseJson("success", message, datas);
        }
    }
}
