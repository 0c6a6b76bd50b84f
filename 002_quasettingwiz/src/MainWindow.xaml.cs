/*
 * Opens the navigation window on the first page of the wizard order held in the shared
 * MyDataContext.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;


namespace qua_setting_wiz
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : NavigationWindow
    {
        public MainWindow()
        {
            InitializeComponent();

            MyDataContext mydc = (MyDataContext)Application.Current.Properties["MyDataContext"];

            // https://docs.microsoft.com/ja-jp/dotnet/desktop-wpf/app-development/pack-uris-in-wpf
            Uri dest = new Uri(mydc.po.GetFirstPage().GetType().Namespace + ";component/" + mydc.po.GetLClassNameByIDString(mydc.po.GetIDStringByIndex(0)) + ".xaml", UriKind.RelativeOrAbsolute);
            // With welcome first the URI is qua_setting_wiz;component/Page_Welcome.xaml, and the
            // shown page is loaded from it, not taken from GetFirstPage's cached instance.
            NavigationService.Source = dest;

        }
    }
}
