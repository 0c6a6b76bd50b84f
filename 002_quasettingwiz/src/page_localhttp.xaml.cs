/*
 * Collects the local HTTP auth path setting, either everything or a typed whitelist, and saves it
 * to the shared MyDataContext before moving forward in the order or back in history.
 */
using System.Windows;
using System.Windows.Controls;


namespace qua_setting_wiz
{
    /// <summary>
    /// page_localhttp.xaml の相互作用ロジック
    /// </summary>
    public partial class Page_LocalHttp : Page
    {
        MyDataContext mydc;
        public Page_LocalHttp()
        {
            InitializeComponent();

            mydc = (MyDataContext)Application.Current.Properties["MyDataContext"];
        }

        private void UpdateMyDataContext()
        {
            // The all option stores "*"; otherwise the whitelist text is stored as typed, even
            // when empty.
            if (radioButton_all.IsChecked == true)
            {
                mydc.localhttp_authpath = "*";
            }
            else
            {
                mydc.localhttp_authpath = textBox_whitelist.Text;
            }
        }


        private void backbutton_Click(object sender, RoutedEventArgs e)
        {
            if (this.NavigationService.CanGoBack)
            {
                // Saving before going back keeps the choice in MyDataContext even when the user
                // leaves backwards.
                UpdateMyDataContext();
                this.NavigationService.GoBack();
            }
            else
            {
                MessageBox.Show("No entries in back navigation history.");
            }
        }

        private void nextbutton_Click(object sender, RoutedEventArgs e)
        {
            UpdateMyDataContext();

            // Null, when localhttp is last or absent from the order, leaves the user here.
            Page nextPage = mydc.po.GetNextPage(idstring);

            if (nextPage == null)
            {
                return;
            }
            this.NavigationService.Navigate(nextPage);
        }

        static string idstring = "localhttp";

        private void radioButton_whiletlist_Checked(object sender, RoutedEventArgs e)
        {
            if (radioButton_whiletlist.IsChecked == true)
            {
                textBox_whitelist.IsEnabled = true;
            }
        }

        private void radioButton_all_Checked(object sender, RoutedEventArgs e)
        {
            if (radioButton_all.IsChecked == true)
            {
                // Disabling the box keeps its text, but UpdateMyDataContext ignores it while the
                // all option is checked.
                textBox_whitelist.IsEnabled = false;
            }
        }
    }
}
