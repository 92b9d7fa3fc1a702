/*
 * Loading this page replaces BackController.Settings with a new Setting, discarding all current
 * values without asking for confirmation.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorbeVan.Manager {
    /// <summary>
    ///     Interaction logic for SettingDefault.xaml
    /// </summary>
    public partial class SettingDefault : Page {
        #region Init

        public SettingDefault() {
            InitializeComponent();
        }

        #endregion

        #region Events

        private void Page_Loaded(object sender, RoutedEventArgs e) {
            BackController.Settings = new Setting();
        }

        #endregion
    }
}
