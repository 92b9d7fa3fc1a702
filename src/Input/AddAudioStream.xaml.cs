/*
 * Dialog that builds an audio stream from a name, a URL and two combo box choices, and passes it
 * to ViewController.AddAudio. Only the stream kind tagged "MP3" creates an object; any other
 * choice leaves audio null and shows the invalid-data message.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using DorbeVan.Manager.Core;

namespace DorbeVan.Manager.Input {
    public partial class AddAudioStream : Window {
        #region initialization
        public AddAudioStream() {
            this.InitializeComponent();
        }
        #endregion

        private void ok_Click(object sender, RoutedEventArgs e) {
            if (String.IsNullOrEmpty(UX_Name.Text) == false &&
                String.IsNullOrEmpty(UX_URL.Text) == false) {

                try {
                    ComboBoxItem item = UX_Type.SelectedItem as ComboBoxItem;
                    Audio audio = null;

                    // If no stream or type item is selected, the null dereference is caught and
                    // reported as "Problem Adding, Retry".
                    if ((UX_Stream.SelectedItem as ComboBoxItem).Tag.ToString() == "MP3")
                        audio = new MP3Stream(UX_Name.Text, UX_URL.Text, item.Tag.ToString());

                    if (audio != null && ViewController.AddAudio(audio, false))
                        Close();
                    else
                        MessageBox.Show("Invalid Data, Retry");
                }
                catch (Exception) {
                    MessageBox.Show("Problem Adding, Retry");
                }
            }
            else
                MessageBox.Show("Invalid Data, Retry");
        }

        private void cancel_Click(object sender, RoutedEventArgs e) {
            Close();
        }
    }
}
