/*
 * Shows the given version through a VersionDialogModel set as the window's DataContext; the close
 * button just closes the window.
 */
using MahApps.Metro.Controls;
using System.Windows;

namespace zalravex
{
    /// <summary>
    /// バージョン情報ダイアログ
    /// </summary>
    public partial class VersionDialog : MetroWindow
    {
        public VersionDialog(string version)
        {
            InitializeComponent();
            this.DataContext = new VersionDialogModel(version);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
