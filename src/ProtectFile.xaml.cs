/*
 * A dialog that edits a file-lock flag and a password, leaving the outcome in the public _Lock and
 * _Password fields once it closes.
 */
#region using

using System;
using System.Windows;

#endregion

namespace DorbeVan.Manager {
    /// <summary>
    ///     Interaction logic for ProtectFile.xaml
    /// </summary>
    public partial class ProtectFile : Window {
        #region Global Members

        public bool _Lock;
        public string _Password;

        #endregion

        #region Init

        public ProtectFile(bool _lock, string pass) {
            InitializeComponent();

            _Lock = _lock;
            _Password = pass;

            Set();
        }

        #endregion

        #region Helper

        /// <summary>
        /// Fills only the lock box and the first password box. The confirmation box stays empty, so
        /// a new password has to be typed into both boxes.
        /// </summary>
        private void Set() {
            UX_Lock.IsChecked = _Lock;
            UX_Pass1.Password = _Password;
        }

        #endregion

        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            Set();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e) {}

        private void PasswordChanged(object sender, RoutedEventArgs e) {
            // _Password changes only when both boxes are non-empty and equal. A mismatch keeps the
            // previous value, which at first is the one passed to the constructor.
            if (!String.IsNullOrEmpty(UX_Pass1.Password) && !String.IsNullOrEmpty(UX_Pass2.Password) &&
                UX_Pass1.Password == UX_Pass2.Password) {
                _Password = UX_Pass1.Password;
                MessageBox.Show("Password Match");
            }
        }

        private void UX_Cancel_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void UX_OK_Click(object sender, RoutedEventArgs e) {
            // With the box checked, the initial password counts even if nothing was retyped, so
            // pressing OK on a dialog opened with a password keeps the file locked. Every unlocked
            // outcome clears _Password to an empty string.
            if (UX_Lock.IsChecked == true && !String.IsNullOrEmpty(_Password)) {
                _Lock = true;
                MessageBox.Show("File will be locked");
            } else if (UX_Lock.IsChecked == true && String.IsNullOrEmpty(_Password)) {
                _Lock = false;
                _Password = "";
                MessageBox.Show("File will NOT be locked, no password");
            } else {
                _Lock = false;
                _Password = "";
                MessageBox.Show("File will NOT be locked");
            }

            Close();
        }

        #endregion
    }
}
