// Stand-in for MahApps.Metro (NuGet does not serve it): MetroWindow is a plain WPF Window, and the
// XAML namespace http://metro.mahapps.com/winfx/xaml/controls maps to it.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
