/*
 * Entry point of the manager. It loads settings, initializes the back and view controllers, and
 * applies the edition from a stored license when one verifies, then starts the external updater if
 * settings ask for it. Once ViewController.Unlock succeeds, it passes the first command-line
 * argument to the manager and runs the WPF application on the manager window.
 */
using System;
using System.Windows;
using System.Reflection;

using System.Diagnostics;
using System.IO;
using DorbeVan.License;

namespace DorbeVan.Manager
{
    static class Startup
    {
        private const Boolean _Debug = false;

        /// <summary>
        /// WPF windows and the Application object must run on a single-threaded apartment thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Initialize();

            #region License

            if (License.LicenseManager.Verify(BackController.Settings.SoftwareId))
            {
                License.License lic_read = License.LicenseManager.ReadLicense(BackController.Settings.SoftwareId);

                if (lic_read != null)
                {
                    // The edition is applied only when the license's FileVersion is greater than
                    // the settings' FileVersion and the current time is not past Expire. For
                    // example, FileVersion 2.0 against 1.5, with Expire still ahead, passes.
                    Boolean licversion = lic_read.FileVersion > BackController.Settings.FileVersion;

                    DateTime now = DateTime.UtcNow;

                    Boolean licexpire = now.CompareTo(lic_read.Expire) <= 0;

                    if (licversion && licexpire)
                    {
                        // Once the Validate time has passed, the key is sent to
                        // LicenseManager.Validate; the edition is set in either case.
                        Boolean licvalidate = DateTime.UtcNow.CompareTo(lic_read.Validate) > 0;
                        if (licvalidate)
                        {
                            License.LicenseManager.Validate(lic_read.LicenseKey);
                        }

                        BackController.Settings.SoftEdition = lic_read.SoftEdition;
                    }
                }
            }

            #endregion

            if (BackController.Settings.CheckUpdate)
                CheckUpdate();

            if (ViewController.Unlock())
            {
                // The first argument, when present and non-empty, is passed to OpenManager before
                // the message loop starts.
                if (args != null && args.Length > 0 && !String.IsNullOrEmpty(args[0]))
                {
                    ViewController._Manager.OpenManager(args[0]);
                }

                RunTray();
            }
        }

        private static void Initialize()
        {
            // Settings load first because Main reads SoftwareId, FileVersion and CheckUpdate from
            // them after Initialize returns.
            BackController.Settings = new Setting().Load();

            BackController.Initialize();
            ViewController.Initialize();
        }

        static void RunTray()
        {
            Application app = new Application();
            // Run blocks until the application shuts down, with _Manager as its main window.
            app.Run(ViewController._Manager);
        }

        #region Updater

        public static void CheckUpdate()
        {
            try
            {
                // The updater is started from the folder of the running assembly with the current
                // FileVersion among its arguments. Any failure to start it, such as a missing
                // file, is swallowed so that startup continues.
                String _dll_Location = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
                Process.Start(new ProcessStartInfo { FileName = _dll_Location + "\\DorbeVan.Update.exe"
                    , Arguments = "\"Intelligent Eye Manager\" 11 " + BackController.Settings.FileVersion.ToString() + " true"
                , WindowStyle = ProcessWindowStyle.Hidden});

            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
