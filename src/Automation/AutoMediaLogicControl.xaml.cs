/*
 * Builds one row of an automation step editor for a video or audio media item and converts it to
 * and from an AutoMediaLogic. The constructor fills the media list from the matching plugin
 * dictionary, using each key as both label and tag. It also fills the action and follow-up lists,
 * giving each entry an enum value as its tag. Reading MediaLogic turns the selected tags back into
 * values. Setting MediaLogic selects entries by comparing those tags, so it can only find matches
 * after the constructor has filled the lists. The two success check boxes clear each other so they
 * work as a yes/no pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace DorbeVan.Manager.Automation
{
    /// <summary>
    /// 创建变量 Run 第几步，文件名，成功，动作，附加，后续
    /// </summary>
    public partial class AutoMediaLogicControl : UserControl
    {
        public AutoMediaLogicControl(Core.MediaItem item)
        {
            InitializeComponent();
            // Only Core.Video and Core.Audio fill the lists; any other item leaves every list
            // empty.
            if (item is Core.Video)
            {
                UX_Sort.Text = "0";
                foreach (KeyValuePair<string, Plugin.Manager.IPMVideo> plugin in PluginController.PMVideo)
                {
                    ComboBoxItem cbi = new ComboBoxItem();
                    cbi.Content = plugin.Key;
                    cbi.Tag = plugin.Key;
                    UX_Media.Items.Add(cbi);
                }
                UX_Media.SelectedIndex = 0;

                // The success answer defaults to No.
                UX_SuccessNo.IsChecked = true;

                // Each tag holds the enum value itself, which the MediaLogic getter casts back and
                // the setter compares against.
                AddAction("None", AutoAction.None);
                AddAction("Start Record Video Source", AutoAction.StartRecordVideoSource);
                AddAction("Start Record Video Output", AutoAction.StartRecordVideoOutput);
                AddAction("Stop Record Video Source", AutoAction.StopRecordVideoSource);
                AddAction("Stop Record Video Output", AutoAction.StopRecordVideoOutput);
                UX_AutoAction.SelectedIndex = 0;

                // Video and audio rows get the same four follow-up choices.
                AddCond("Continue", AutoCond.Continue);
                AddCond("Skip Next", AutoCond.SkipNext);
                AddCond("Do next on success:Y/N", AutoCond.DoNextConditional);
                AddCond("Skip Rest", AutoCond.Break);
                UX_AutoCond.SelectedIndex = 0;

            }
            else if (item is Core.Audio)
            {
                // The audio branch mirrors the video one but reads PMAudio and offers the audio
                // recording actions.
                UX_Sort.Text = "0";
                foreach (KeyValuePair<string, Plugin.Manager.IPMAudio> plugin in PluginController.PMAudio)
                {
                    ComboBoxItem cbi = new ComboBoxItem();
                    cbi.Content = plugin.Key;
                    cbi.Tag = plugin.Key;
                    UX_Media.Items.Add(cbi);
                }
                UX_Media.SelectedIndex = 0;

                UX_SuccessNo.IsChecked = true;

                AddAction("None", AutoAction.None);
                AddAction("Start Record Audio Source", AutoAction.StartRecordAudioSource);
                AddAction("Start Record Audio Output", AutoAction.StartRecordAudioOutput);
                AddAction("Stop Record Audio Source", AutoAction.StopRecordAudioSource);
                AddAction("Stop Record Audio Output", AutoAction.StopRecordAudioOutput);
                UX_AutoAction.SelectedIndex = 0;

                AddCond("Continue", AutoCond.Continue);
                AddCond("Skip Next", AutoCond.SkipNext);
                AddCond("Do next on success:Y/N", AutoCond.DoNextConditional);
                AddCond("Skip Rest", AutoCond.Break);
                UX_AutoCond.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The combo entry shows the given text and keeps the action enum as its tag.
        /// </summary>
        private void AddAction(string name, AutoAction action)
        {
            ComboBoxItem cbi = new ComboBoxItem();
            cbi.Content = name;
            cbi.Tag = action;
            UX_AutoAction.Items.Add(cbi);
        }

        private void AddCond(string name, AutoCond cond)
        {
            ComboBoxItem cbi = new ComboBoxItem();
            cbi.Content = name;
            cbi.Tag = cond;
            UX_AutoCond.Items.Add(cbi);
        }

        /// <summary>
        /// Returns null while the Run box is unchecked, so the row yields no step; otherwise each
        /// control is read into a new AutoMediaLogic.
        /// </summary>
        public AutoMediaLogic MediaLogic
        {
            get
            {
                if ((bool)UX_Run.IsChecked)
                {
                    // Sort must be made only of digits; anything else, including an empty box,
                    // becomes 0. For example "12" gives 12, while "-3" or "1a" gives 0.
                    Regex re = new Regex("^[0-9]+$");
                    int sort;
                    if (re.IsMatch(UX_Sort.Text)) {
                        sort = Convert.ToInt32(UX_Sort.Text);
                    } else sort = 0;

                    // The media name is the plugin key stored in the selected entry's tag.
                    string name = (UX_Media.SelectedItem as ComboBoxItem).Tag.ToString();
                    bool success;
                    // Success is true only when the Yes box is checked.
                    if ((bool)UX_SuccessYes.IsChecked) success = true; else success = false;
                    AutoAction action = (AutoAction)(UX_AutoAction.SelectedItem as ComboBoxItem).Tag;
                    string parameter = UX_Parameter.Text;
                    AutoCond cond = (AutoCond)(UX_AutoCond.SelectedItem as ComboBoxItem).Tag;
                    return new AutoMediaLogic(name, action, success, parameter, cond, sort);
                }
                return null;
            }
            set
            {
                // Assigning a value marks the row as run, so reading MediaLogic back returns a
                // value instead of null.
                UX_Run.IsChecked = true;
                UX_Sort.Text = value.Sort.ToString();
                // Each lookup picks the entry whose tag matches. With no match, FirstOrDefault
                // gives null and the combo is left with no selection.
                UX_Media.SelectedItem = (from ComboBoxItem item in UX_Media.Items where item.Tag.ToString() == value.Name select item).FirstOrDefault();
                if (value.Success)
                    UX_SuccessYes.IsChecked = true;
                else
                    UX_SuccessNo.IsChecked = true;
                UX_AutoAction.SelectedItem = (from ComboBoxItem item in UX_AutoAction.Items where (AutoAction)item.Tag == value.AAction select item).FirstOrDefault();
                // A null or empty parameter shows as an empty box.
                UX_Parameter.Text = string.IsNullOrEmpty(value.Parameter) ? "" : value.Parameter;
                UX_AutoCond.SelectedItem = (from ComboBoxItem item in UX_AutoCond.Items where (AutoCond)item.Tag == value.Cond select item).FirstOrDefault();                
            }
        }

        /// <summary>
        /// Checking Yes unchecks No, and the handler below does the reverse, so at most one of the
        /// two stays ticked.
        /// </summary>
        private void UX_SuccessYes_Checked(object sender, RoutedEventArgs e)
        {
            UX_SuccessNo.IsChecked = false;
        }

        private void UX_SuccessNo_Checked(object sender, RoutedEventArgs e)
        {
            UX_SuccessYes.IsChecked = false;
        }
    }
}
