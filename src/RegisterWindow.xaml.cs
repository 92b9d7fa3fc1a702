/*
 * Takes a license key typed by the user and passes it to LicenseManager for either activation or
 * validation, reporting each outcome in a message box. A success from either button sets a shared
 * flag, and when the window unloads that flag decides whether the user is told to restart.
 */
using DorbeVan.License;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorbeVan.Manager
{
    /// <summary>
    /// Interaction logic for RegisterWindow.xaml
    /// </summary>
    public partial class RegisterWindow : Window
    {
        /// <summary>
        /// Set by either successful button and never cleared, so a later failed attempt still
        /// leaves it true.
        /// </summary>
        bool _Activated = false;

        public RegisterWindow()
        {
            InitializeComponent();
        }

        private void UX_Activate_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(UX_License.Text))
            {
                if (LicenseManager.Activate(UX_License.Text))
                {
                    _Activated = true;
                    MessageBox.Show("License Activated");
                }
                else
                {
                    MessageBox.Show("Could not Activate License");
                }
            }
            else
            {
                MessageBox.Show("Please Enter License Key");
            }
        }

        private void UX_Validate_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(UX_License.Text))
            {
                if (LicenseManager.Validate(UX_License.Text))
                {
                    _Activated = true;
                    MessageBox.Show("License Validated");
                }
                else
                {
                    MessageBox.Show("Could not Validate License");
                }
            }
            else
            {
                MessageBox.Show("Please Enter License Key");
            }
        }

        private void UX_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The notice is tied to unloading rather than to each success, so several successful
        /// clicks lead to one restart prompt.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_Activated)
            {
                MessageBox.Show("Restart program to activate features");
            }
        }
    }
}
