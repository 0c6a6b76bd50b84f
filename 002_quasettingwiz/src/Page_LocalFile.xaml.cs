/*
 * Wizard page that collects the install folder for the local-only client. It shares one context
 * object, taken from the application properties, with the other pages. The text box value is
 * copied into that context before moving forward or back. A folder picker can fill the text box.
 */
using System.Windows;
using System.Windows.Controls;

using Microsoft.WindowsAPICodePack.Dialogs;


namespace qua_setting_wiz
{
    /// <summary>
    /// ローカル専用クライアントのインストール先を決めるページ
    /// </summary>
    public partial class Page_LocalFile : Page
    {
        static string idstring = "localfile";
        MyDataContext mydc;

        /// <summary>
        /// Called before each navigation so the shared context holds the current text whichever way
        /// the user leaves.
        /// </summary>
        private void UpdateMyDataContext()
        {
            mydc.localfile_folderpath = textBox.Text;
        }


        public Page_LocalFile()
        {
            InitializeComponent();

            mydc = (MyDataContext)System.Windows.Application.Current.Properties["MyDataContext"];
            // Exposes the same shared instance to bindings in this page's markup.
            this.DataContext = mydc;
        }



        private void button_next_Click(object sender, RoutedEventArgs e)
        {
            UpdateMyDataContext();

            // The next page is looked up by this page's id. When none is found the click does
            // nothing further, though the path has already been stored.
            Page gotopage = mydc.po.GetNextPage(idstring);
            if (gotopage == null)//行き先ページが無い場合
                return;

            NavigationService.Navigate(gotopage);
        }



        private void button_browsefolder_Click(object sender, RoutedEventArgs e)
        {

            CommonOpenFileDialog dialog = new CommonOpenFileDialog("フォルダーの選択");
            // フォルダ選択モードにする
            dialog.IsFolderPicker = true;

            // ファイル選択ダイアログを表示する
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                // 選択されたフォルダを表示する
                MessageBox.Show(dialog.FileName);
                // The picked folder reaches the shared context only when next or back is clicked.
                textBox.Text = dialog.FileName;
            }
        }


        private void backbutton_Click(object sender, RoutedEventArgs e)
        {
            //メインウインド内での戻る
            if (NavigationService.CanGoBack == true)
            {
                // The path is stored only when going back is possible; with no back history
                // nothing is saved.
                UpdateMyDataContext();
                NavigationService.GoBack();
            }
            else
            {
                MessageBox.Show("No entries in back navigation history.");
            }
        }
    }
}
