// A plain stand-in for AvalonDock's layout model (AvalonDock.Layout), written from the callers in
// src/: Manager.xaml, Manager.xaml.cs and ViewController.cs. It holds only the classes and members
// they use. DockingManager.cs shows the model on screen.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace AvalonDock.Layout
{
    /// <summary>
    /// Base of every layout class. A DependencyObject, so the XAML can name each one with x:Name.
    /// </summary>
    public abstract class LayoutElement : DependencyObject
    {
    }

    /// <summary>
    /// The whole layout: the main panel and the group of panes on the right side.
    /// </summary>
    [ContentProperty("RootPanel")]
    public class LayoutRoot : LayoutElement
    {
        public LayoutPanel RootPanel { get; set; }

        public LayoutAnchorSide RightSide { get; set; }
    }

    /// <summary>
    /// Lays its children out in a row (Horizontal) or a column (Vertical).
    /// </summary>
    [ContentProperty("Children")]
    public class LayoutPanel : LayoutElement
    {
        public Orientation Orientation { get; set; } = Orientation.Horizontal;

        public ObservableCollection<LayoutElement> Children { get; } = new ObservableCollection<LayoutElement>();
    }

    /// <summary>
    /// A pane of anchorables inside a LayoutPanel. A fixed DockWidth gives the pane that width;
    /// a star width shares the row.
    /// </summary>
    [ContentProperty("Children")]
    public class LayoutAnchorablePane : LayoutElement
    {
        public GridLength DockWidth { get; set; } = new GridLength(1, GridUnitType.Star);

        public ObservableCollection<LayoutAnchorable> Children { get; } = new ObservableCollection<LayoutAnchorable>();
    }

    /// <summary>
    /// One side of the window (LayoutRoot.RightSide), holding groups of anchorables.
    /// </summary>
    [ContentProperty("Children")]
    public class LayoutAnchorSide : LayoutElement
    {
        public ObservableCollection<LayoutAnchorGroup> Children { get; } = new ObservableCollection<LayoutAnchorGroup>();
    }

    /// <summary>
    /// A group of anchorables on a side.
    /// </summary>
    [ContentProperty("Children")]
    public class LayoutAnchorGroup : LayoutElement
    {
        public ObservableCollection<LayoutAnchorable> Children { get; } = new ObservableCollection<LayoutAnchorable>();
    }

    /// <summary>
    /// Something with a title and content: an anchorable or a document.
    /// </summary>
    [ContentProperty("Content")]
    public abstract class LayoutContent : LayoutElement
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(LayoutContent));

        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(LayoutContent));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }
    }

    /// <summary>
    /// A tool pane (Explorer, Log) that can be hidden and shown again.
    /// </summary>
    public class LayoutAnchorable : LayoutContent
    {
        private bool isHidden;

        /// <summary>
        /// Raised after Hide or Show changes whether the pane is visible.
        /// </summary>
        public event EventHandler IsVisibleChanged;

        public bool IsHidden
        {
            get { return isHidden; }
        }

        public bool IsVisible
        {
            get { return !isHidden; }
            set
            {
                if (value)
                {
                    Show();
                }
                else
                {
                    Hide();
                }
            }
        }

        /// <summary>
        /// Always false: this stand-in shows the panes of a side docked beside the main panel,
        /// never folded away into the window's edge.
        /// </summary>
        public bool IsAutoHidden
        {
            get { return false; }
        }

        public void Show()
        {
            SetHidden(false);
        }

        public void Hide()
        {
            SetHidden(true);
        }

        private void SetHidden(bool hidden)
        {
            if (isHidden == hidden)
            {
                return;
            }

            isHidden = hidden;
            IsVisibleChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The pane of documents; each document added to Children shows as a tab.
    /// </summary>
    [ContentProperty("Children")]
    public class LayoutDocumentPane : LayoutElement
    {
        public LayoutDocumentPane()
        {
            Children = new DocumentCollection();
            Children.CollectionChanged += OnChildrenChanged;
        }

        public ObservableCollection<LayoutDocument> Children { get; }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (LayoutDocument document in e.OldItems)
                {
                    if (document.Parent == this)
                    {
                        document.Parent = null;
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (LayoutDocument document in e.NewItems)
                {
                    document.Parent = this;
                    document.IsClosed = false;
                }
            }
        }

        /// <summary>
        /// Clear removes the documents one by one, so every change names the documents it removes.
        /// </summary>
        private sealed class DocumentCollection : ObservableCollection<LayoutDocument>
        {
            protected override void ClearItems()
            {
                while (Count > 0)
                {
                    RemoveAt(Count - 1);
                }
            }
        }
    }

    /// <summary>
    /// A document: one tab of the document pane.
    /// </summary>
    public class LayoutDocument : LayoutContent
    {
        /// <summary>
        /// Raised once by Close, after the document has left its pane.
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// The pane holding the document, or null when it is in none.
        /// </summary>
        public LayoutDocumentPane Parent { get; internal set; }

        internal bool IsClosed { get; set; }

        /// <summary>
        /// Removes the document's tab and raises Closed. A second call does nothing, so a document
        /// whose Closed handler leads back to Close is closed only once.
        /// </summary>
        public void Close()
        {
            if (IsClosed)
            {
                return;
            }

            IsClosed = true;
            Parent?.Children.Remove(this);
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
