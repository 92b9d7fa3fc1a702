/*
 * Edits one ScheduleDay through a run checkbox, a weekday combo box and start and stop time
 * pickers. The _ScheduleDay property converts between these controls and the record, and the start
 * handler keeps the stop time from falling before the start time.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DorbeVan.Manager.Automation
{
    public partial class ScheduleDayControl : UserControl
    {
        #region ctor

        public ScheduleDayControl()
        {
            InitializeComponent();

            // The pickers hold DateTime values, so each time span is added to the default DateTime
            // (midnight, 1 January of year 1) to give a time-only value.
            UX_Start.Value = new DateTime().Add(UX_Start.StartTime);
            UX_Stop.Value = new DateTime().Add(UX_Start.EndTime);
        }

        #endregion

        public ScheduleDay _ScheduleDay
        {
            get
            {
                if ((bool)UX_Run.IsChecked)
                {
                    ScheduleDay sd = new ScheduleDay();
                    // Each combo item's Tag holds the DayOfWeek number as text; for example, Tag
                    // "1" becomes DayOfWeek.Monday.
                    sd.Day = (DayOfWeek)Convert.ToInt32((UX_Day.SelectedItem as ComboBoxItem).Tag.ToString());
                    sd.Start = UX_Start.Value.Value.TimeOfDay;
                    sd.Stop = UX_Stop.Value.Value.TimeOfDay;

                    return sd;
                }

                // Null means the day is not scheduled. When the setter is given null, it leaves
                // the controls as they are.
                return null;
            }
            set
            {
                if (value != null)
                {
                    UX_Run.IsChecked = true;
                    // Selects the item whose Tag number equals the day. If no item matches,
                    // FirstOrDefault yields null and nothing is selected.
                    UX_Day.SelectedItem = UX_Day.Items.Cast<ComboBoxItem>().Where(item => Convert.ToInt32(item.Tag.ToString()) == (int)value.Day).FirstOrDefault();
                    UX_Start.Value = new DateTime().Add(value.Start);
                    UX_Stop.Value = new DateTime().Add(value.Stop);
                }
            }
        }

        private void UX_Start_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (UX_Start.Value != null)
                UX_Stop.StartTime = UX_Start.Value.Value.TimeOfDay;

            // If the stop time is earlier than the start, it is raised to the start; for example,
            // start 09:00 with stop 08:00 makes stop 09:00.
            if (UX_Stop.Value != null && UX_Start.Value != null && UX_Stop.Value.Value.CompareTo((this.UX_Start.Value.Value)) < 0 )
            {
                UX_Stop.Value = this.UX_Start.Value;
            }
        }
    }
}
