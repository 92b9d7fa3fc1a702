/*
 * Runs the settings dialog, showing one settings page at a time in a frame chosen by the tag of
 * the selected tree item. OK and Restore both first navigate to a SettingSave page and act only
 * when that page raises Close. OK then saves the current BackController settings, Restore replaces
 * them with a new Setting and saves, and each then closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DorbeVan.Manager
{
    /// <summary>
    /// SettingWin.xaml 的交互逻辑
    /// </summary>
    public partial class SettingWin : Window
    {
        public SettingWin()
        {
            InitializeComponent();

            UX_Frame.Navigate(new SettingMain());
        }

        /// <summary>
        /// A tag other than the six listed leaves the current page shown, and each selection builds
        /// a new page instance.
        /// </summary>
        private void Tree_Selected(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;
            switch (item.Tag.ToString())
            {
                case "Main":
                    UX_Frame.Navigate(new SettingMain());
                    break;
                case "Display":
                    UX_Frame.Navigate(new SettingDisplay());                 
                    break;
                case "Recording":
                    UX_Frame.Navigate(new SettingRecording());
                    break;
                case "Storage":
                    UX_Frame.Navigate(new SettingStorage());
                    break;
                case "Security":
                    UX_Frame.Navigate(new SettingSecurity());
                    break;
                case "AutoProgram":
                    UX_Frame.Navigate(new SettingAutoProgram());
                    break;
            }
        }

        private void UX_OK_Click(object sender, RoutedEventArgs e)
        {
            SettingSave save = new SettingSave();
            // Saving and closing wait for the SettingSave page's Close event, so nothing is saved
            // until that event fires.
            save.Close += delegate(object a, EventArgs b)
            {
                BackController.Save();
                this.Close();
            };
            UX_Frame.Navigate(save);
        }

        private void UX_Restore_Click(object sender, RoutedEventArgs e)
        {
            SettingSave save = new SettingSave();
            save.Close += delegate(object a, EventArgs b)
            {
                // A freshly constructed Setting replaces the shared instance before it is saved.
                BackController.Settings = new Setting();
                BackController.Save();
                this.Close();
            };
            UX_Frame.Navigate(save);
        }

    }
}
