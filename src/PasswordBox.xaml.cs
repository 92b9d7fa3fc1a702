/*
 * A dialog that asks for a password under a given title. Password stays "" unless OK is pressed
 * with a non-empty entry, so a caller sees the same "" after Cancel and after OK on an empty box.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DorbeVan.Manager
{
    /// <summary>
    /// Interaction logic for PasswordBox.xaml
    /// </summary>
    public partial class PasswordBox : Window
    {
        public string Password = "";

        public PasswordBox(string title)
        {
            InitializeComponent();

            this.Title = title;

        }

        private void UX_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void UX_OK_Click(object sender, RoutedEventArgs e)
        {
               // An empty entry leaves Password at its previous value, which starts as "".
               if (!String.IsNullOrEmpty(UX_Pass1.Password))
               {
                   Password = UX_Pass1.Password;
               }
               this.Close();
        }

    }
}
