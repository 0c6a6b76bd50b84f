/*
 * Collects the agent key, storing the text box into the shared MyDataContext before moving forward
 * in the page order or back through navigation history.
 */
using System.Windows;
using System.Windows.Controls;

namespace qua_setting_wiz
{
    /// <summary>
    /// page_agentkey.xaml の相互作用ロジック
    /// </summary>
    public partial class Page_AgentKey : Page
    {
        MyDataContext mydc;

        public Page_AgentKey()
        {
            InitializeComponent();

            mydc = (MyDataContext)Application.Current.Properties["MyDataContext"];
            this.DataContext = mydc;
        }

        private void UpdateMyDataContext()
        {
            // TextBox text is never null, so once this runs an empty box can still make
            // AgentJsonWriter write an empty agentKey.
            mydc.agentkey = textBox.Text;
        }
        private void button_Click(object sender, RoutedEventArgs e)
        {
            UpdateMyDataContext();

            // Null means agentkey is last or absent in the order, and the click then leaves the
            // user on this page.
            Page nextPage = mydc.po.GetNextPage( idstring );

            if (nextPage == null)
            {
                return;
            }
            this.NavigationService.Navigate(nextPage);
        }

        private void backbutton_Click(object sender, RoutedEventArgs e)
        {
            if (this.NavigationService.CanGoBack)
            {
                UpdateMyDataContext();
                this.NavigationService.GoBack();
            }
            else
            {
                MessageBox.Show("No entries in back navigation history.");
            }
        }

        static string idstring = "agentkey";
    }
}
