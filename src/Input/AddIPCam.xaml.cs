/*
 * Dialog that reads a camera name, URL and type, builds the matching Video object and registers it
 * with ViewController.AddVideo, closing only when registration succeeds.
 */
using System.Windows;
using System.Windows.Controls;
using DorbeVan.Manager.Core;

namespace DorbeVan.Manager.Input
{
    /// <summary>
    /// Interaction logic for AddIPCam.xaml
    /// </summary>
    public partial class AddIPCam : Window
    {
        public AddIPCam()
        {
            InitializeComponent();
        }

        private void ok_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(UX_Name.Text) && !string.IsNullOrEmpty(UX_URL.Text))
            {
                Video cam = null;
                // Only the exact type texts MJPEG and JPEG create a camera; any other type leaves
                // cam null and leads to the error message.
                if (UX_Type.Text == "MJPEG")
                {
                    cam = new MJPEGCam(UX_Name.Text, UX_URL.Text);
                }
                else if (UX_Type.Text == "JPEG")
                {
                    cam = new JPEGCam(UX_Name.Text, UX_URL.Text);
                }
                // On failure the dialog stays open, so the user can correct the fields and retry.
                if (cam != null && ViewController.AddVideo(cam, false))
                {
                    this.Close();
                }
                else
                {
                    MessageBox.Show("Invalid Data, Retry");
                }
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
