using System;
using System.Drawing;
using System.Windows.Forms;

namespace DrataFen.Windows
{
    /// <summary>
    /// The program's notification-area icons: TrayIcon stays while the program runs (double-click
    /// or Open shows the main window, Exit ends the program); BalloonIcon appears only to show a
    /// balloon message.
    /// </summary>
    public class TrayIconHolder : IDisposable
    {
        public NotifyIcon TrayIcon { get; }
        public NotifyIcon BalloonIcon { get; }

        public TrayIconHolder()
        {
            TrayIcon = new NotifyIcon { Icon = SystemIcons.Application, Text = "DrataFen", Visible = true };
            TrayIcon.DoubleClick += (s, e) => App.MainScreen.ShowFromTray();
            TrayIcon.ContextMenuStrip = new ContextMenuStrip();
            TrayIcon.ContextMenuStrip.Items.Add("Open", null, (s, e) => App.MainScreen.ShowFromTray());
            TrayIcon.ContextMenuStrip.Items.Add("Exit", null, (s, e) =>
            {
                App.MainScreen.shouldClose = true;
                System.Windows.Application.Current.Shutdown();
            });

            BalloonIcon = new NotifyIcon { Icon = SystemIcons.Information, Text = "DrataFen" };
            BalloonIcon.BalloonTipClicked += (s, e) => App.MainScreen.ShowFromTray();
            BalloonIcon.BalloonTipClosed += (s, e) => BalloonIcon.Visible = false;
        }

        public void ShowBalloon(string title, string text)
        {
            BalloonIcon.Visible = true;
            BalloonIcon.ShowBalloonTip(5000, title, text, ToolTipIcon.Info);
        }

        /// <summary>
        /// Takes both icons out of the notification area.
        /// </summary>
        public void Dispose()
        {
            TrayIcon.Dispose();
            BalloonIcon.Dispose();
        }
    }
}
