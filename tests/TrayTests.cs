/*
 * Shows a Tray and calls Application.Exit with no message loop running, expecting the tray to be
 * disposed at once.
 */
using System.Windows.Forms;
using Xunit;

namespace DorbeVan.Manager.Tests
{
    public class TrayTests
    {
        [Fact]
        public void TheTrayClosesWhenTheApplicationExits()
        {
            var tray = new Tray();
            tray.Show();
            Application.Exit();
            Assert.True(tray.IsDisposed);
        }
    }
}
