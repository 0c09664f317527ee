// Stand-in for MahApps.Metro's MetroWindow (MahApps.Metro is not served here): a WPF Window whose
// ResizeBorderThickness is passed on to the window's WindowChrome when it has one.
using System.Windows;
using System.Windows.Shell;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty ResizeBorderThicknessProperty =
            DependencyProperty.Register(nameof(ResizeBorderThickness), typeof(Thickness), typeof(MetroWindow),
                new PropertyMetadata(new Thickness(6), OnResizeBorderThicknessChanged));

        static MetroWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MetroWindow), new FrameworkPropertyMetadata(typeof(Window)));
        }

        /// <summary>Width of the edge by which the window is resized.</summary>
        public Thickness ResizeBorderThickness
        {
            get => (Thickness)GetValue(ResizeBorderThicknessProperty);
            set => SetValue(ResizeBorderThicknessProperty, value);
        }

        private static void OnResizeBorderThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowChrome chrome = WindowChrome.GetWindowChrome(d as Window);
            if (chrome != null)
            {
                chrome.ResizeBorderThickness = (Thickness)e.NewValue;
            }
        }
    }
}
