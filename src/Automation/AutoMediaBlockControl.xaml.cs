/*
 * Edits one media item's automation block as a vertical stack of logic rows, each a media,
 * secondary or service logic control. Rows are created either empty from the three add buttons or
 * pre-filled from an existing AutoBlock through the Block setter, and every row is kept in both
 * _List and UX_Stack in the same order. Reading Block walks _List to rebuild a sorted AutoBlock.
 * _Item must be assigned before Block is set or read, or a main row is added, since those paths
 * use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DorbeVan.Manager.Automation
{
    /// <summary>
    /// Interaction logic for AutoMediaBlockControl.xaml
    /// </summary>
    public partial class AutoMediaBlockControl : UserControl
    {
        /// <summary>
        /// Media item this block belongs to; its Name becomes the block's Source and it is passed
        /// to each media logic row.
        /// </summary>
        public Core.MediaItem _Item;
        /// <summary>
        /// Typed record of the row controls, so the Block getter can read them without walking
        /// UX_Stack's children.
        /// </summary>
        List<UserControl> _List;
        /// <summary>
        /// Next number written into a new empty row's UX_Sort box; it starts at 0 and only the
        /// Add_*_Empty methods advance it.
        /// </summary>
        int _Counter;
        public AutoMediaBlockControl()
        {
            InitializeComponent();
            _List = new List<UserControl>();
        }

        public AutoBlock Block
        {
            get
            {
                AutoBlock block = new AutoBlock();
                block.Source = _Item.Name;
                // Rows whose logic property returns null are left out of the block.
                foreach (UserControl control in _List)
                {
                    if (control is AutoMediaLogicControl)
                    {
                        AutoMediaLogic logic = (control as AutoMediaLogicControl).MediaLogic;
                        if (logic != null)
                        {
                            block.Add(logic);
                        }
                    }
                    else if (control is AutoSecLogicControl)
                    {
                        AutoSecLogic logic = (control as AutoSecLogicControl).SecLogic;
                        if (logic != null)
                        {
                            block.Add(logic);
                        }
                    }
                    else if (control is AutoServiceLogicControl)
                    {
                        AutoServiceLogic logic = (control as AutoServiceLogicControl).ServiceLogic;
                        if (logic != null)
                        {
                            block.Add(logic);
                        }
                    }
                }
                // Logics come back in whatever order AutoBlock.Sort defines rather than in row
                // order.
                block.Sort();
                return block;
            }
            set
            {
                // A null block still gets the trailing empty row; rows are appended, and any rows
                // already in the stack are not removed.
                if (value != null)
                {
                    value.Sort();
                    List<AutoLogic> codeList = value.Block.ToList();
                    foreach (AutoLogic item in codeList)
                    {
                        AddLogic(item);
                    }
                }
                // One blank main row is always appended so there is a row ready for a new logic.
                Add_Main_Empty();
            }
        }

        //Handle Add New Logic Here
        private void UX_Add_Main_Click(object sender, RoutedEventArgs e)
        {
            Add_Main_Empty();
        }
        private void Add_Main_Empty()
        {
            AutoMediaLogicControl logic = new AutoMediaLogicControl(_Item);
            logic.UX_Sort.Text = _Counter.ToString();
            _Counter++;
            _List.Add(logic);
            UX_Stack.Children.Add(logic);
        }

        //Handle Add New Logic Here
        private void UX_Add_Secondary_Click(object sender, RoutedEventArgs e)
        {
            Add_Secondary_Empty();
        }
        private void Add_Secondary_Empty()
        {
            AutoSecLogicControl logic = new AutoSecLogicControl();
            logic.UX_Sort.Text = _Counter.ToString();
            _Counter++;
            _List.Add(logic);
            UX_Stack.Children.Add(logic);
        }

        //Handle Add New Logic Here
        private void UX_Add_Service_Click(object sender, RoutedEventArgs e)
        {
            Add_Service_Empty();
        }
        private void Add_Service_Empty()
        {
            AutoServiceLogicControl logic = new AutoServiceLogicControl();
            logic.UX_Sort.Text = _Counter.ToString();
            _Counter++;
            _List.Add(logic);
            UX_Stack.Children.Add(logic);
        }
        /// <summary>
        /// Builds a row matching the logic's runtime type and fills it; logics of any other type
        /// are ignored. Unlike the empty rows, these leave _Counter and UX_Sort untouched.
        /// </summary>
        private void AddLogic(AutoLogic logic)
        {
            if (logic is AutoMediaLogic)
            {
                AutoMediaLogic realLogic = logic as AutoMediaLogic;
                AutoMediaLogicControl control = new AutoMediaLogicControl(_Item);
                control.MediaLogic = realLogic;
                _List.Add(control);
                UX_Stack.Children.Add(control);
            }
            else if (logic is AutoSecLogic)
            {
                AutoSecLogic realLogic = logic as AutoSecLogic;
                AutoSecLogicControl control = new AutoSecLogicControl();
                control.SecLogic = realLogic;
                _List.Add(control);
                UX_Stack.Children.Add(control);
            }
            else if (logic is AutoServiceLogic)
            {
                AutoServiceLogic realLogic = logic as AutoServiceLogic;
                AutoServiceLogicControl control = new AutoServiceLogicControl();
                control.ServiceLogic = realLogic;
                _List.Add(control);
                UX_Stack.Children.Add(control);
            }
        }
    }
}
