/*
 * Edits one automation step by letting the user pick a service from the plugin registry, one of
 * its commands, a parameter, a follow-up condition and a sort number. Choosing a service calls
 * Select, which refills the command box with that service's commands. The ServiceLogic getter
 * builds an AutoServiceLogic from the boxes when the run box is checked and returns null
 * otherwise. The setter fills the boxes from an existing step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using DorbeVan.Plugin.Manager;

namespace DorbeVan.Manager.Automation
{
	public partial class AutoServiceLogicControl : UserControl
	{
        public AutoServiceLogicControl()
		{
            this.InitializeComponent();

            // Sort starts at zero so the getter has a valid number even if the user never edits
            // it.
            this.UX_Sort.Text = "0";

            List<string> services = PluginController.PMService.Keys.ToList();
            foreach (string service in services) {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = service;
                item.Tag = service;
                this.UX_Sec.Items.Add( item );
            }
            this.UX_Sec.SelectedIndex = 0;

            // Fills the command box for the first listed service, to match the service box's
            // initial selection.
            this.Select( services.First());

            this.UX_SecAction.SelectedIndex = 0;
            this.AddCond("Continue", AutoCond.Continue);
            this.AddCond("Skip Next", AutoCond.SkipNext);
            this.AddCond("Skip Rest", AutoCond.Break);
            this.UX_AutoCond.SelectedIndex = 0;

		}

        /// <summary>
        /// The label is shown to the user, while the enum value sits in Tag so the getter and
        /// setter can cast it back.
        /// </summary>
        private void AddCond(string name, AutoCond cond) {
            ComboBoxItem item = new ComboBoxItem();
            item.Content = name;
            item.Tag = cond;
            this.UX_AutoCond.Items.Add(item);
        }

        /// <summary>
        /// 自動化経路
        /// </summary>
        public AutoServiceLogic ServiceLogic {
            get {
                if (this.UX_Run.IsChecked.Value) {
                    Regex regex = new Regex("^[0-9]+$");
                    int sort;
                    // Only plain digit strings are read: "12" gives 12, while "-3", "1.5" or an
                    // empty box give 0.
                    if (regex.IsMatch(this.UX_Sort.Text)) {
                        sort = Convert.ToInt32(this.UX_Sort.Text);
                    } else {
                        sort = 0;
                    }
                    // A box left with no selection gives a null name or command.
                    string name = (this.UX_Sec.SelectedItem as ComboBoxItem)?.Tag.ToString();
                    // Tag holds the command's value from the service's Commands map, not the
                    // displayed key.
                    string command = (string)(this.UX_SecAction.SelectedItem as ComboBoxItem)?.Tag;
                    string parameter = this.UX_Parameter.Text;
                    AutoCond cond = (AutoCond)(this.UX_AutoCond.SelectedItem as ComboBoxItem).Tag;
                    return new AutoServiceLogic( name, command, parameter, cond, sort);
                } else {
                    return null;
                }
            }
            set {
                // Any step given to the setter is treated as enabled.
                this.UX_Run.IsChecked = true;
                this.UX_Sort.Text = value.Sort.ToString();
                // Items are matched by Tag, so a name with no matching item leaves the box with no
                // selection.
                this.UX_Sec.SelectedItem = this.UX_Sec.Items.Cast<ComboBoxItem>()
                    .Where<ComboBoxItem>( item => item.Tag.ToString() == value.Name).FirstOrDefault();
                // The command lookup searches whatever the command box holds once the service has
                // been chosen.
                this.UX_SecAction.SelectedItem = this.UX_SecAction.Items.Cast<ComboBoxItem>()
                    .Where<ComboBoxItem>(item => (string)item.Tag == value.Command).FirstOrDefault();
                // A null parameter is shown as an empty box.
                this.UX_Parameter.Text = string.IsNullOrEmpty(value.Parameter) ? "" : value.Parameter;
                this.UX_AutoCond.SelectedItem = this.UX_AutoCond.Items.Cast<ComboBoxItem>()
                    .Where<ComboBoxItem>(item => (AutoCond)item.Tag == value.Cond).FirstOrDefault();
            }
        }

        private void UX_Sec_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Selection can be null while items are being cleared or replaced, so nothing is
            // reloaded then.
            if (this.UX_Sec.SelectedItem != null)
                Select( (this.UX_Sec.SelectedItem as ComboBoxItem).Tag.ToString() );
        }

        private void Select(string name) {

            // An unknown name leaves the command box as it was.
            if (PluginController.PMService.ContainsKey(name)) {
                this.UX_SecAction.Items.Clear();

                IPMService service = PluginController.PMService[name];
                Dictionary<string, string> commands = service.Commands;
                // A service with no command map leaves the box empty and unselected.
                if (commands != null) {
                    foreach (KeyValuePair<string, string> command in commands) {
                        ComboBoxItem item = new ComboBoxItem();
                        item.Content = command.Key;
                        item.Tag = command.Value;
                        this.UX_SecAction.Items.Add( item );
                    }
                    UX_SecAction.SelectedIndex = 0;
                }
            }

        }

	}
}
