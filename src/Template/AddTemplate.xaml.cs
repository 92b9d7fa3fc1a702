/*
 * A window for creating a template view. The user clicks one of three panels to choose a layout,
 * and the matching border is highlighted. Add then registers a named view through ViewController.
 * Only the grid layout creates a view. The other two panels can be selected, but Add then does
 * nothing and the window stays open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using DorbeVan.Library.Lib1.Collections;
using DorbeVan.Manager;

namespace DorbeVan.Manager.Template
{
    /// <summary>
    /// Interaction logic for AddTemplate.xaml
    /// </summary>
    public partial class AddTemplate : Window
    {
        /// <summary>
        /// Maps each clickable StackPanel's Name to the Border that is highlighted for it. A panel
        /// whose name is missing here makes SelectChange throw.
        /// </summary>
        Dictionary<string, Border> _SP2BD = new Dictionary<string, Border>();

        Border _BD_Selected;

        Brush _ColorSelected = new BrushConverter().ConvertFromString("#FF7A97E0") as Brush;
        Brush _ColorUnSelected = new BrushConverter().ConvertFromString("#FFCCD0F4") as Brush;

        public AddTemplate()
        {
            InitializeComponent();

            // The grid view starts as the selection.
            _BD_Selected = BD_GridView;

            _SP2BD.Add("SP_GridView", BD_GridView);
            _SP2BD.Add("SP_CanvasView", BD_CanvasView);
            _SP2BD.Add("SP_TripleView", BD_TripleView);
        }

        private void SelectChange(StackPanel sp)
        {
            // The old border is cleared before the new one is coloured. Clicking the panel that is
            // already selected therefore leaves it highlighted.
            _BD_Selected.BorderBrush = _ColorUnSelected;
            _BD_Selected = _SP2BD[sp.Name];
            _BD_Selected.BorderBrush = _ColorSelected;
        }

        private void UX_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void UX_Add_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(UX_Name.Text))
            {

                var newTemplateView = new TemplateView();
                newTemplateView.Name = UX_Name.Text;

                bool isCreated = false;
                // The chosen layout is read from the border's name. Only BD_GridView is handled,
                // so isCreated stays false for the other two.
                switch (_BD_Selected.Name)
                {
                    case "BD_GridView":
                        newTemplateView.Type = "DorbeVan.Manager.Template.TemplateGrid";
                        isCreated = ViewController.AddTemplateView(newTemplateView);
                        break;
                }

                // If AddTemplateView refuses the view, the window stays open without a message.
                if (isCreated)
                {
                    this.Close();
                }
            }
            else MessageBox.Show("Please name your template view.");
        }

        private void stackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Every layout panel shares this handler, and the clicked panel arrives as the sender.
            SelectChange(sender as StackPanel);
        }


    }
}
