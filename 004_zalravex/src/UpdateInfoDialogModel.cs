/*
 * Turns a JSON update-information string into properties for an update dialog and offers a command
 * that copies the release note to the clipboard. The constructor gets the logger, builds the
 * command, then calls setParam. The logger has to be set first because both catch blocks log
 * through it. A parse failure is logged in setParam, rethrown, logged again by the constructor and
 * then swallowed, so the object keeps whatever fields were assigned before the failure.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;

namespace zalravex
{
    class UpdateInfoDialogModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 変更通知イベントハンドラ
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public string dialogTitle { get; set; }
        public string serverVersion { get; set; }
        public string localVersion { get; set; }
        public string releaseNote { get; set; }
        public bool isUpdate { get; set; }
        public DelegateCommand copyReleseNote { get; set; }

        private Logger logger;

        public UpdateInfoDialogModel(string updateinfo)
        {
            try
            {
                logger = Logger.getInstance();

                //イベントハンドリング用コマンドをセットアップ  
                copyReleseNote = new DelegateCommand(CopyReleseNote, CanExecute);

                setParam(updateinfo);
            }
            catch (Exception ex)
            {
                logger.error(ex); 
            }
        }


        private void setParam(string param)
        {
            try
            {
                Json json = new Json();
                var hash = json.parse(param);
                serverVersion = hash.serverVersion;
                localVersion = hash.localVersion;
                releaseNote = hash.releaseNote;
                // Boolean.Parse accepts only "true" or "false" in any letter case, with
                // surrounding whitespace allowed; anything else, null included, throws here, so
                // dialogTitle on the next line is then left unset.
                isUpdate = Boolean.Parse(hash.isUpdate);
                dialogTitle = hash.dialogTitle;
            }catch(Exception e)
            {
                logger.error(e);
                throw e;
            }
        }
        private void CopyReleseNote()
        {
            try
            {
                // Clipboard.SetText throws when releaseNote is null or empty, and the catch below
                // then logs it and no message box is shown.
                System.Windows.Forms.Clipboard.SetText(releaseNote);
                System.Windows.Forms.MessageBox.Show(Label.COPY_TO_CLIPBOARD,
                                    Label.SOLUTION_NAME,
                                    System.Windows.Forms.MessageBoxButtons.OK,
                                    System.Windows.Forms.MessageBoxIcon.Information);

            }
            catch (Exception ex)
            {
                logger.error(ex);
            }
        }

        private bool CanExecute()
        {
            //常に実行可能  
            return true;
        }


        /// <summary>
        /// 変更通知用メソッド
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Reading the event into a local first keeps a handler removed between the check and
            // the call from causing a null reference.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
