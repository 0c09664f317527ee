// Stand-in for Telerik's StyleManager and themes (Telerik UI for WPF is not served here). The stand-in controls
// use the plain WPF look, so a theme set on an element is kept as an attached value and changes nothing.
using System.Windows;

namespace Telerik.Windows.Controls
{
    public class Theme
    {
    }

    public class Windows8Theme : Theme
    {
    }

    public static class StyleManager
    {
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.RegisterAttached("Theme", typeof(Theme), typeof(StyleManager), new PropertyMetadata(null));

        public static void SetTheme(DependencyObject element, Theme theme) => element.SetValue(ThemeProperty, theme);
    }
}
