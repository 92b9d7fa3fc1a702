/*
 * A page that shows the CheckUpdate flag from BackController.Settings in a checkbox when it loads
 * and copies the checkbox state back when it unloads.
 */
using DorbeVan.Manager.Core;
using System.Windows;
using System.Windows.Controls;

namespace DorbeVan.Manager
{
    /// <summary>
    /// Interaction logic for SettingMain.xaml
    /// </summary>
    public partial class SettingMain : Page
    {
        public SettingMain()
        {
            InitializeComponent();
        }

        private void Set()
        {
            UX_CheckUpdate.IsChecked = BackController.Settings.CheckUpdate;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Set();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // The value is written back only on unload, so the setting changes when the user
            // leaves this page, not when the box is clicked.
            BackController.Settings.CheckUpdate = UX_CheckUpdate.IsChecked.Value;
        }

    }
}
