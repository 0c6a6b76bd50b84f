/*
 * Restores saved settings into the agent's _qua file from backups under _qua_backup in the install
 * folder. Each subfolder there may hold a JSON file named after the folder; its top-level values
 * overwrite the matching keys in _qua, which is then rewritten as indented JSON. Any error is
 * logged and rethrown.
 */
using Codeplex.Data;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;

namespace brarezo
{
    class SettingCopy
    {
        Logger logger;
        public SettingCopy()
        {
            logger = Logger.getInstance();
        }

        public void copy()
        {
            try
            {
                AgentConfigSetting ac = new AgentConfigSetting();
                string changeSettingFolder = ac.QUAInstallFolder + @"\_qua_backup";
                string[] settingFolder = System.IO.Directory.GetDirectories(changeSettingFolder, "*", System.IO.SearchOption.TopDirectoryOnly);
                foreach (string folder in settingFolder)
                {
                    string folderName = Path.GetFileName(folder);
                    // Only a file whose name equals the folder name plus .json is used, e.g.
                    // folder agent gives agent.json.
                    string[] settingFile = System.IO.Directory.GetFiles(folder, folderName + ".json", System.IO.SearchOption.TopDirectoryOnly);
                    foreach (string file in settingFile)
                    {
                        string backupStr;
                        string toBackupStr;
                        using (StreamReader sr = new System.IO.StreamReader(file, Encoding.UTF8))
                        {
                            backupStr = sr.ReadToEnd();
                        }
                        // The target is re-read for each backup, so later folders overwrite values
                        // written by earlier ones.
                        using (StreamReader sr = new System.IO.StreamReader(ac.QUAInstallFolder + @"\_qua", Encoding.UTF8))
                        {
                            toBackupStr = sr.ReadToEnd();
                        }
                        DynamicJson keepN = DynamicJson.Parse(backupStr);
                        DynamicJson bckN = DynamicJson.Parse(toBackupStr);
                        // Only top-level keys present in both files are copied: backup
                        // {"a":1,"b":2} into {"a":0,"c":3} gives {"a":1,"c":3}; keys only in the
                        // backup are not added.
                        foreach (string keepname in keepN.GetDynamicMemberNames())
                        {
                            foreach (string bckname in bckN.GetDynamicMemberNames())
                            {
                                if (bckname == keepname)
                                {
                                    ((dynamic)bckN)[bckname] = ((dynamic)keepN)[keepname];
                                }
                            }
                        }
                        using (StreamWriter sw = new System.IO.StreamWriter(ac.QUAInstallFolder + @"\_qua", false, System.Text.Encoding.UTF8))
                        {
                            // The round trip through Newtonsoft only reformats the DynamicJson
                            // text with indentation.
                            dynamic jsonObj = JsonConvert.DeserializeObject(bckN.ToString());
                            sw.Write(JsonConvert.SerializeObject(jsonObj, Formatting.Indented));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.error(e);
                throw e;
            }
        }
    }
}
