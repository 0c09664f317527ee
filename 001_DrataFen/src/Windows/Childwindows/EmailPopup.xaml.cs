/*
 * A user control that forwards each of its three button clicks as its own event: attachment only,
 * embedded only, or both. The host subscribes to these events and decides what each choice does.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DrataFen.Windows.Childwindows
{
    /// <summary>
    /// Interaction logic for EmailPopup.xaml
    /// </summary>
    public partial class EmailPopup : UserControl
    {
        public event EventHandler OnlyAttachmentClicked;
        public event EventHandler OnlyAsEmbeddedClicked;
        public event EventHandler AsEmbeddedAndAttachmentClicked;

        public EmailPopup()
        {
            InitializeComponent();
        }

        private void OnlyAttachment_Click(object sender, RoutedEventArgs e)
        {
            // Raised with null EventArgs, so subscribers must not read the args; the
            // null-conditional skips raising when nothing is subscribed.
            OnlyAttachmentClicked?.Invoke(this, null);
        }

        private void OnlyEmbedded_Click(object sender, RoutedEventArgs e)
        {
            OnlyAsEmbeddedClicked?.Invoke(this, null);
        }

        private void EmbeddedAndAttachment_Click(object sender, RoutedEventArgs e)
        {
            AsEmbeddedAndAttachmentClicked?.Invoke(this, null);
        }
    }
}
