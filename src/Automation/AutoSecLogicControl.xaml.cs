/*
 * Edits one AutoSecLogic through combo boxes and text fields. The constructor lists every key of
 * BackController.ManMedia as a source, then loads the first source's commands through Select. It
 * also fills the condition box with three AutoCond choices. The SecLogic getter turns the controls
 * into a new AutoSecLogic only while the Run box is checked, and the setter copies a logic back
 * into the controls. Choosing a different source rebuilds the action list from that source's
 * commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using DorbeVan.Library.Lib1.Collections;
using DorbeVan.Manager.Core;

namespace DorbeVan.Manager.Automation
{
    /// <summary>
    /// Interaction logic for AutoSecLogicControl.xaml
    /// </summary>
    public partial class AutoSecLogicControl : UserControl
    {
        public AutoSecLogicControl()
        {
            InitializeComponent();

            UX_Sort.Text = "0";
            
            List<string> sources = BackController.ManMedia.Keys.ToList();

            ComboBoxItem item;
            foreach (string source in sources)
            {
                item = new ComboBoxItem();
                item.Content = source;
                item.Tag = source;
                UX_Sec.Items.Add(item);
            }
            UX_Sec.SelectedIndex = 0;
            // First() throws on an empty list, so ManMedia must hold at least one key.
            Select(sources.First());

            UX_SecAction.SelectedIndex = 0;

            this.AddCond("Continue", AutoCond.Continue);
            this.AddCond("Skip Next", AutoCond.SkipNext);
            this.AddCond("Skip Rest", AutoCond.Break);

            UX_AutoCond.SelectedIndex = 0;
        }

        /// <summary>
        /// The display text is in Content and the AutoCond value is in Tag, which the getter and
        /// setter read back.
        /// </summary>
        private void AddCond(string name, AutoCond cond)
        {
            ComboBoxItem item = new ComboBoxItem();
            item.Content = name;
            item.Tag = cond;
            UX_AutoCond.Items.Add(item);
        }

        public AutoSecLogic SecLogic
        {
            get
            {
                if (UX_Run.IsChecked.Value)
                {
                    Regex r = new Regex("^[0-9]+$");
                    int sort = 0;
                    // Only unsigned digit strings are parsed. For example, "12" gives 12, while
                    // "-3", "1.5" or an empty box give 0.
                    if (r.IsMatch(UX_Sort.Text)) sort = Convert.ToInt32(UX_Sort.Text);

                    // A box left with no selection gives a null name or command.
                    string name = (UX_Sec.SelectedItem as ComboBoxItem)?.Tag.ToString();
                    // This is the Tag, which holds the command value from the source's Commands
                    // dictionary, not the key that is shown.
                    string cmd = (string)(UX_SecAction.SelectedItem as ComboBoxItem)?.Tag;
                    string parameter = UX_Parameter.Text;
                    AutoCond cond = (AutoCond)(UX_AutoCond.SelectedItem as ComboBoxItem).Tag;
                    return new AutoSecLogic(name, cmd, parameter, cond, sort);
                }
                return null;

            }
            set
            {
                UX_Run.IsChecked = true;
                UX_Sort.Text = value.Sort.ToString();
                // Items are matched by Tag. If no item matches, FirstOrDefault returns null and
                // the box is left with no selection.
                UX_Sec.SelectedItem = UX_Sec.Items.Cast<ComboBoxItem>().Where(item => item.Tag.ToString() == value.Name).FirstOrDefault();
                UX_SecAction.SelectedItem = UX_SecAction.Items.Cast<ComboBoxItem>().Where(item => (string)item.Tag == value.Command).FirstOrDefault();
                // A null parameter shows as an empty box.
                UX_Parameter.Text = String.IsNullOrEmpty(value.Parameter) ? "" : value.Parameter;
                UX_AutoCond.SelectedItem = UX_AutoCond.Items.Cast<ComboBoxItem>().Where(item => (AutoCond)item.Tag == value.Cond).FirstOrDefault();
            }
        }


        private void UX_Sec_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (UX_Sec.SelectedItem != null)
                Select((UX_Sec.SelectedItem as ComboBoxItem).Tag.ToString());
        }

        /// <summary>
        /// The action list is rebuilt only for a known source whose MediaItem implements
        /// ISecondary. For any other source the current list stays as it is.
        /// </summary>
        private void Select(string name)
        {
            if (BackController.ManMedia.ContainsKey(name) &&
                BackController.ManMedia[name].MediaItem is ISecondary)
            {
                UX_SecAction.Items.Clear();
                ISecondary iSecondary = BackController.ManMedia[name].MediaItem as ISecondary;
                Dictionary<string, string> commands = iSecondary.Commands;
                // If Commands is null, the list stays empty after the Clear above.
                if (commands != null)
                {
                    ComboBoxItem item;
                    foreach (KeyValuePair<string, string> command in commands)
                    {
                        item = new ComboBoxItem();
                        item.Content = command.Key;
                        // Content shows the dictionary key, and Tag keeps the value that the
                        // SecLogic getter returns as the command.
                        item.Tag = command.Value;
                        UX_SecAction.Items.Add(item);
                    }
                    UX_SecAction.SelectedIndex = 0;
                }
            }
        }

    }
}
