/*
 * Edits the first five entries of BackController.Settings.AutoProgram through five text boxes. The
 * entries are read when the page loads and written back when it unloads.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorbeVan.Manager
{
    /// <summary>
    /// Interaction logic for SettingAutoProgram.xaml
    /// </summary>
    public partial class SettingAutoProgram : Page
    {
        #region Init

        public SettingAutoProgram()
        {
            InitializeComponent();

        }

        #endregion

        #region Helper

        /// <summary>
        /// Indexes 0 to 4 directly, so AutoProgram must hold at least five entries or loading the
        /// page throws.
        /// </summary>
        private void Set()
        {
            UX_Prog_1.Text = BackController.Settings.AutoProgram[0];
            UX_Prog_2.Text = BackController.Settings.AutoProgram[1];
            UX_Prog_3.Text = BackController.Settings.AutoProgram[2];
            UX_Prog_4.Text = BackController.Settings.AutoProgram[3];
            UX_Prog_5.Text = BackController.Settings.AutoProgram[4];
        }

        #endregion

        #region Events

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Set();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Empty or null text is stored as an empty string, and every slot is written even if
            // unchanged, so after the page is left the settings match the boxes.
            BackController.Settings.AutoProgram[0] = string.IsNullOrEmpty(UX_Prog_1.Text) ? "" : UX_Prog_1.Text;
            BackController.Settings.AutoProgram[1] = string.IsNullOrEmpty(UX_Prog_2.Text) ? "" : UX_Prog_2.Text;
            BackController.Settings.AutoProgram[2] = string.IsNullOrEmpty(UX_Prog_3.Text) ? "" : UX_Prog_3.Text;
            BackController.Settings.AutoProgram[3] = string.IsNullOrEmpty(UX_Prog_4.Text) ? "" : UX_Prog_4.Text;
            BackController.Settings.AutoProgram[4] = string.IsNullOrEmpty(UX_Prog_5.Text) ? "" : UX_Prog_5.Text;
        }

        #endregion
    }
}
