/*
 * Edits a Schedule as a stack of ScheduleDayControl rows, one per day entry, tracked in _List and
 * UX_Stack in the same order. Setting _Schedule appends a filled row for each day and then one
 * blank row; reading it gathers each row's day into a new Schedule.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DorbeVan.Manager.Automation
{
    /// <summary>
    /// Interaction logic for ScheduleControl.xaml
    /// </summary>
    public partial class ScheduleControl : UserControl
    {
        List<ScheduleDayControl> _List;
        public ScheduleControl()
        {
            InitializeComponent();
            _List = new List<ScheduleDayControl>();
        }
        public Schedule _Schedule 
        { 
            get 
            {
                // Iterates a snapshot copy of _List; rows that report a null day are skipped.
                List<ScheduleDayControl> codeList = _List.ToList();
                Schedule schedule = new Schedule();
                foreach (ScheduleDayControl control in codeList)
                {
                    ScheduleDay day = control._ScheduleDay;
                    if (day != null)
                    {
                        schedule.Add(day);
                    }
                }
                return schedule;
            }
            set
            {
                if (value != null)
                {
                    foreach (ScheduleDay item in value.Schedules)
                    {
                        AddScheduleDay(item);
                    }
                }
                // Runs even when value is null, so the stack always ends with one blank row;
                // existing rows are not cleared.
                AddEmpty();
            }
        }

        //Handle Add New Block Here
        private void UX_Add_Click(object sender, RoutedEventArgs e)
        {
            AddEmpty();
        }
        private void AddEmpty()
        {
            ScheduleDayControl block = new ScheduleDayControl();
            _List.Add(block);
            UX_Stack.Children.Add(block);
        }
        private void AddScheduleDay(ScheduleDay day)
        {
            ScheduleDayControl block = new ScheduleDayControl();
            block._ScheduleDay = day;
            _List.Add(block);
            UX_Stack.Children.Add(block);
        }
    }
}
