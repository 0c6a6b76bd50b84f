/*
 * Modal confirmation window for an update, bound to a model built from the service's update info;
 * its buttons set DialogResult, true for Update and false for Cancel, before closing.
 */
using MahApps.Metro.Controls;
using System.Windows;

namespace zalravex
{
    /// <summary>
    /// 更新画面ダイアログ
    /// </summary>
    public partial class UpdateInfoDialog : MetroWindow
    {
        public UpdateInfoDialog(string updateinfo)
        {
            InitializeComponent();
            UpdateInfoDialogModel model = new UpdateInfoDialogModel(updateinfo);
            this.DataContext = model;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

    }
}
