/*
 * Dialog that lists the DirectShow video input devices found by AForge and registers the chosen
 * one as a named webcam video with ViewController.
 */
using AForge.Video.DirectShow;
using System.Windows;
using System.Windows.Controls;

namespace DorbeVan.Manager.Input
{
    /// <summary>
    /// Interaction logic for AddWebCam.xaml
    /// </summary>
    public partial class AddWebCam : Window
    {
        public AddWebCam()
        {
            InitializeComponent();
            FilterInfoCollection devices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
            if (devices.Count > 0)
            {
                for (int i = 0; i < devices.Count; i++)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = (i + 1) + ": " + devices[i].Name;
                    // Tag keeps the zero-based device index while the label shows it one-based,
                    // e.g. the first device reads "1: name" with Tag 0.
                    item.Tag = i;
                    UX_Device.Items.Add(item);
                }
            }
            else
            {
                // The device list stays empty, so pressing OK can only show the retry message.
                MessageBox.Show("No WebCam device is available");
            }
        }
        private void ok_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(UX_Name.Text))
            {
                Core.Video video = null;
                if (UX_Device.SelectedItem!= null)
                {
                    int device = (int)(UX_Device.SelectedItem as ComboBoxItem).Tag;
                    video = new Core.WebCam(UX_Name.Text, device);
                }
                // Closes only when a device was picked and AddVideo accepts it (passed false);
                // otherwise the dialog stays open for another try.
                if (video != null && ViewController.AddVideo(video, false))
                {
                    Close();
                    return;
                }
                MessageBox.Show("Invalid Data, Retry");
                return;
            }
            MessageBox.Show("Invalid Data, Retry");
        }
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
