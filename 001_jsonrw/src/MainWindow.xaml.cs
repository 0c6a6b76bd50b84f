/*
 * Drives the settings window. The constructor makes a MainViewModel, hands it SwitchPanels as its
 * ViewAction, sets the radio buttons from its setting and lays out the panels named in
 * StraUIElements. SwitchPanels collapses every optional control, then reveals the agent key, file
 * and HTTP groups as requested, shifts the controls below each shown group down and resizes the
 * window to end under the apply button. The button handlers copy text to the clipboard, pick a
 * local folder, or store the radio choice in the view model before showing the message that Apply
 * returns. Closing the window runs the view model's checkqua_and_message.
 */
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace jsonrw
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            MainViewModel mvm = new MainViewModel();
            // Gives the view model a way to call SwitchPanels itself.
            mvm.ViewAction = this.SwitchPanels;
            // SwitchPanels reads the view model back from DataContext, so this assignment must
            // come before the call below.
            this.DataContext = mvm;
            radioitem_http_all.IsChecked = mvm.authUrlsSetting == AuthUrlsSetting.ALL;
            radioitem_http_specify.IsChecked = mvm.authUrlsSetting == AuthUrlsSetting.SPECIFY;
            SwitchPanels(mvm.StraUIElements);
        }

        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            MainViewModel mvm = (MainViewModel)this.DataContext;
            // Any state other than the all-URLs button being checked, including a null IsChecked,
            // is stored as SPECIFY.
            mvm.authUrlsSetting = radioitem_http_all.IsChecked == true ? AuthUrlsSetting.ALL : AuthUrlsSetting.SPECIFY;
            // Whatever string Apply returns is shown as it is, titled with the product name.
            MessageBox.Show(mvm.Apply(), mvm.PRODUCT_NAME);
        }

        private void BtnIDCopy_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Clipboard.SetData(System.Windows.DataFormats.Text, this.txt_agentid.Text);
            MessageBox.Show("エージェントIDをクリップボードにコピーしました。", ((MainViewModel)this.DataContext).PRODUCT_NAME);
        }

        private void BtnKeyCopy_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Clipboard.SetData(System.Windows.DataFormats.Text, this.txt_agentkey.Text);
            MessageBox.Show("エージェントキーをクリップボードにコピーしました。", ((MainViewModel)this.DataContext).PRODUCT_NAME);
        }

        private void btnFolderChange_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.Description = "フォルダーを選択してください。";
            // Only an OK result updates the folder box; cancelling leaves the old path in place.
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.txt_localrootfolder.Text = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// The close is not cancelled here; the view model's check just runs before the window
        /// goes.
        /// </summary>
        protected virtual void Window_Closing(object sender, CancelEventArgs e)
        {
            ((MainViewModel)this.DataContext).checkqua_and_message();
        }

        /// <summary>
        /// Hides every optional control, then shows only the panels named in uiElements, pushing
        /// later controls down by the heights of the panels shown above them.
        /// </summary>
        public void SwitchPanels(List<string> uiElements)
        {
            // Height each group adds to the controls below it when shown. The agent key group adds
            // none, and the db entry is not read here. For example, with file and http both shown,
            // the HTTP controls move down 69 and the apply button moves down 69 + 134 = 203.
            Dictionary<string, int> moveUpperVolume = new Dictionary<string, int>(){{"file", 69}, {"http", 134}, {"db", 0}};
            // Everything starts collapsed, so a group whose name is missing from the list stays
            // hidden.
            lbl_agentkey.Visibility = Visibility.Collapsed;
            txt_agentkey.Visibility = Visibility.Collapsed;
            btn_agentkey.Visibility = Visibility.Collapsed;
            lbl_http_title.Visibility = Visibility.Collapsed;
            lbl_http_url_type.Visibility = Visibility.Collapsed;
            radioitem_http_all.Visibility = Visibility.Collapsed;
            radioitem_http_specify.Visibility = Visibility.Collapsed;
            txt_authpath.Visibility = Visibility.Collapsed;
            lbl_file_title.Visibility = Visibility.Collapsed;
            lbl_file_localpath.Visibility = Visibility.Collapsed;
            txt_localrootfolder.Visibility = Visibility.Collapsed;
            btn_folderbrowse.Visibility = Visibility.Collapsed;

            int totalMoveUpperVolumn = 0;

            MainViewModel mvm = this.DataContext as MainViewModel;

            if (uiElements.IndexOf("agentkey") >= 0)
            {
                lbl_agentkey.Visibility = Visibility.Visible;
                txt_agentkey.Visibility = Visibility.Visible;
                btn_agentkey.Visibility = Visibility.Visible;
            }
            if (uiElements.IndexOf("file") >= 0)
            {
                // A negative FirstLR entry means the base setting for that resource is absent. The
                // user is told, and the group stays hidden and adds no height.
                if (mvm.FirstLR["file"] < 0)
                {
                    MessageBox.Show("ローカルリソース（ファイル）の設定画面の表示が設定されていますが、ベースとなる設定が記述されていないため、設定画面は表示されません。", mvm.PRODUCT_NAME);
                }
                else
                {
                    lbl_file_title.Visibility = Visibility.Visible;
                    lbl_file_localpath.Visibility = Visibility.Visible;
                    txt_localrootfolder.Visibility = Visibility.Visible;
                    btn_folderbrowse.Visibility = Visibility.Visible;

                    totalMoveUpperVolumn += moveUpperVolume["file"];
                }
            }
            if (uiElements.IndexOf("http") >= 0)
            {
                if (mvm.FirstLR["http"] < 0)
                {
                    MessageBox.Show("ローカルリソース（http）の設定画面の表示が設定されていますが、ベースとなる設定が記述されていないため、設定画面は表示されません。", mvm.PRODUCT_NAME);
                }
                else
                {
                    // Offsets are added to the current top margins, which puts the HTTP group
                    // below the file group when that group is shown.
                    lbl_http_title.Margin = new Thickness(lbl_http_title.Margin.Left, lbl_http_title.Margin.Top + totalMoveUpperVolumn, lbl_http_title.Margin.Right, lbl_http_title.Margin.Bottom);
                    lbl_http_url_type.Margin = new Thickness(lbl_http_url_type.Margin.Left, lbl_http_url_type.Margin.Top + totalMoveUpperVolumn, lbl_http_url_type.Margin.Right, lbl_http_url_type.Margin.Bottom);
                    radioitem_http_all.Margin = new Thickness(radioitem_http_all.Margin.Left, radioitem_http_all.Margin.Top + totalMoveUpperVolumn, radioitem_http_all.Margin.Right, radioitem_http_all.Margin.Bottom);
                    radioitem_http_specify.Margin = new Thickness(radioitem_http_specify.Margin.Left, radioitem_http_specify.Margin.Top + totalMoveUpperVolumn, radioitem_http_specify.Margin.Right, radioitem_http_specify.Margin.Bottom);
                    txt_authpath.Margin = new Thickness(txt_authpath.Margin.Left, txt_authpath.Margin.Top + totalMoveUpperVolumn, txt_authpath.Margin.Right, txt_authpath.Margin.Bottom);
                    
                    lbl_http_title.Visibility = Visibility.Visible;
                    lbl_http_url_type.Visibility = Visibility.Visible;
                    radioitem_http_all.Visibility = Visibility.Visible;
                    radioitem_http_specify.Visibility = Visibility.Visible;
                    txt_authpath.Visibility = Visibility.Visible;

                    totalMoveUpperVolumn += moveUpperVolume["http"];
                }
            }

            // The apply button moves by the full total of every shown group.
            btn_apply.Margin = new Thickness(btn_apply.Margin.Left, btn_apply.Margin.Top + totalMoveUpperVolumn, btn_apply.Margin.Right, btn_apply.Margin.Bottom);

            // Window height is the apply button's top plus 88 units of room below it; for example,
            // a top of 300 gives 388.
            this.Height = btn_apply.Margin.Top + 32 + 32 + 24;

            
        }
    }
}
