// Stand-in for MahApps.Metro.SimpleChildWindow's ChildWindow (not served here): a dialog shown inside a window
// over a dimming overlay while IsOpen (the window places it, e.g. in a Grid over its content); Close() asks Closing
// first and then hides it.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace MahApps.Metro.SimpleChildWindow
{
    public class ChildWindow : ContentControl
    {
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(ChildWindow),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        static ChildWindow()
        {
            var overlay = new FrameworkElementFactory(typeof(Grid));
            overlay.SetValue(Panel.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)));
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            border.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            border.SetBinding(Border.BackgroundProperty, new Binding(nameof(Background)) { RelativeSource = RelativeSource.TemplatedParent });
            border.SetBinding(Border.BorderBrushProperty, new Binding(nameof(BorderBrush)) { RelativeSource = RelativeSource.TemplatedParent });
            border.SetBinding(Border.BorderThicknessProperty, new Binding(nameof(BorderThickness)) { RelativeSource = RelativeSource.TemplatedParent });
            border.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            overlay.AppendChild(border);
            TemplateProperty.OverrideMetadata(typeof(ChildWindow),
                new FrameworkPropertyMetadata(new ControlTemplate(typeof(ChildWindow)) { VisualTree = overlay }));
            BackgroundProperty.OverrideMetadata(typeof(ChildWindow), new FrameworkPropertyMetadata(SystemColors.WindowBrush));
            VisibilityProperty.OverrideMetadata(typeof(ChildWindow), new FrameworkPropertyMetadata(Visibility.Collapsed));
        }

        /// <summary>Raised by Close(); setting Cancel keeps the child window open.</summary>
        public event EventHandler<CancelEventArgs> Closing;

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        /// <summary>Closes the child window unless a Closing handler cancels.</summary>
        public void Close()
        {
            var args = new CancelEventArgs();
            Closing?.Invoke(this, args);
            if (!args.Cancel)
            {
                IsOpen = false;
            }
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var child = (ChildWindow)d;
            child.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
            if ((bool)e.NewValue)
            {
                child.Focus();
            }
        }
    }
}
