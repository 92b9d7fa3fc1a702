/*
 * Dialog window that builds a video stream from a name, a file path and a type choice, then
 * registers it through ViewController.AddVideo. UX_Open_Click fills the path, and the name if it
 * is blank, from a file picker. ok_Click checks the fields and closes the window only when a
 * stream was built and accepted; otherwise it shows a message and stays open for another try.
 */
using System;
using System.IO;

using NAudio.Dsp;
using NAudio.Wave;
using NAudio.CoreAudioApi;

using AForge.Video;
using AForge.Video.FFMPEG;
using AForge.Video.DirectShow;

using System.Windows;
using System.Windows.Controls;

using DorbeVan.Manager.Core;

namespace DorbeVan.Manager.Input
{
    /// <summary>
    /// Interaction logic for AddVideoFile.xaml
    /// </summary>
    public partial class AddVideoFile : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddVideoFile"/> class.
        /// </summary>
        public AddVideoFile()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Okay Button Clicked
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">Event Args</param>
        private void ok_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(UX_Name.Text) &&
                !String.IsNullOrEmpty(UX_File.Text))
            {
                Video stream = null;
                // Only the exact texts "FFmpeg" and "DirectShow" are recognised; any other type
                // text leaves stream null, which leads to the error message below.
                if (UX_Type.Text == "FFmpeg")
                {
                    stream = new FFmpegStream(UX_Name.Text, UX_File.Text);
                }
                else
                    if (UX_Type.Text == "DirectShow")
                {
                    stream = new DirectShowStream(UX_Name.Text, UX_File.Text);
                }
                // Short-circuit evaluation means AddVideo is called only with a non-null stream,
                // and the window closes only when it returns true.
                if ((stream != null) &&
                    ViewController.AddVideo(stream, false))
                {
                    Close();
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
        /// <summary>
        /// Cancel Button Clicked
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">Event Args</param>
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Open Button Clicked
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">Event Args</param>
        private void UX_Open_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from creating or showing the dialog is swallowed, leaving both fields
            // as they were.
            try
            {
                System.Windows.Forms.OpenFileDialog OpenDialog =
                    new System.Windows.Forms.OpenFileDialog();

                OpenDialog.Filter = "Video File (*.*)|*.*";
                OpenDialog.FilterIndex = 2;
                OpenDialog.RestoreDirectory = true;
                OpenDialog.ShowDialog();
                // A cancelled dialog leaves FileName empty, so the fields keep their current
                // values.
                if (!String.IsNullOrEmpty(OpenDialog.FileName))
                {
                    UX_File.Text = OpenDialog.FileName;
                    if (String.IsNullOrEmpty(UX_Name.Text))
                    {
                        // SafeFileName is the name without its folder, so C:\clips\a.mp4 gives
                        // a.mp4; a name the user already typed is kept.
                        UX_Name.Text = OpenDialog.SafeFileName;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
