/*
 * Shows the version and edition from the shared settings in an about window that closes when its
 * OK button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorbeVan.Manager
{
    /// <summary>
    /// About.xaml 的交互逻辑
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            UX_Version.Content = BackController.Settings.SoftVersion;
            UX_Edition.Content = BackController.Settings.SoftEditionName;
        }

        private void UX_OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
