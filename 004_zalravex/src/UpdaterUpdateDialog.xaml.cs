/*
 * Asks the user whether to run an update, showing details bound from a model built from the
 * updater info string, and returns the choice to the caller through DialogResult.
 */
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;

namespace zalravex
{
    /// <summary>
    /// UpdaterUpdateDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class UpdaterUpdateDialog : MetroWindow
    {
        public UpdaterUpdateDialog(string updaterinfo)
        {
            InitializeComponent();

            UpdaterUpdateDialogModel uudm = new UpdaterUpdateDialogModel(updaterinfo);

            this.DataContext = uudm;
        }

        /// <summary>
        /// キャンセルボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }
        /// <summary>
        /// 更新ボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Update_Click(object sender, RoutedEventArgs e)
        {
            // True tells the caller that opened this window with ShowDialog to proceed; setting
            // DialogResult on a window not shown as a dialog throws InvalidOperationException.
            this.DialogResult = true;
            Close();
        }
    }
}
