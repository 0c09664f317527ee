// Stand-in for MahApps.Metro's progress dialog (MahApps.Metro is not served here): ShowProgressAsync opens a small
// owned dialog with a title, a message and a progress bar; its controller updates it from any thread.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public static class DialogManager
    {
        /// <summary>Shows a progress dialog over the window and returns its controller.</summary>
        public static Task<ProgressDialogController> ShowProgressAsync(this MetroWindow window, string title, string message)
        {
            var text = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 10) };
            var bar = new ProgressBar { Height = 16, Minimum = 0, Maximum = 1, IsIndeterminate = true };
            var dialog = new Window
            {
                Owner = window,
                Title = title,
                Width = 420,
                SizeToContent = SizeToContent.Height,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
                Content = new StackPanel { Margin = new Thickness(12), Children = { text, bar } }
            };
            dialog.Show();
            return Task.FromResult(new ProgressDialogController(dialog, text, bar));
        }
    }

    public class ProgressDialogController
    {
        private readonly Window dialog;
        private readonly TextBlock text;
        private readonly ProgressBar bar;

        internal ProgressDialogController(Window dialog, TextBlock text, ProgressBar bar)
        {
            this.dialog = dialog;
            this.text = text;
            this.bar = bar;
        }

        /// <summary>The value at which the progress bar is full.</summary>
        public double Maximum
        {
            set => dialog.Dispatcher.Invoke(() => bar.Maximum = value);
        }

        public void SetProgress(double value) => dialog.Dispatcher.Invoke(() =>
        {
            bar.IsIndeterminate = false;
            bar.Value = value;
        });

        public void SetMessage(string message) => dialog.Dispatcher.Invoke(() => text.Text = message);
    }
}
