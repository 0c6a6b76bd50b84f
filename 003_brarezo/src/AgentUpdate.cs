/*
 * Replaces the installed agent with a module downloaded from the gate and reports progress into an
 * AgentUpdateStatus. The steps run in a fixed order: stop, move _qua to _qua_backup, download
 * _qua.zip, unzip it, update the config, start the service, and run a test connection. Each step
 * sets operation, then "doing", then "success", with two-second pauses between changes. An
 * exception halts the sequence at the current step, marks it failed with the message, and leaves
 * _qua_backup in place for AgentRollback to restore.
 */
using System;
using System.Threading;

namespace brarezo
{
    class AgentUpdate
    {
        Logger logger;
        public AgentUpdate()
        {
            logger = Logger.getInstance();
        }
        public string update(AgentUpdateStatus aus)
        {
            try
            {
                AgentOparation agentOparation = new AgentOparation();
                //停止
                aus.operation = "stop";
                aus.status = "doing";
                // stopAgent returns a message instead of throwing when the service is not running,
                // so this step still reports success.
                agentOparation.stopAgent();
                Thread.Sleep(2000);
                aus.status = "success";
                Thread.Sleep(2000);
                //バックアップ
                aus.operation = "backup";
                aus.status = "doing";
                File file = new File();
                AgentConfigSetting setting = AgentConfigSetting.getInstance();
                // An older backup is renamed with a yyyyMMddHHmmssfff suffix, so the plain
                // _qua_backup name, which AgentRollback restores from, holds only the version
                // being replaced now.
                if (file.CheckFolder(setting.QUAInstallFolder + "\\_qua_backup"))
                {
                    string newDateTime = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                    file.move(setting.QUAInstallFolder + "\\_qua_backup", setting.QUAInstallFolder + "\\_qua_backup_" + newDateTime);
                }
                file.move(setting.QUAInstallFolder + "\\_qua", setting.QUAInstallFolder + "\\_qua_backup");
                Thread.Sleep(2000);
                aus.status = "success";
                Thread.Sleep(2000);
                //ダウンロード
                aus.operation = "download";
                aus.status = "doing";
                GateHttpService gateHttpService = new GateHttpService();
                // The download result is written to _qua.zip in the install folder and then
                // extracted into that same folder.
                file.writeFile(setting.QUAInstallFolder + "\\_qua.zip", gateHttpService.rmodule());
                Thread.Sleep(2000);
                aus.status = "success";
                Thread.Sleep(2000);
                //解凍
                aus.operation = "update";
                aus.status = "doing";
                file.unzip(setting.QUAInstallFolder + "\\_qua.zip", setting.QUAInstallFolder + "\\");
                Thread.Sleep(2000);
                aus.status = "success";
                Thread.Sleep(2000);
                //設定
                aus.operation = "setting";
                aus.status = "doing";
                setting.UpdateConfig();
                SettingCopy settingCopy = new SettingCopy();
                Thread.Sleep(2000);
                aus.status = "success";
                Thread.Sleep(2000);
                //起動
                aus.operation = "start";
                aus.status = "doing";
                agentOparation.startAgent();
                Thread.Sleep(2000);
                aus.status = "success";
                Thread.Sleep(2000);
                //テスト接続
                aus.operation = "test";
                aus.status = "doing";
                agentOparation.TestConnect();
                Thread.Sleep(2000);
                aus.status = "success";
                // The update flag is cleared only here. After a failure it stays set until
                // AgentRollback's finally block clears it.
                aus.isUpdating = false;
                return "success";
            }
            catch (Exception e)
            {
                // The failing step's operation name is left in place, so the status shows where
                // the update stopped.
                aus.status = "failed";
                aus.message = e.Message;
                logger.error(e);
                return e.Message;
            }
        }
    }
}
