using System.Windows;
using System.Windows.Controls;

namespace DorbeVan.Manager.Doc
{
    /// <summary>
    /// Interaction logic for DocWebBrowser.xaml
    /// </summary>
    public partial class DocWebBrowser : UserControl
    {
        /// <summary>
        /// Read only in the Loaded handler, so it must be set before the control loads to take
        /// effect.
        /// </summary>
        public bool Toolbar = true;

        public DocWebBrowser()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Throws UriFormatException for a relative or malformed string.
        /// </summary>
        public void Go(string url)
        {
            UX_WebBrowser.Source = new System.Uri(url);
        }

        #region Doc interface

        public System.Drawing.Bitmap Frame()
        {
            return new System.Drawing.Bitmap(1, 1);
        }

        public System.IntPtr Handle
        {
            get
            {
                return UX_WebBrowser.Handle;
            }
        }

        public void Save()
        {
        }

        #endregion Doc interface

        private System.Threading.Thread saveThread;

        /// <summary>
        /// Opens the typed URL. The first click also starts an endless background thread calling Save every 10 seconds; being
        /// a background thread, it does not keep the process alive.
        /// </summary>
        private void UX_Go_Click(object sender, RoutedEventArgs e)
        {
            Go(UX_URL.Text);

            if (saveThread != null)
                return;

            // Automatically Call Save Function
            saveThread = new System.Threading.Thread(() =>
            {
                while (true)
                {
                    System.Threading.Thread.Sleep(10000);
                    Save();
                }
            });
            saveThread.IsBackground = true;
            saveThread.Start();
        }

        private void UX_Control_Loaded(object sender, RoutedEventArgs e)
        {
            if( Toolbar == true)
            {
                // Leaves 100 pixels for the Go button and margins; at a width of 100 or less the
                // box keeps its 200 default.
                if (UX_Control.ActualWidth > 100)
                {
                    UX_URL.Width = UX_Control.ActualWidth - 100;
                }
            }
            else
            {
                UX_StackPanel.Visibility = Visibility.Collapsed;
                // Zeroing the row height gives the browser the full height, since collapsing the
                // panel alone leaves the fixed 30-pixel row.
                UX_ToolbarRow.Height = new GridLength(0);
            }
        }
    }
}
