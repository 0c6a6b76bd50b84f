/*
 * Shows the welcome page, binds it to the shared MyDataContext, and moves to the next page in the
 * order on click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace qua_setting_wiz
{
    /// <summary>
    /// page_welcome.xaml の相互作用ロジック
    /// </summary>
    public partial class Page_Welcome : Page
    {
        MyDataContext mydc;

        public Page_Welcome()
        {
            InitializeComponent();

            mydc = (MyDataContext)Application.Current.Properties["MyDataContext"];

            // https://docs.microsoft.com/ja-jp/dotnet/desktop-wpf/data/data-binding-overview

            this.DataContext = mydc;

        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // Returns null when welcome is the last id or absent from the order, so the button
            // then does nothing.
            Page nextPage = mydc.po.GetNextPage( Page_Welcome.idstring );

            if (nextPage == null)
            {
                return;
            }
            this.NavigationService.Navigate(nextPage);
        }


        public static string idstring = "welcome";
    }
}
