/*
 * Raises Close as soon as the page has loaded, passing the page and the load arguments, and does
 * nothing when no handler is attached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DorbeVan.Plugin.Manager;

namespace DorbeVan.Manager
{
    public partial class SettingSave : Page
    {
        public event System.EventHandler Close;

        public SettingSave()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e) 
        {
            if (Close != null)
                this.Close(this, e);
        }
    }
}
