using System.Collections.Generic;
using Codeplex.Data;

namespace brarezo
{
    class UpdaterConfigSetting
    {
        Logger logger;

        public int updatemethod { get; set; }
        public int updatenotification { get; set; }

        public UpdaterConfigSetting()
        {
            this.logger = Logger.getInstance();
        }

        /// <summary>
        /// コンフィグファイルの読み込み
        /// </summary>
        public Dictionary<string, string> getUpdaterSetting()
        {
            //jsonファイル読み込み
            Json json = new Json();
            File file = new File();
            AgentConfigSetting conf = AgentConfigSetting.getInstance();
            // Members are looked up on the dynamic result at run time, so the key names below must
            // match the JSON exactly.
            dynamic config = json.parse(file.read(conf.QUAInstallFolder + "\\_brarezo\\updater.json"));
            Dictionary<string, string> Readconfig = new Dictionary<string, string>();

            Readconfig.Add("updatemethod", config.updatemethod.ToString());
            Readconfig.Add("updatenotification", config.updatenotification.ToString());
            return Readconfig;
        }
        public void saveUpdaterConfig(dynamic jsond)
        {
            try
            {
                dynamic DataJson = new DynamicJson();
                // Only these two members are copied from the incoming object, and anything else it
                // carries is not written to the file.
                DataJson.updatemethod = jsond.updatemethod;
                DataJson.updatenotification = jsond.updatenotification;
                Json json = new Json();
                string formatJson = json.FormatJson(DataJson.ToString());
                File file = new File();
                AgentConfigSetting conf = AgentConfigSetting.getInstance();
                file.writeConfig(conf.QUAInstallFolder + "\\_brarezo\\updater.json", formatJson);
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }
    }
}
