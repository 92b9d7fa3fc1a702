/*
 * A WPF dialog that collects a display name, a file path and a type, builds an AudioFile from them
 * and passes it to ViewController.AddAudio. The window closes only when that call reports success.
 * The browse button fills the path from a file picker and, when the name box is blank, also fills
 * the name from the picked file. Bad input shows a message and leaves the window open so the user
 * can retry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Threading;
using DorbeVan.Manager.Core;

namespace DorbeVan.Manager.Input
{
    /// <summary>
    /// Interaction logic for AddAudioFile.xaml
    /// </summary>
    public partial class AddAudioFile : Window
    {
        public AddAudioFile()
        {
            this.InitializeComponent();
        }

        private void ok_Click(object sender, RoutedEventArgs e)
        {
            // Both boxes must be non-empty; whitespace-only text still passes this check.
            if (!string.IsNullOrEmpty(this.UX_Name.Text) && !string.IsNullOrEmpty(this.UX_File.Text))
            {
                try
                {
                    // With no type selected, item is null and item.Tag throws, which the catch
                    // reports as "Problem Adding, Retry".
                    ComboBoxItem item = this.UX_Type.SelectedItem as ComboBoxItem;

                    AudioFile audio = new AudioFile(this.UX_Name.Text, this.UX_File.Text, item.Tag.ToString());

                    // A false return from AddAudio keeps the window open with the retry message.
                    if (audio != null && ViewController.AddAudio(audio, false))
                    {
                        this.Close();
                    }
                    else
                    {
                        MessageBox.Show("Invalid Data, Retry");
                    }
                }
                catch(Exception)
                {
                    MessageBox.Show("Problem Adding, Retry");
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

        private void UX_Open_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Select New File
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();

                // FilterIndex is one-based, so 1 preselects the MP3 entry; the last entry accepts
                // any extension.
                dlg.Filter = "MP3 (*.mp3)|*.mp3|Aiff (*.aiff)|*.aiff|Wav (*.wav)|*.wav|Audio File (*.*)|*.*";
                dlg.FilterIndex = 1;
                dlg.RestoreDirectory = true;

                dlg.ShowDialog();

                // The dialog result is not read; a cancelled dialog leaves FileName empty, so
                // neither box changes.
                if(!string.IsNullOrEmpty(dlg.FileName))
                {
                    this.UX_File.Text = dlg.FileName;

                    if(string.IsNullOrEmpty(this.UX_Name.Text))
                    {
                        // SafeFileName keeps the extension but drops the folder, e.g.
                        // "C:\Music\song.mp3" gives the name "song.mp3".
                        this.UX_Name.Text = dlg.SafeFileName;
                    }
                }
            }
            catch(Exception)
            {
            }
        }
    }
}
