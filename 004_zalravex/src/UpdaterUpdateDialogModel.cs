/*
 * Backs an update dialog: the constructor parses a JSON string of update details into bindable
 * properties and sets up a command that copies the release note to the clipboard. A parse error is
 * logged in setParam, rethrown, then logged again by the constructor, so construction still
 * completes and properties not yet assigned keep their defaults.
 */
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace zalravex
{
    class UpdaterUpdateDialogModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private Logger logger;

        public String serverVersion { get; set; }
        public String localVersion { get; set; }
        public String releaseNote { get; set; }
        public bool isUpdate { get; set; }
        public String dialogTitle { get; set; }

        public DelegateCommand copyReleseNote { get; set; }

        public UpdaterUpdateDialogModel(string updateinfo)
        {
            try
            {
                logger = Logger.getInstance();
                copyReleseNote = new DelegateCommand(CopyReleseNote, CanExecute);

                setParam(updateinfo);
            }
            catch (Exception e)
            {
                logger.error(e);
            }

        }

        private void setParam(string param)
        {
            try
            {
                dynamic param_json = new Json().parse(param);
                serverVersion = param_json.serverVersion;
                localVersion = param_json.localVersion;
                releaseNote = param_json.releaseNote;
                // bool.Parse needs isUpdate as text such as "true" or "False"; any other value
                // throws here and leaves dialogTitle unset.
                isUpdate =  bool.Parse(param_json.isUpdate);
                dialogTitle = param_json.dialogTitle;

            }
            catch(Exception e)
            {
                logger.error(e);
                throw e;
            }
        }

        private void CopyReleseNote()
        {
            try
            {
                // SetText rejects a null or empty release note with an exception, which lands in
                // the catch below, so no confirmation box appears.
                System.Windows.Forms.Clipboard.SetText(releaseNote);
                System.Windows.Forms.MessageBox.Show(
                   Label.COPY_TO_CLIPBOARD,
                   Label.SOLUTION_NAME,
                   System.Windows.Forms.MessageBoxButtons.OK,
                   System.Windows.Forms.MessageBoxIcon.Information);
            }
            catch (Exception e)
            {
                logger.error(e);
            }
        }

        private bool CanExecute()
        {
            // Always true, so the copy command is never disabled.
            return true;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local keeps a subscriber removed on another thread from
            // making it null between the check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
