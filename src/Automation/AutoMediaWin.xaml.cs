/*
 * Edits the automation settings of one media item in a dialog. The constructor copies the item's
 * AutoBlock and Schedule from BackController.ManMedia, looked up by item name, into the UX_Plugin
 * and UX_Schedule controls. OK writes the controls' values back through Save before closing.
 * Cancel closes without writing, so any edits made in the controls are dropped.
 */
#region using

using System.Windows;
using DorbeVan.Manager.Core;

#endregion

namespace DorbeVan.Manager.Automation {
    /// <summary>
    ///     Interaction logic for AutoMediaWin.xaml
    /// </summary>
    public partial class AutoMediaWin : Window {
        #region Global Members

        /// <summary>
        /// The item being edited; its Name is the key into BackController.ManMedia for both loading
        /// and saving.
        /// </summary>
        public MediaItem _Item;

        #endregion

        #region Init

        public AutoMediaWin(MediaItem item) {
            InitializeComponent();

            _Item = item;
            UX_Plugin._Item = _Item;

            if (BackController.ManMedia.ContainsKey(item.Name)) {
                var media = BackController.ManMedia[item.Name];

                if (media.AutoBlock != null) {
                    UX_Plugin.Block = media.AutoBlock;
                } else {
                    UX_Plugin.Block = null;
                }

                if (media.Schedule != null) {
                    UX_Schedule._Schedule = media.Schedule;
                } else {
                    UX_Schedule._Schedule = null;
                }
            } else {
                // An item with no ManMedia entry starts with both controls cleared.
                UX_Plugin.Block = null;
                UX_Schedule._Schedule = null;
            }
        }

        #endregion

        #region Helper

        public void Save() {
            var auto = UX_Plugin.Block;
            var sched = UX_Schedule._Schedule;

            if (BackController.ManMedia.ContainsKey(_Item.Name)) {
                BackController.ManMedia[_Item.Name].AutoBlock = auto;
                BackController.ManMedia[_Item.Name].Schedule = sched;
            }
        }

        #endregion

        #region Events

        private void UX_OK_Click(object sender, RoutedEventArgs e) {
            Save();

            Close();
        }

        private void UX_Cancel_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        #endregion
    }
}
