/*
 * Collects a name and frame delay for a new screen capture, builds a Core.ScreenCapture from them
 * and passes it to ViewController.AddVideo, closing the window only when that call returns true.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorbeVan.Manager.Input
{
    /// <summary>
    /// Interaction logic for AddScreenCapture.xaml
    /// </summary>
    public partial class AddScreenCapture : Window
    {
        public AddScreenCapture()
        {
            InitializeComponent();
        }

        private void ok_Click(object sender, RoutedEventArgs e)
        {
            // A blank name or an unset delay shows the same retry message as a rejected add, and
            // the window stays open.
            if (!string.IsNullOrEmpty(UX_Name.Text) && UX_Delay.Value.HasValue)
            {
                Core.ScreenCapture screenCapture = new Core.ScreenCapture(UX_Name.Text);
                screenCapture.FrameDelay = UX_Delay.Value.Value;

                if (screenCapture != null && ViewController.AddVideo(screenCapture, false) == true)
                    Close();
                else
                    MessageBox.Show("Invalid Data, Retry");
            }
            else
                MessageBox.Show("Invalid Data, Retry");
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
