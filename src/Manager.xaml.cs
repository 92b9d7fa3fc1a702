/*
 * The main window of the manager. The constructor links the dock panes to their View menu items
 * and opens a Home document tab. The file commands share one piece of state,
 * BackController.Settings.Path. New clears it, Open and Save set it, and Save falls back to Save
 * As while it is empty. Closing asks whether to save, then closes and saves BackController, and
 * Closed disposes both controllers. The remaining handlers open modal dialogs or pass the call to
 * BackController or ViewController.
 */
using System.Windows;
using System.Collections.Generic;
using Microsoft.Win32;
using AvalonDock.Layout;
using System.Windows.Controls;
using System.IO;

namespace DorbeVan.Manager
{
    /// <summary>
    /// Interaction logic for Manager.xaml
    /// </summary>
    public partial class Manager : Window
    {
        #region Private Members
	private const bool _Debug = false;
        #endregion

        #region Public Members
        #endregion

        #region Constructor and Destructor
        /// <summary>
        /// InitializeComponent must run first because CreateView reads the named UX_ elements,
        /// which are only assigned by it; LaunchHome then adds the Home tab to the document pane.
        /// </summary>
        public Manager()
        {            
            InitializeComponent();
            CreateView();
            LaunchHome();

        }
        #endregion

        #region Window Events
        /// <summary>
        /// Clearing the path means the next Save finds no path and goes through Save As instead of
        /// overwriting the previously opened file.
        /// </summary>
        private void NewManager(object sender, RoutedEventArgs e)
        {
            BackController.Settings.Path = null;

            Data data = new Data();
            data.Load();
        }
        private void OpenManager(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Filter = "DorbeVan Manager (*.ieyem)|*.ieyem";
                openFileDialog.FilterIndex = 2;
                openFileDialog.RestoreDirectory = true;

                // The dialog result is not read; FileName stays empty when the user cancels, so
                // the empty check below is what detects a cancel.
                openFileDialog.ShowDialog();

                if (!string.IsNullOrEmpty(openFileDialog.FileName))  
                {
                    OpenManager(openFileDialog.FileName);
                    // The path is recorded only after the read returns; if ReadObject throws,
                    // control jumps to the catch first and the previous path is kept.
                    BackController.Settings.Path = openFileDialog.FileName; 
                }
            }
            catch (System.Exception)
            {
                            }
        }
        /// <summary>
        /// Public entry point that reads a file into a new Data instance; a null or empty path does
        /// nothing, and the recorded path is left for the caller to set.
        /// </summary>
        public void OpenManager(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                Data data = new Data();
                data.ReadObject(path);
            }
        }
        private void SaveManager(object sender, RoutedEventArgs e)
        {
            SaveManager();
        }
        /// <summary>
        /// Chooses the target: with a recorded path the file is written there directly, otherwise
        /// Save As prompts for one.
        /// </summary>
        private void SaveManager()
        {
            if (!string.IsNullOrEmpty(BackController.Settings.Path))
            {
                SaveManager(BackController.Settings.Path);
            }
            else
            {
                SaveAsManager();
            }
        }
        /// <summary>
        /// The path is recorded before writing, so later Save calls reuse it without prompting; a
        /// null or empty path writes nothing.
        /// </summary>
        private void SaveManager(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                BackController.Settings.Path = path;

                Data data = new Data();
                data.WriteObject(path);
            }
        }
        private void SaveAsManager(object sender, RoutedEventArgs e)
        {
            SaveAsManager();
        }
        /// <summary>
        /// Prompts for a file name; on cancel FileName stays empty, so nothing is written and the
        /// recorded path stays as it was.
        /// </summary>
        private void SaveAsManager()
        {
            try
            {
                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog.Filter = "DorbeVan Manager (*.ieyem)|*.ieyem";
                saveFileDialog.Title = "Save DorbeVan File";
                saveFileDialog.ShowDialog();

                if (!string.IsNullOrEmpty(saveFileDialog.FileName))
                {
                    SaveManager(saveFileDialog.FileName);
                }
            }
            catch (System.Exception)
            {                               
            }
        } 
        private void HideManager(object sender, RoutedEventArgs e)
        {
            Hide();
        }
        private void ExitManager(object sender, RoutedEventArgs e)
        {
            ViewController.Exit();
        }
        /// <summary>
        /// The prompt offers only Yes and No, so the close always goes ahead; a Yes with no
        /// recorded path opens the Save As dialog here. WriterClose and Save on BackController run
        /// whatever the answer.
        /// </summary>
        private void ManagerClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Save changes before you close?", "Save", MessageBoxButton.YesNo);

            if (result == MessageBoxResult.Yes)
            {
                SaveManager();
            }

            BackController.WriterClose();
            BackController.Save();
        }
        /// <summary>
        /// Runs after ManagerClosing has finished, so both controllers are disposed only after
        /// BackController has been saved.
        /// </summary>
        private void ManagerClosed(object sender, System.EventArgs e)
        {
            BackController.Dispose();
            ViewController.Dispose();
        }
        #endregion

        #region Custom Methods
        /// <summary>
        /// When a pane is shown or hidden by other means, such as its own close button, these
        /// handlers keep its View menu check mark in step with it.
        /// </summary>
        private void CreateView()
        {
            UX_Explorer.IsVisibleChanged += delegate { UX_View_Exp.IsChecked = UX_Explorer.IsVisible; };
            UX_Log.IsVisibleChanged += delegate { UX_View_Log.IsChecked = UX_Log.IsVisible; };            

            // Each pane is registered under its menu item's Tag string, so the Tags must differ;
            // Dictionary.Add throws on a duplicate key.
            View.Add(UX_View_Exp.Tag.ToString(), UX_Explorer);
            View.Add(UX_View_Log.Tag.ToString(), UX_Log);
        }
        /// <summary>
        /// Each call creates a separate browser document titled Home and adds it as a new tab, so
        /// repeated calls open several Home tabs.
        /// </summary>
        private void LaunchHome()
        {
            DorbeVan.Manager.Doc.DocWebBrowser docWebBrowser = new Doc.DocWebBrowser();
            LayoutDocument layoutDocumentHome = new LayoutDocument();
            layoutDocumentHome.Title = "Home";
            layoutDocumentHome.Content = docWebBrowser;

            docWebBrowser.Go("http://www.vendorhome.example/h/");
            UX_Doc_Parent.Children.Add(layoutDocumentHome);
        }
        private void LaunchHome(object sender, RoutedEventArgs e)
        {
            LaunchHome();
        }
        /// <summary>
        /// Maps a View menu item's Tag string to the pane it toggles; it is filled by CreateView
        /// and read by ViewChecked and ViewUnChecked.
        /// </summary>
        public Dictionary<string, object> View = new Dictionary<string, object>();
        /// <summary>
        /// Looks up the pane by the sender's Tag and shows it; a tag that is not registered, or an
        /// entry that is not a LayoutAnchorable, leaves only the check mark changed.
        /// </summary>
        private void ViewChecked(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            menuItem.IsChecked = true;

            if (View.ContainsKey(menuItem.Tag.ToString()))
            {
                object obj = View[menuItem.Tag.ToString()];

                if (obj is LayoutAnchorable)
                {
                    (obj as LayoutAnchorable).Show();
                }
            }
        }
        /// <summary>
        /// Mirror of ViewChecked: Hide is called only when the pane is currently visible, so
        /// unchecking the item for a pane that is already hidden does nothing more.
        /// </summary>
        private void ViewUnChecked(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            menuItem.IsChecked = false;

            if (View.ContainsKey(menuItem.Tag.ToString()))
            {
                object obj = View[menuItem.Tag.ToString()];

                if (obj is LayoutAnchorable)
                {
                    LayoutAnchorable layoutAnchorable = (obj as LayoutAnchorable);

                    if (layoutAnchorable.IsVisible)
                    {
                        layoutAnchorable.Hide();
                    }
                }
            }
        }
        #endregion

        #region Template Events
        /// <summary>
        /// ShowDialog blocks until the dialog closes; nothing is read back from it here.
        /// </summary>
        private void AddTemplate(object sender, RoutedEventArgs e)
        {
            DorbeVan.Manager.Template.AddTemplate addTemplate = new DorbeVan.Manager.Template.AddTemplate();
            addTemplate.ShowDialog();
        }
        private void AddClient(object sender, RoutedEventArgs e)
        {

        }
        private void AddRemoteDesktop(object sender, RoutedEventArgs e)
        {

        }
        private void AddStream(object sender, RoutedEventArgs e)
        {

        }
        private void AddIPCam(object sender, RoutedEventArgs e)
        {
            Input.AddIPCam addIPCam = new Input.AddIPCam();
            addIPCam.ShowDialog();
        }
        #endregion

        #region Microphone Events
        private void AddMic(object sender, RoutedEventArgs e)
        {
            Input.AddMicrophone addMic = new Input.AddMicrophone();
            addMic.ShowDialog();
        }
        #endregion

        #region ScreenCap Events
        private void AddScreenCapture(object sender, RoutedEventArgs e)
        {
            Input.AddScreenCapture addScreenCapture = new Input.AddScreenCapture();
            addScreenCapture.ShowDialog();
        }
        private void AddWebCam(object sender, RoutedEventArgs e)
        {
            Input.AddWebCam addWebCam = new Input.AddWebCam();
            addWebCam.ShowDialog();
        }
        #endregion

        #region Stream Events
        private void AddVideoFile(object sender, RoutedEventArgs e)
        {
            Input.AddVideoFile addVideoFile = new Input.AddVideoFile();
            addVideoFile.ShowDialog();
        }
        private void AddVideoStream(object sender, RoutedEventArgs e)
        {
            Input.AddVideoStream addVideoStream = new Input.AddVideoStream();
            addVideoStream.ShowDialog();
        }
        private void AddAudioFile(object sender, RoutedEventArgs e)
        {
            Input.AddAudioFile addAudioFile = new Input.AddAudioFile();
            addAudioFile.ShowDialog();
        }
        private void AddAudioStream(object sender, RoutedEventArgs e)
        {
            Input.AddAudioStream addAudioStream = new Input.AddAudioStream();
            addAudioStream.ShowDialog();
        }
        #endregion

        #region X10 Events
        private void AddX10(object sender, RoutedEventArgs e)
        {
            Input.AddX10 addx10 = new Input.AddX10();
            addx10.ShowDialog();
        }
        #endregion

        #region Collective Controls
        /// <summary>
        /// The window only forwards the command, and BackController decides what starting and
        /// stopping everything covers.
        /// </summary>
        private void StartAll(object sender, RoutedEventArgs e)
        {
            BackController.StartAll();
        }
        private void StopAll(object sender, RoutedEventArgs e)
        {
            BackController.StopAll();
        }
        #endregion

        #region Tools
            /// <summary>
            /// The dialog is seeded with the current lock flag and password. Its _Lock and
            /// _Password values are copied back however the dialog was closed, so it must return
            /// the old values if nothing was changed.
            /// </summary>
            private void ProtectFile_Click(object sender, RoutedEventArgs e)
            {
                ProtectFile protect = new ProtectFile(BackController.FileLock, BackController.FilePassword);
                protect.ShowDialog();

                BackController.FileLock = protect._Lock;
                BackController.FilePassword = protect._Password;
            }
        private void Settings(object sender, RoutedEventArgs e)
        {
            ViewController.ShowSettings();
        }
        #endregion

        #region Help
        private void Register(object sender, RoutedEventArgs e)
        {
            RegisterWindow registerWindow = new RegisterWindow();
            registerWindow.ShowDialog();

        }
        private void CheckUpdate(object sender, RoutedEventArgs e)
        {
            ViewController.CheckUpdate();
        }
        private void About(object sender, RoutedEventArgs e)
        {
            ViewController.ShowAbout();
        }
        #endregion
    }
}
