// A plain stand-in for AvalonDock's DockingManager, written from the callers in src/ (Manager.xaml).
// It shows its LayoutRoot in the plainest way: the panes of the main panel side by side, the
// documents as the tabs of a TabControl, and the right side's panes docked at the right. Panes do
// not float, dock elsewhere or auto-hide; each has a title bar whose button hides it.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using AvalonDock.Layout;

namespace AvalonDock
{
    [ContentProperty("Layout")]
    public class DockingManager : FrameworkElement
    {
        /// <summary>
        /// Width of each group of panes on the right side.
        /// </summary>
        private const double SideGroupWidth = 250;

        private LayoutRoot layout;
        private UIElement view;

        /// <summary>
        /// The layout shown. The view is built when the layout is set; afterwards only the
        /// documents of a document pane and the anchorables' visibility follow changes.
        /// </summary>
        public LayoutRoot Layout
        {
            get { return layout; }
            set
            {
                layout = value;
                SetView(value == null ? null : BuildRoot(value));
            }
        }

        protected override int VisualChildrenCount
        {
            get { return view == null ? 0 : 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return view;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if (view == null)
            {
                return new Size();
            }

            view.Measure(availableSize);
            return view.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            view?.Arrange(new Rect(finalSize));
            return finalSize;
        }

        private void SetView(UIElement newView)
        {
            if (view != null)
            {
                RemoveVisualChild(view);
            }

            view = newView;

            if (view != null)
            {
                AddVisualChild(view);
            }

            InvalidateMeasure();
        }

        private static UIElement BuildRoot(LayoutRoot root)
        {
            DockPanel dock = new DockPanel();

            // AvalonDock keeps the anchorables of a side auto-hidden, as tabs along the window's
            // edge that slide out when chosen; this stub lays each group out as a fixed-width
            // column that always takes room beside the main panel.
            if (root.RightSide != null)
            {
                StackPanel side = new StackPanel { Orientation = Orientation.Horizontal };
                foreach (LayoutAnchorGroup group in root.RightSide.Children)
                {
                    FrameworkElement groupView = BuildAnchorables(group.Children);
                    groupView.Width = SideGroupWidth;
                    side.Children.Add(groupView);
                }

                DockPanel.SetDock(side, Dock.Right);
                dock.Children.Add(side);
            }

            if (root.RootPanel != null)
            {
                dock.Children.Add(BuildElement(root.RootPanel));
            }

            return dock;
        }

        private static FrameworkElement BuildElement(LayoutElement element)
        {
            if (element is LayoutPanel panel)
            {
                return BuildPanel(panel);
            }

            if (element is LayoutAnchorablePane anchorablePane)
            {
                return BuildAnchorables(anchorablePane.Children);
            }

            if (element is LayoutDocumentPane documentPane)
            {
                return BuildDocuments(documentPane);
            }

            return new Grid();
        }

        private static FrameworkElement BuildPanel(LayoutPanel panel)
        {
            Grid grid = new Grid();
            bool horizontal = panel.Orientation == Orientation.Horizontal;

            foreach (LayoutElement child in panel.Children)
            {
                FrameworkElement childView = BuildElement(child);
                int index = grid.Children.Count;

                if (horizontal)
                {
                    GridLength width = new GridLength(1, GridUnitType.Star);
                    if (child is LayoutAnchorablePane pane)
                    {
                        width = pane.DockWidth;
                        // A fixed width goes on the pane itself and the column sizes to it, so
                        // the column closes up when the pane is hidden.
                        if (width.IsAbsolute)
                        {
                            childView.Width = width.Value;
                            width = GridLength.Auto;
                        }
                    }

                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
                    Grid.SetColumn(childView, index);
                }
                else
                {
                    // Every row gets an equal star share and no splitter goes between children,
                    // unlike AvalonDock, which sizes each child by its DockWidth or DockHeight and
                    // puts splitters between them that the user can drag.
                    grid.RowDefinitions.Add(new RowDefinition());
                    Grid.SetRow(childView, index);
                }

                grid.Children.Add(childView);
            }

            return grid;
        }

        /// <summary>
        /// Anchorables one above the other, each with its title bar. Hidden ones are collapsed,
        /// and the whole view is collapsed while none is visible.
        /// </summary>
        private static FrameworkElement BuildAnchorables(IList<LayoutAnchorable> anchorables)
        {
            UniformGrid grid = new UniformGrid { Columns = 1 };

            void UpdateGrid()
            {
                grid.Visibility = anchorables.Any(a => a.IsVisible) ? Visibility.Visible : Visibility.Collapsed;
            }

            foreach (LayoutAnchorable anchorable in anchorables)
            {
                FrameworkElement anchorableView = BuildAnchorable(anchorable);
                anchorableView.Visibility = anchorable.IsVisible ? Visibility.Visible : Visibility.Collapsed;
                anchorable.IsVisibleChanged += delegate
                {
                    anchorableView.Visibility = anchorable.IsVisible ? Visibility.Visible : Visibility.Collapsed;
                    UpdateGrid();
                };
                grid.Children.Add(anchorableView);
            }

            UpdateGrid();
            return grid;
        }

        private static FrameworkElement BuildAnchorable(LayoutAnchorable anchorable)
        {
            // AvalonDock's anchorable title bar also carries a menu and a pin button for
            // auto-hide; in this stub the bar has only this hide button.
            Button hide = new Button { Content = "\u00D7", ToolTip = "Hide", Padding = new Thickness(4, 0, 4, 0) };
            hide.Click += delegate { anchorable.Hide(); };
            DockPanel.SetDock(hide, Dock.Right);

            TextBlock title = new TextBlock { Margin = new Thickness(4, 2, 4, 2), VerticalAlignment = VerticalAlignment.Center };
            title.SetBinding(TextBlock.TextProperty, new Binding("Title") { Source = anchorable });

            DockPanel header = new DockPanel { Background = SystemColors.ControlBrush };
            header.Children.Add(hide);
            header.Children.Add(title);
            DockPanel.SetDock(header, Dock.Top);

            ContentControl content = new ContentControl();
            content.SetBinding(ContentControl.ContentProperty, new Binding("Content") { Source = anchorable });

            DockPanel panel = new DockPanel();
            panel.Children.Add(header);
            panel.Children.Add(content);

            return new Border
            {
                BorderBrush = SystemColors.ControlDarkBrush,
                BorderThickness = new Thickness(1),
                Margin = new Thickness(1),
                Child = panel
            };
        }

        /// <summary>
        /// The documents as tabs, following the pane's Children: an added document becomes the
        /// selected tab, a removed one loses its tab.
        /// </summary>
        private static FrameworkElement BuildDocuments(LayoutDocumentPane pane)
        {
            TabControl tabs = new TabControl();

            foreach (LayoutDocument document in pane.Children)
            {
                tabs.Items.Add(BuildTab(document));
            }

            pane.Children.CollectionChanged += (sender, e) =>
            {
                if (e.OldItems != null)
                {
                    foreach (LayoutDocument document in e.OldItems)
                    {
                        TabItem tab = tabs.Items.OfType<TabItem>().FirstOrDefault(t => t.Tag == document);
                        if (tab != null)
                        {
                            // Drops the binding, so the content is free to be shown elsewhere.
                            tab.ClearValue(ContentControl.ContentProperty);
                            tabs.Items.Remove(tab);
                        }
                    }
                }

                if (e.NewItems != null)
                {
                    int index = e.NewStartingIndex;
                    foreach (LayoutDocument document in e.NewItems)
                    {
                        TabItem tab = BuildTab(document);
                        if (index >= 0 && index <= tabs.Items.Count)
                        {
                            tabs.Items.Insert(index++, tab);
                        }
                        else
                        {
                            tabs.Items.Add(tab);
                        }

                        tabs.SelectedItem = tab;
                    }
                }
            };

            return tabs;
        }

        private static TabItem BuildTab(LayoutDocument document)
        {
            TextBlock title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            title.SetBinding(TextBlock.TextProperty, new Binding("Title") { Source = document });

            Button close = new Button
            {
                Content = "\u00D7",
                ToolTip = "Close",
                Padding = new Thickness(3, 0, 3, 0),
                Margin = new Thickness(6, 0, 0, 0)
            };
            close.Click += delegate { document.Close(); };

            StackPanel header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(title);
            header.Children.Add(close);

            TabItem tab = new TabItem { Header = header, Tag = document };
            tab.SetBinding(ContentControl.ContentProperty, new Binding("Content") { Source = document });
            return tab;
        }
    }
}
