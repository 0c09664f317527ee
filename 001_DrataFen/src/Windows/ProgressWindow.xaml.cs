/*
 * Places this progress window in the bottom-right corner of the desktop work area when it loads,
 * and calls a native memory-trimming helper as it closes.
 */
using DrataFen.Native;
using System.ComponentModel;
using System.Windows;

namespace DrataFen.Windows
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow
    {
        public ProgressWindow()
        {
            InitializeComponent();

            Closing += ProgressWindow_Closing;
        }

        private void ProgressWindow_Closing(object sender, CancelEventArgs e)
        {
            NativeMethods.TrimMemoryUse();
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Rect workingArea = SystemParameters.WorkArea;
            // WorkArea leaves out the taskbar, so subtracting the window's size from the work
            // area's right and bottom edges puts the window flush in that corner; for example,
            // Right 1920 and Width 400 give Left 1520.
            Left = workingArea.Right - Width;
            Top = workingArea.Bottom - Height;
        }
    }
}
