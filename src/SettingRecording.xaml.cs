/*
 * Settings page for recording: on load it copies values from BackController.Settings into its
 * controls, and on unload writes them back and resets TickController's writer with the max record
 * minutes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DorbeVan.Manager
{
    /// <summary>
    /// Interaction logic for SettingRecording.xaml
    /// </summary>
    public partial class SettingRecording : Page
    {
        public SettingRecording()
        {
            InitializeComponent();
        }
        void Set()
        {
            UX_MaxRecordFile.Value = BackController.Settings.RecordMaxMinute;
            UX_Record_Log.IsChecked = BackController.Settings.RecordLog;
            // Image format is matched by displayed text and codec by Tag text, e.g. RecordCodec 3
            // selects the item tagged "3"; no match leaves nothing selected.
            UX_Image_Format.SelectedItem = UX_Image_Format.Items.Cast<ComboBoxItem>().Where(item=>item.Content.ToString() == BackController.Settings.RecordImageFormat).FirstOrDefault();
            UX_Video_Codec.SelectedItem = UX_Video_Codec.Items.Cast<ComboBoxItem>().Where(item => item.Tag.ToString() == BackController.Settings.RecordCodec.ToString()).FirstOrDefault();
            UX_Video_FPS.Value = BackController.Settings.RecordVideoFPS;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Set();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Needs a value in each numeric box, the checkbox set and a selection in both combo
            // boxes, since a null here throws.
            BackController.Settings.RecordMaxMinute = UX_MaxRecordFile.Value.Value;
            BackController.Settings.RecordLog = UX_Record_Log.IsChecked.Value;

            BackController.Settings.RecordImageFormat = (UX_Image_Format.SelectedItem as ComboBoxItem).Content.ToString();

            BackController.Settings.RecordCodec = Convert.ToInt32((UX_Video_Codec.SelectedItem as ComboBoxItem).Tag.ToString());
            BackController.Settings.RecordVideoFPS = UX_Video_FPS.Value.Value;

            TickController.SetWriter(BackController.Settings.RecordMaxMinute);
        }
    }
}
