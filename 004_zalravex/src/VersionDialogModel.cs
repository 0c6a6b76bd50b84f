using Codeplex.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Forms;

namespace zalravex
{
    internal class VersionDialogModel : INotifyPropertyChanged
    {
        // *********************************************
        // Instance variables
        // *********************************************
        private Logger logger;

        // *********************************************
        // Events
        // *********************************************
        public event PropertyChangedEventHandler PropertyChanged;

        // *********************************************
        // Controlls
        // *********************************************
        public string dialogTitle { get; set; }
        public string agentName { get; set; }
        public string copyRight { get; set; }
        public string agentVersion { get; set; }
        public List<ModuleInfo> moduleInfo { get; set; }

        // *********************************************
        // Command
        // *********************************************
        public DelegateCommand copyModuleInfo { get; set; }

        // *********************************************
        // Constructor
        // *********************************************
        public VersionDialogModel(String version)
        {
            // Get instance
            logger = Logger.getInstance();

            // Registration of command
            copyModuleInfo = new DelegateCommand(CopyModuleInfo, CanExecute);

            // Errors are logged here rather than thrown, so the dialog can still be built,
            // possibly with partial or empty data.
            try
            {
                // The list is created before parsing, so it is non-null even when parsing fails
                // and CopyModuleInfo can still loop over it.
                this.moduleInfo = new List<ModuleInfo>();

                // Initial display
                setParam(version);
            }
            catch (Exception e)
            {
                logger.error(e);
            }
        }

        // *********************************************
        // private function
        // *********************************************
        private void setParam(String param)
        {
            try
            {
                // Conversion from Json format to Json object
                Json jsonObj = new Json();
                var json = jsonObj.parse(param);

                // The cast expects parse to return a DynamicJson; if it does not, the
                // InvalidCastException goes to the catch and is rethrown.
                foreach (String str in ((DynamicJson)json).GetDynamicMemberNames())
                {
                    if (str == "dialogTitle")
                    {
                        dialogTitle = json[str];
                    }
                    else if (str == "agentName")
                    {
                        agentName = json[str];
                    }
                    else if (str == "copyRight")
                    {
                        copyRight = json[str];
                    }
                    else
                    {
                        // For example, {"agentName":"A","QuConnect.jar":"1.2"} adds the entry
                        // ("QuConnect.jar", "1.2") and sets agentVersion to "Version 1.2".
                        moduleInfo.Add(new ModuleInfo(str, json[str]));
                        if (str == "QuConnect.jar")
                        {
                            agentVersion = "Version " + json[str];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        // *********************************************
        // Command event handler
        // *********************************************
        private void CopyModuleInfo()
        {
            try
            {
                // With the example above, the text becomes "A Version 1.2\r\nQuConnect.jar
                // 1.2\r\n". A null agentName or agentVersion is joined as an empty string.
                String clipboardText = agentName + " " + agentVersion + "\r\n";
                foreach (ModuleInfo module in moduleInfo)
                {
                    clipboardText = clipboardText + module.name + " " + module.version + "\r\n";
                }
                // Clipboard failures, such as another process holding the clipboard, go to the
                // catch and are logged instead of reaching the UI.
                System.Windows.Forms.Clipboard.SetText(clipboardText);
                System.Windows.Forms.MessageBox.Show(Label.COPY_TO_CLIPBOARD, Label.SOLUTION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch(Exception e)
            {
                logger.error(e);
            }
        }

        /// <summary>
        /// Always returns true, so the copy command is always enabled.
        /// </summary>
        private bool CanExecute()
        {
            return true;
        }

        // *********************************************
        // Expand PropertyChanged
        // *********************************************
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local keeps a handler removed after the null check from
            // causing a null call.
            var h = PropertyChanged;
            if (h != null) h(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
