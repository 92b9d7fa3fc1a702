/*
 * Shows the lock flag and current password from the shared BackController.Settings. The lock flag
 * is written back on unload, and the password only when both password boxes agree.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorbeVan.Manager
{
    /// <summary>
    /// Interaction logic for SettingSecurity.xaml
    /// </summary>
    public partial class SettingSecurity : Page
    {
        public SettingSecurity()
        {
            InitializeComponent();
        }

        void Set()
        {
            UX_Lock.IsChecked = BackController.Settings.Lock;
            // Only the first box is filled, so the second must be retyped before any change is
            // accepted.
            UX_Pass1.Password = BackController.Settings.Password;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Set();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            BackController.Settings.Lock = (bool)UX_Lock.IsChecked;
        }

        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Both boxes must be non-empty and identical; for example "abc" and "abd" change
            // nothing and show no message. This handler is the only place the password is written.
            if (!string.IsNullOrEmpty(UX_Pass1.Password) && !string.IsNullOrEmpty(UX_Pass2.Password))
            {
                if (UX_Pass1.Password == UX_Pass2.Password)
                {
                    BackController.Settings.Password = UX_Pass1.Password;
                    MessageBox.Show("Password Match");
                }
            }
        }

    }
}
