/*
 * Backs an updater settings dialog: the constructor fills two fixed choice lists, then reads the
 * chosen indexes and title from a JSON string, and getParam writes the indexes back as a JSON
 * command. The order of each list matters, because the stored indexes pick entries by position.
 */
using Codeplex.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace zalravex
{
    class UpdaterSettingDialogModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private Logger logger;

        public List<String> updateMethodList { get; set; }
        public int updateMethodIndex { get; set; }
        public List<String> updateNotifycationList { get; set; }
        public int updateNotifycationIndex { get; set; }
        public String dialogTitle { get; set; }

        /// <summary>
        /// Parse failures are logged and swallowed here, so the object is still built, with any
        /// field not yet set keeping its default of 0 or null.
        /// </summary>
        public UpdaterSettingDialogModel(String setting)
        {
            try
            {
                this.logger = Logger.getInstance();
                updateMethodList = new List<String>();
                updateMethodList.Add("自動でアップデートする");
                updateMethodList.Add("手動でアップデートする");

                updateNotifycationList = new List<String>();
                updateNotifycationList.Add("通知する");
                updateNotifycationList.Add("通知しない");

                this.setParam(setting);
            }
            catch (Exception e)
            {
                logger.error(e);
            }
        }

        private void setParam(String param)
        {
            try
            {
                Json json = new Json();
                dynamic js = json.parse(param);
                // The JSON values must be strings of digits; for example "1" gives index 1, the
                // second entry of updateMethodList.
                updateMethodIndex = Int32.Parse(js.updatemethod);
                updateNotifycationIndex = Int32.Parse(js.updatenotification);
                dialogTitle = js.dialogTitle;
            }
            catch (Exception e)
            {
                logger.error(e);
                // Rethrown so the constructor also sees the failure, which is then logged a second
                // time there.
                throw (e);
            }
        }


        public String getParam()
        {
            dynamic js = new DynamicJson();
            // The operation name tags the message; the indexes are written as numbers, while
            // setParam expects them as strings.
            js.operation = "updater_setting_dialog_set";
            js.updatemethod = updateMethodIndex;
            js.updatenotification = updateNotifycationIndex;
            return js.ToString();
        }

        private bool CanExecute()
        {
            return true;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var eve = this.PropertyChanged;
            if (eve != null)
            {
                eve(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
