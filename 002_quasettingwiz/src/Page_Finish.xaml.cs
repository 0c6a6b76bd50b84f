/*
 * Final wizard page that saves the wizard's answers and launches the client. Each time it loads,
 * it collects the ordered page identifiers from the shared context's page order. It then passes
 * them and the shared context to a writer that updates a JSON file beside the executable. Its run
 * button starts the client through a service controller and then closes the main window.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;



namespace qua_setting_wiz
{
    /// <summary>
    /// 設定完了ページ
    /// </summary>
    public partial class Page_Finish : Page
    {
        static string idstring = "finish";

        public Page_Finish()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 表示されるたびに、順番にあるページの回答をexeと同じフォルダのagent.jsonに書き込む。
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            MyDataContext mydc = (MyDataContext)Application.Current.Properties["MyDataContext"];
            List<string> pages = new List<string>();
            // Indices are walked from 0 until GetIDStringByIndex returns null, so null marks the
            // end of the order; an order with no pages gives an empty list.
            for (int i = 0; mydc.po.GetIDStringByIndex(i) != null; i++)
            {
                pages.Add(mydc.po.GetIDStringByIndex(i));
            }
            AgentJsonWriter writer = new AgentJsonWriter(pages, System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\agent.json");
            // The target path is read back from the writer, which received it from the
            // executable's folder plus the file name.
            writer.UpdateAgentJson(mydc, writer.strAgentJsonPath);
        }

        /// <summary>
        /// 「クライアント実行」ボタン
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            AgentServiceController asc = new AgentServiceController();
            asc.RunQuaUI();

            //***ウインドウクローズ
            App.Current.MainWindow.Close();
        }


        private void backbutton_Click(object sender, RoutedEventArgs e)
        {
            //メインウインド内での戻る
            if (NavigationService.CanGoBack == true)
            {
                NavigationService.GoBack();
            }
            else
            {
                MessageBox.Show("No entries in back navigation history.");
            }
        }
    }
}
