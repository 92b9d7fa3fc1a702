/*
 * A WPF dialog that reads a name and URL, builds a VLC video from them and passes it to
 * ViewController.AddVideo, closing only when that call returns true; Cancel closes without adding
 * anything.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DorbeVan.Manager.Core;

namespace DorbeVan.Manager.Input
{
    /// <summary>
    /// Interaction logic for AddVideoStream.xaml
    /// </summary>
    public partial class AddVideoStream : Window
    {
        public AddVideoStream()
        {
            InitializeComponent();
        }
        private void ok_Click(object sender, RoutedEventArgs e)
        {
            // Both fields must be non-empty, though text of only whitespace still passes this
            // check.
            if (!string.IsNullOrEmpty(this.UX_Name.Text) && !string.IsNullOrEmpty(this.UX_URL.Text))
            {
                try
                {
                    // Any exception from building or adding the video is caught below and shown as
                    // a retry message, keeping the dialog open.
                    Video video = new DorbeVan.Manager.Core.VLC(this.UX_Name.Text, this.UX_URL.Text);
                    // On a false result the dialog stays open so the user can edit the fields and
                    // try again.
                    if (video != null && ViewController.AddVideo(video, false))
                    {
                        Close();
                    }
                    else
                    {
                        MessageBox.Show("Invalid Data, Retry");
                    }
                }
                catch (Exception) { MessageBox.Show("Problem Adding, Retry"); }

            }
            else
            {
                MessageBox.Show("Invalid Data, Retry");
            }
        }
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
