/*
 * Shows a settings dialog bound to a model built from the given setting string; OK sends the
 * model's parameter string through ServiceConnect and reports the outcome, while Cancel closes
 * without sending anything. On any reply other than success the window stays open so the user can
 * retry.
 */
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace zalravex
{
    /// <summary>
    /// UpdaterSettingDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class UpdaterSettingDialog : MetroWindow
    {
        private UpdaterSettingDialogModel usdm;

        public UpdaterSettingDialog(string setting)
        {
            InitializeComponent();

            usdm = new UpdaterSettingDialogModel(setting);

            // The XAML bindings resolve against this model, which later supplies the request
            // string on OK.
            this.DataContext = usdm;
        }

        /// <summary>
        /// キャンセルボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// OKボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OK_Click(object sender, RoutedEventArgs e)
        {
            string buff = usdm.getParam();

            var response = await ServiceConnect.Connection(buff);

            ServiceStatus status = new ServiceStatus(response);

            // Only the exact lowercase string "success" counts; any other status shows the
            // service's message and leaves the dialog open.
            if (status.status == "success")
            {
                System.Windows.Forms.MessageBox.Show("設定を変更しました。", Label.SOLUTION_NAME, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                this.Close();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(status.message, Label.SOLUTION_NAME, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
        }
    }
}
