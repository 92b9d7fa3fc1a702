using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Threading;

using System.Diagnostics;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;

using DorbeVan.Manager.Core;
using DorbeVan.Manager.NAudioWPF;
using DorbeVan.Manager.Automation;

namespace DorbeVan.Manager.Doc
{
    /// <summary>
    /// Audio Document
    /// </summary>
    public partial class DocAudio
    {
        private const bool _Debug = false;
        /// <summary>
        /// Closing 
        /// </summary>
        public event EventHandler Closing;
        /// <summary>
        /// Audio Name
        /// </summary>
        public string _Name = null;
        /// <summary>
        /// Player
        /// </summary>
        public Audio _Audio = null;
        private IVisualizationPlugin _SelectedVisualization = null;
        private Dictionary<string, IVisualizationPlugin> _Visualizations = null;

        /// <summary>
        /// Height
        /// </summary>
        private int _Height = 200;
        /// <summary>
        /// Width
        /// </summary>
        private int _Width = 200;
        /// <summary>
        /// Min Height
        /// </summary>
        protected int _MinHeight = 100;
        /// <summary>
        /// Min Width
        /// </summary>
        protected int _MinWidth = 200;
        /// <summary>
        /// Menu Height
        /// </summary>
        protected int _MenuHeight = 30;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocAudio"/> class.
        /// </summary>
        public DocAudio(Audio audio, string name)
        {
            InitializeComponent();
            _Name = name;
            _Audio = audio;

            // The stored size reaches the grid only through SetVisualization, so a source with no
            // plugins keeps the 200 by 200 size from the XAML.
            _Height = BackController.Settings.PlayerHeight;
            _Width = BackController.Settings.PlayerWidth;

            UX_Grid.ContextMenu = ViewController.Audio_Context(audio);
            UX_Visualization.ContextMenu = ViewController.Audio_Context(audio);

            // Only Core.NAudio sources get the FFT, peak and stop handlers and the plugin list;
            // Close removes these same handlers, so the two lists must stay in step.
            if (audio is Core.NAudio)
            {
                Core.NAudio naudio = audio as Core.NAudio;
                naudio.FftCalculated += OnFftCalculated;
                naudio.MaximumCalculated += OnMaximumCalculated;
                naudio.PlaybackStopped += OnPlaybackStopped;
                LoadVisualization loadPlugin = new LoadVisualization();
                _Visualizations = loadPlugin.GetPlugins();
                // With no plugins, _SelectedVisualization stays null and SetVisualization is not
                // called here.
                if (_Visualizations.Count() > 0)
                {
                    //initialize 
                    bool first = false;
                    foreach (KeyValuePair<string, IVisualizationPlugin> visualization in _Visualizations)
                    {
                        ComboBoxItem item = new ComboBoxItem
                        {
                            Content = visualization.Key,
                            Tag = visualization.Key
                        };
                        UX_Visualization_Pick.Items.Add(item);
                        // The first plugin in dictionary enumeration order becomes the initial
                        // choice; the flag stops later items from replacing it.
                        if (!first)
                        {
                            first = true;
                            // If this raises SelectionChanged, the handler looks the plugin up by
                            // Tag, so it does not depend on the next line having run yet.
                            UX_Visualization_Pick.SelectedValue = item;
                            _SelectedVisualization = visualization.Value;
                        }
                    }
                    SetVisualization();
                }
            }
        }

        /// <summary>
        /// Starts The Player
        /// </summary>
        public void Start()
        {
            _Audio.Start();
            UX_Status.Content = _Audio.Name + ": DorbeVan Running";
        }
        /// <summary>
        /// Pauses The Player
        /// </summary>
        public void Pause()
        {
            _Audio.Pause();
            UX_Status.Content = _Audio.Name + ": DorbeVan Paused";
        }
        /// <summary>
        /// Stops The Player
        /// </summary>
        public void Stop()
        {
            _Audio.Stop();
            UX_Status.Content = _Audio.Name + ": DorbeVan Stopped";
        }
        /// <summary>
        /// Called when [drag delta].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.Primitives.DragDeltaEventArgs"/> instance containing the event data.</param>
        protected void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var verbose = false;
            if (verbose) Trace.WriteLine("Thumb_DragDelta," + e.HorizontalChange + "," + e.VerticalChange, "Debug");
            var thumb = sender as Thumb;
            // The new size is the rendered size plus the drag, held at the minimum; e.g. 250 wide
            // dragged by -80 gives 170, raised to 200. With positive minimums the checks below
            // always pass.
            var width = Math.Max((UX_Grid.ActualWidth + e.HorizontalChange), _MinWidth);
            var height = Math.Max((UX_Grid.ActualHeight + e.VerticalChange), _MinHeight);

            if (verbose) Trace.WriteLine("math width," + width + ", math height" + height, "Debug");

            if (width > 0)
            {
                // The thumb's cursor decides which axes follow the drag: SizeWE changes width
                // only, SizeNS height only, SizeNWSE (as in the XAML) or Hand both.
                if ((thumb.Cursor == Cursors.SizeWE) ||
                    (thumb.Cursor == Cursors.SizeNWSE) ||
                    (thumb.Cursor == Cursors.Hand))
                {
                    // Keeping the dragged size in _Width and _Height lets a later
                    // SetVisualization, such as on a plugin change, reapply it instead of the
                    // settings value.
                    _Width = (int)width;
                    UX_Grid.Width = width;
                    // A synchronous layout pass makes ActualWidth and ActualHeight, read by the
                    // next DragDelta, already reflect this size.
                    this.UpdateLayout();
                    if (verbose) Trace.WriteLine("width," + width + ", player width" + UX_Grid.Width, "Debug");
                }
            }
            if (height > 0)
            {
                if ((thumb.Cursor == Cursors.SizeNS) ||
                    (thumb.Cursor == Cursors.SizeNWSE) ||
                    (thumb.Cursor == Cursors.Hand))
                {
                    _Height = (int)height;
                    UX_Grid.Height = height;
                    this.UpdateLayout();
                    if (verbose) Trace.WriteLine("height," + height + ", player height" + UX_Grid.Height, "Debug");
                }
            }
        }
        /// <summary>
        /// Handles the MouseEnter event of the UX_Grid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void UX_Grid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            UX_StackPanel.Visibility = System.Windows.Visibility.Visible;
        }
        /// <summary>
        /// Handles the MouseLeave event of the UX_Grid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void UX_Grid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            UX_StackPanel.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Reapplies stored size, record icon, volume, status and plugin content; runs again on
        /// every plugin change.
        /// </summary>
        public void SetVisualization()
        {
            UX_Grid.Height = _Height;
            UX_Grid.Width = _Width;
            UX_Record_Source.Background = RecordIcon(BackController.Actions.Get(_Audio.Name, Act.RecordSource, false));
            // Removing before adding keeps a single subscription however often this method runs.
            BackController.ActionsChange -= OnActionsChange;
            BackController.ActionsChange += OnActionsChange;
            // Setting the slider raises ValueChanged, which writes the value back to _Audio.Volume
            // as an int.
            UX_Volume.Value = _Audio.Volume;

            if (_Audio.IsRunning)
            {
                UX_Status.Content = _Audio.Name + ": DorbeVan Running";
            }
            else
            {
                UX_Status.Content = _Audio.Name + ": DorbeVan Not Running";
            }
            // Needs a selected plugin; the constructor and the selection handler only call this
            // after one is set.
            UX_Visualization.Content = _SelectedVisualization.Content;
            this.UpdateLayout();
        }
        /// <summary>
        /// Updates The Size
        /// </summary>
        /// <param name="height">Height</param>
        /// <param name="width">Width</param>
        public void UpdateSize(int height, int width)
        {
            // The size is stored and applied as given, without the drag minimums.
            UX_Grid.Height = _Height = height;
            UX_Grid.Width = _Width = width;
            this.UpdateLayout();
        }
        public void OnActionsChange(object sender, ActionsEventArgs e)
        {
            // ActionsChange is shared by all sources; only events for this source's name change
            // the icon.
            if (e.Name == _Audio.Name)
            {
                switch (e.Actions)
                {
                    case Act.RecordSource:
                        UX_Record_Source.Background = RecordIcon(e.Value);
                        break;
                }
            }
        }
        public void OnPlaybackStopped(object sender, EventArgs e)
        {
            // Audio events are handled through the Dispatcher because only the UI thread may touch
            // these controls; BeginInvoke queues the work without blocking the raising thread.
            this.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                {
                    UX_Status.Content = _Audio.Name + ": DorbeVan Not Running";
                }
            }));
        }
        /// <summary>
        /// Ons the FFT calculated.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DorbeVan.Manager.NAudioWPF.FftEventArgs"/> instance containing the event data.</param>
        public void OnFftCalculated(object sender, FftEventArgs e)
        {
            // Each FFT result also rewrites the status to Running, replacing a Paused or Stopped
            // text while data keeps arriving.
            this.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                try
                {
                    if (_SelectedVisualization != null)
                    {
                        _SelectedVisualization.OnFftCalculated(e.Result);
                        UX_Status.Content = _Audio.Name + ": DorbeVan Running";
                    }
                }
                catch (Exception)
                {
                }
            }));
        }
        /// <summary>
        /// Ons the maximum calculated.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DorbeVan.Manager.NAudioWPF.MaxSampleEventArgs"/> instance containing the event data.</param>
        public void OnMaximumCalculated(object sender, MaxSampleEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                try
                {
                    if (_SelectedVisualization != null)
                    {
                        _SelectedVisualization.OnMaxCalculated(e.MinSample, e.MaxSample);
                        UX_Status.Content = _Audio.Name + ": DorbeVan Running";
                    }
                }
                catch (Exception)
                {
                }
            }));
        }
        /// <summary>
        /// Handles the SelectionChanged event of the UX_Visualization_Pick control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void UX_Visualization_Pick_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBoxItem item = UX_Visualization_Pick.SelectedItem as ComboBoxItem;
            // Tag holds the dictionary key set in the constructor, so the item text and the key
            // stay tied.
            _SelectedVisualization = _Visualizations[item.Tag.ToString()];
            SetVisualization();
        }
        /// <summary>
        /// Handles the Click event of the UX_Start control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void UX_Start_Click(object sender, RoutedEventArgs e)
        {
            Start();
        }
        /// <summary>
        /// Handles the Click event of the UX_Pause control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void UX_Pause_Click(object sender, RoutedEventArgs e)
        {
            Pause();
        }
        /// <summary>
        /// Handles the Click event of the UX_Stop control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void UX_Stop_Click(object sender, RoutedEventArgs e)
        {
            Stop();
        }
        /// <summary>
        /// Handles the Click event of the UX_Record_Source control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void UX_Record_Source_Click(object sender, RoutedEventArgs e)
        {
            // The new state is the inverse of the stored flag, which counts as false when absent;
            // the icon changes through OnActionsChange, not here.
            bool record = !BackController.Actions.Get(_Audio.Name, Act.RecordSource, false);
            BackController.RecordSource(_Audio.Name, record);
        }
        /// <summary>
        /// Handles the ValueChanged event of the UX_Volume control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedPropertyChangedEventArgs{System.Double}"/> instance containing the event data.</param>
        private void UX_Volume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_Audio != null)
            {
                // The slider value is truncated, e.g. 37.8 becomes 37.
                _Audio.Volume = (int)UX_Volume.Value;
            }
        }
        /// <summary>
        /// Records the icon.
        /// </summary>
        /// <param name="record">if set to <c>true</c> [record].</param>
        /// <returns></returns>
        private ImageBrush RecordIcon(bool record)
        {
            var image = new ImageBrush();
            if (record)
            {
                image.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/Red_Ball.png", UriKind.Absolute));
            }
            else
            {
                image.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/Grey_Ball.png", UriKind.Absolute));
            }
            return image;
        }
        /// <summary>
        /// Handles the Unloaded event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Handles the Click event of the UX_Close control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void UX_Close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The owner decides how to remove the panel; Close below detaches the handlers.
                Closing(this, new EventArgs());
            }
            catch (Exception)
            {
            }
        }

        public void Close()
        {
            // Detaches what the constructor and SetVisualization attached so the source stops
            // calling into this panel; ActionsChange is removed only for NAudio sources, the only
            // ones the constructor leads to subscribe.
            if (_Audio is Core.NAudio)
            {
                Core.NAudio naudio = _Audio as Core.NAudio;
                naudio.FftCalculated -= OnFftCalculated;
                naudio.MaximumCalculated -= OnMaximumCalculated;
                naudio.PlaybackStopped -= OnPlaybackStopped;
                BackController.ActionsChange -= OnActionsChange;

            }
        }
    }
}
