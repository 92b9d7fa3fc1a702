/*
 * A dialog that adds a microphone input. The constructor lists each capture device that NAudio's
 * WaveIn reports. On OK, the name, device index, sample tag and type tag are combined into a
 * Core.Microphone, which is passed to ViewController.AddAudio. The window closes only when
 * AddAudio accepts it. Otherwise a message is shown and the dialog stays open for another try.
 */
using System;

using System.Windows;
using System.Windows.Controls;

using NAudio.Wave;

using DorbeVan.Library.Crypto;
using DorbeVan.Library.Lib1.Information;
using DorbeVan.Manager;
using DorbeVan.Manager.Core;

namespace DorbeVan.Manager.Input
{
    /// <summary>
    /// Interaction logic for AddMicrophone.xaml
    /// </summary>
    public partial class AddMicrophone : Window
    {

        public AddMicrophone()
        {
            InitializeComponent();

            int deviceCount = WaveIn.DeviceCount;
            // Device numbers run from 0 to DeviceCount - 1. Each number is kept in Tag and later
            // becomes the Microphone's device argument.
            for (int device = 0; device < deviceCount; device++)
            {
                WaveInCapabilities capabilities = WaveIn.GetCapabilities(device);

                ComboBoxItem item = new ComboBoxItem();
                // The text is the product name followed by the channel count, for example "USB Mic
                // 2".
                item.Content = capabilities.ProductName + " " + capabilities.Channels.ToString();
                item.Tag = device;
                UX_Input.Items.Add(item);
            }
        }

        private void ok_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(UX_Name.Text))
            {
                try
                {
                    // If a box has no selection, the as-cast gives null. Reading its Tag then
                    // throws, and the catch below shows the retry message.
                    ComboBoxItem input = UX_Input.SelectedItem as ComboBoxItem;
                    ComboBoxItem sample = UX_Sample.SelectedItem as ComboBoxItem;
                    ComboBoxItem type = UX_Type.SelectedItem as ComboBoxItem;

                    Core.Microphone newAudio = new Core.Microphone(
                        UX_Name.Text,
                        Convert.ToInt32(input.Tag),
                        Convert.ToInt32(sample.Tag),
                        type.Tag.ToString()
                        );

                    // When AddAudio returns false, the message is shown and the window stays open.
                    if (newAudio != null && ViewController.AddAudio(newAudio, false))
                    {
                        Close();
                    }
                    else MessageBox.Show("Invalid Data, Retry");
                }
                catch (Exception e0)
                {
                    MessageBox.Show("Problem Adding, Retry");
                }
            }
            else MessageBox.Show("Invalid Data, Retry");
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
