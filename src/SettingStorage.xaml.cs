/*
 * Edits BackController.Settings.OutputFolder through a text box, with a folder browser to fill it.
 * The value is read on page load and written back on every unload, empty text included.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace DorbeVan.Manager
{
    /// <summary>
    /// Interaction logic for SettingStorage.xaml
    /// </summary>
    public partial class SettingStorage : Page
    {
        #region Init

        public SettingStorage()
        {
            InitializeComponent();
        }

        #endregion

        #region Helper

        void Set()
        {
            UX_File.Text = BackController.Settings.OutputFolder;
        }

        #endregion

        #region Events

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Set();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            BackController.Settings.OutputFolder = UX_File.Text;
        }

        private void UX_File_Open_Click(object sender, RoutedEventArgs e)
        {
            try 
            {
                var fb = new FolderBrowserDialog();
                // The dialog result is ignored. An empty SelectedPath, as when nothing is chosen,
                // leaves the text unchanged, and any exception is swallowed.
                fb.ShowDialog();

                var path = fb.SelectedPath;
                if (!String.IsNullOrEmpty(path)) 
                {
                    UX_File.Text = path;
                }
            } 
            catch (Exception) {}     
        }

        #endregion
    }
}
