/*
 * Shows the player size and start-on-open flag from the shared BackController.Settings when the
 * page loads. It copies the edited values back when the page unloads, changing only the in-memory
 * settings object.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorbeVan.Manager
{
    /// <summary>
    /// Interaction logic for SettingDisplay.xaml
    /// </summary>
    public partial class SettingDisplay : Page
    {
        public SettingDisplay()
        {
            InitializeComponent();
        }

        void Set()
        {
            UX_PlayerHeight.Value = BackController.Settings.PlayerHeight;
            UX_PlayerWidth.Value = BackController.Settings.PlayerWidth;
            UX_StartOnOpen.IsChecked = BackController.Settings.StartOnOpen;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Set();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so the cast throws if the box is ever indeterminate.
            // The int casts truncate, so 500.7 becomes 500.
            BackController.Settings.StartOnOpen = (bool)UX_StartOnOpen.IsChecked;
            BackController.Settings.PlayerHeight = (int)UX_PlayerHeight.Value;
            BackController.Settings.PlayerWidth = (int)UX_PlayerWidth.Value;           
        }
    }
}
