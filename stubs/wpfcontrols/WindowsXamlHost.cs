// Stand-in for Microsoft.Toolkit.Wpf.UI.XamlHost.WindowsXamlHost, which hosts a UWP (XAML Islands)
// element inside WPF and is not served as a package. This is a plain WPF element that holds its
// Child without showing it: there is no XAML Islands host here.
using System.Windows;

namespace Microsoft.Toolkit.Wpf.UI.XamlHost
{
    public class WindowsXamlHost : FrameworkElement
    {
        /// <summary>The hosted UWP element.</summary>
        public global::Windows.UI.Xaml.UIElement Child { get; set; }
    }
}
