// A plain stand-in for the maker's updater, DorbeVan.Update.exe, written from its callers
// (Startup.CheckUpdate and ViewController.CheckUpdate). The maker's update server cannot be had, so
// this never looks for an update: it only tells the user so, unless asked to run silently.
// Arguments: "<product name>" <product number> <installed version> <silent: true|false>.
using System;
using System.Windows.Forms;

namespace DorbeVan.Update
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            string product = args.Length > 0 ? args[0] : "This program";
            // args[1] is the product number the maker's server knows the product by; unused here.
            string version = args.Length > 2 ? args[2] : "unknown";
            bool silent = args.Length > 3 && bool.TryParse(args[3], out bool quiet) && quiet;

            if (silent)
            {
                return 0;
            }

            Application.EnableVisualStyles();
            MessageBox.Show(
                "No update service is reachable, so no update can be looked for.\n\n"
                    + "Installed: " + product + " version " + version + ".",
                product + " Update",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
            return 0;
        }
    }
}
