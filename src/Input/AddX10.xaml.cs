/*
 * A WPF dialog that builds an X10 device from a name, a house code plus unit, a protocol choice
 * and a category, then hands it to ViewController.AddDevice. The protocol combo's Tag picks which
 * X10 subclass is created. The two secured kinds also take a security code that must pass
 * RegexUtility.IsNumeric. The window closes only when a device was built and AddDevice returns
 * true; any other outcome shows a message and keeps the form open for another try.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DorbeVan.Manager.Core;
using DorbeVan.Library.Lib1.Utility;

namespace DorbeVan.Manager.Input
{
    /// <summary>
    /// Interaction logic for AddX10.xaml
    /// </summary>
    public partial class AddX10 : Window
    {
        public AddX10()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Name, house and unit must all be present; any protocol failure leaves device null and
        /// falls through to the generic message.
        /// </summary>
        private void ok_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.UX_Name.Text) && !string.IsNullOrEmpty(this.UX_House.Text) && !string.IsNullOrEmpty(this.UX_Unit.Text))
            {
                try
                {
                    string id = this.UX_Name.Text;
                    // The parts are joined with no separator, so house "A" and unit "3" give "A3";
                    // neither part is checked for range or format here.
                    string address = this.UX_House.Text + this.UX_Unit.Text;
                    // With no protocol selected, the as-cast yields null and the Tag access
                    // throws, which the catch turns into "Problem Adding, Retry"; the type combo
                    // read in each case below behaves the same way.
                    string protocol = (this.UX_Protocol.SelectedItem as ComboBoxItem).Tag.ToString();

                    X10 device = null;

                    // The case labels match the combo Tags, not the displayed text; an unmatched
                    // Tag leaves device null.
                    switch(protocol)
                    {
                        case "PLC":
                            // Category is taken from the type combo's Tag and set through an
                            // object initializer after the constructor runs.
                            device = new X10PLC(id, address) { Category = (this.UX_Type.SelectedItem as ComboBoxItem).Tag.ToString() };
                            break;
                        case "RF":
                            device = new X10RF(id, address) { Category = (this.UX_Type.SelectedItem as ComboBoxItem).Tag.ToString() };
                            break;
                        case "SRF":
                            // Secured protocols need a numeric code; without one device stays null,
                            // so a second "Invalid Data" message also appears.
                            if(RegexUtility.IsNumeric(this.UX_Security.Text))
                            {
                                device = new X10SRF(id, address, this.UX_Security.Text) { Category = (this.UX_Type.SelectedItem as ComboBoxItem).Tag.ToString() };
                            }
                            else
                            {
                                MessageBox.Show("Numeric Security Code Needed");
                            }
                            break;
                        case "SHCRF":
                            // Same numeric code rule as the SRF case, with the same pair of
                            // messages when it fails.
                            if(RegexUtility.IsNumeric(this.UX_Security.Text))
                            {
                                device = new X10SHCRF(id, address, this.UX_Security.Text) { Category = (this.UX_Type.SelectedItem as ComboBoxItem).Tag.ToString() };
                            }
                            else
                            {
                                MessageBox.Show("Numeric Security Code Needed");
                            }
                            break;
                    }

                    // The null check short-circuits, so AddDevice is never called without a
                    // device; a false result keeps the form open.
                    if(device != null && ViewController.AddDevice(device, false))
                    {
                        this.Close();
                    }
                    else
                    {
                        MessageBox.Show("Invalid Data, Retry");
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("Problem Adding, Retry");
                }
            }
            else
            {
                MessageBox.Show("Invalid Data, Retry");
            }
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without adding anything.
            this.Close();
        }
    }
}
