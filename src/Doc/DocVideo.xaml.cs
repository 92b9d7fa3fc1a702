/*
 * WPF control that shows the frames of one Video and lets the user start, pause, stop, snapshot
 * and record it. The constructor reads the player size from BackController.Settings and calls
 * AddVideo. AddVideo subscribes to the video's frame and error events and to
 * BackController.ActionsChange; Close removes those subscriptions again. Incoming frames are
 * filtered by the _Output toggle, which picks source or output frames, and are then drawn through
 * the control's Dispatcher. The record buttons mirror the state held in BackController.Actions and
 * follow its change events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Resources;

using AForge.Video;

using DorbeVan.Manager.Automation;
using DorbeVan.Manager.Core;

namespace DorbeVan.Manager.Doc {
    #region events
    public partial class DocVideo : UserControl {
        /// <summary>
        /// Raised when the close button is clicked; raising it detaches nothing, which only happens
        /// in Close.
        /// </summary>
        public event EventHandler Closing;
        #endregion events

        // Declarations
        #region class members
        private const bool _Debug = false;
        public string _Name;
        public Video _Video;
        /// <summary>
        /// While true, DisplayFrame drops every frame but the video keeps running, so pausing
        /// freezes the picture without stopping capture.
        /// </summary>
        private bool _Pause;
        /// <summary>
        /// False shows frames from NewFrame and snaps the source; true shows NewOutputFrame and
        /// snaps the output. Flipped by UX_Input_Output_Click.
        /// </summary>
        private bool _Output;

        // window size
        private int _Height = 200;
        private int _Width  = 200;
        /// <summary>
        /// Lower bounds used by Thumb_DragDelta; the grid is always the player height plus
        /// _MenuHeight, the strip holding the buttons.
        /// </summary>
        protected int _MinHeight = 100;
        protected int _MinWidth  = 200;
        protected int _MenuHeight = 30;
        #endregion class members

        #region Initialization
        public DocVideo(Video video, string name) {
            InitializeComponent();
            _Name = name;

            // The settings values replace the 200x200 defaults before AddVideo applies them to the
            // grid.
            _Height = BackController.Settings.PlayerHeight;
            _Width  = BackController.Settings.PlayerWidth;

            UX_Grid.ContextMenu = ViewController.Video_Context(video);
            AddVideo(video);
        }
        #endregion

        #region   action listener event codes
        // listener to BackController.ActionsChange
        public void OnActionsChange(object sender, ActionsEventArgs e) {
            // Every video's action changes arrive through this handler, so changes for other video
            // names are ignored.
            if (e.Name == _Video.Name) {
                if (e.Actions == Act.RecordSource) {
                    UX_Record_Source.Background = RecordIcon(e.Value);
                }
                else if (e.Actions == Act.RecordOutput) {
                    UX_Record_Output.Background = RecordIcon(e.Value);
                }
            }
        }
        #endregion

        #region   Helper methods

        // Add Video
        public void AddVideo(Video video) {
            // Any exception is swallowed, so a failure partway through leaves whatever was already
            // subscribed in place and shows no error.
            try {
                _Video = video;

                // These handlers and the ActionsChange handler below are removed in Close; until
                // then the video and BackController keep calling into this control.
                _Video.VideoSourceError += OnVideoSourceError;
                _Video.PlayingFinished += OnPlayingFinished;
                _Video.NewFrame += OnNewFrame;
                _Video.NewOutputFrame += OnNewOutputFrame;

                UX_Grid.Height = _Height;
                UX_Grid.Width = _Width;
                this.UpdateLayout();

                // set playback status, simulate eventhandler
                UX_Status.Content = video.Name + ": DorbeVan Stopped";

                // set record buttons
                UX_Record_Source.Background = RecordIcon(BackController.Actions.Get(_Video.Name, Act.RecordSource, false));
                // The initial icons come from the stored action state, with false passed as the
                // fallback; later changes arrive through OnActionsChange.
                UX_Record_Output.Background = RecordIcon(BackController.Actions.Get(_Video.Name, Act.RecordOutput, false));
                BackController.ActionsChange += OnActionsChange;
            }
            catch (Exception) {}
        }

        // Resize
        public void UpdateSize(int height, int width) {
            // Stores the size as well as applying it, so a later AddVideo reuses it.
            UX_Grid.Height = _Height = height;
            UX_Grid.Width = _Width = width;
            this.UpdateLayout();
        }

        public void Start() {
            try {
                // A running video is not restarted, but _Pause is always cleared, so Start also
                // resumes after Pause.
                if (_Video.IsRunning == false)
                    _Video.Start();
                _Pause = false;
            }
            catch (Exception) {}
        }

        public void Pause() {
            _Pause = true;
            UX_Status.Content = _Video.Name + ": DorbeVan Paused";
        }

        public void Stop() {
            // _Pause is left as it is; a later Start clears it.
            if (_Video.IsRunning == true)
                _Video.Stop();
            UX_Status.Content = _Video.Name + ": DorbeVan Stopped";
        }

        #region Eventhandler
        // delegate to video event
        private void OnVideoSourceError(object sender, VideoSourceErrorEventArgs eventArgs) {
            // On a source error the video is stopped, but the status label keeps its last text.
            if (_Video.IsRunning == true)
                _Video.Stop();
        }

        private void OnPlayingFinished(object sender, ReasonToFinishPlaying eventArgs) {
        }

        private void OnNewFrame(object sender, NewFrameEventArgs eventArgs) {
            // Only one of the two frame events is displayed at a time, chosen by _Output.
            if (!_Output) DisplayFrame(eventArgs.Frame);
        }

        private void OnNewOutputFrame(object sender, NewFrameEventArgs eventArgs) {
            if (_Output) DisplayFrame(eventArgs.Frame);
        }
        #endregion

        // display frame on player
        private void DisplayFrame(System.Drawing.Bitmap bitmap) {
            try {
                if (_Pause == false) {
                System.Drawing.Rectangle dest = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);

                // The conversion and status update run later on the control's Dispatcher, because
                // WPF elements may only be changed there; errors inside are swallowed frame by
                // frame.
                Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() => {
                    try {
                        UX_Player.Source = Conv.ToBitmapSource(bitmap);

                        // For a video named Cam1 the label reads "Cam1: FC:<frames>, BC:<bytes>,
                        // B:<bytes received>, D:<time>", refreshed with each displayed frame.
                        UX_Status.Content = _Video.Name + ": FC:" + _Video.FrameCount + ", BC:" + _Video.ByteCount
                            + ", B:" + _Video.BytesReceived + ", D:" +  BackController.Settings.Time(); 
                    }
                    catch (Exception) { }
                }));
                }
            }
            catch (Exception) { }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
        }
        #endregion

        #region User Interface
        #region Media action manipulation ========================
            #region User control handling
        private void UX_Close_Click(object sender, RoutedEventArgs e) {
            try {
                // With no subscriber, Closing is null; the resulting exception is caught, so the
                // click then does nothing.
                Closing(this, new EventArgs());
            }
            catch (Exception) { }
        }

        // remove eventhandler
        public void Close() {
            _Video.VideoSourceError -= OnVideoSourceError;
            _Video.PlayingFinished -= OnPlayingFinished;
            _Video.NewFrame -= OnNewFrame;
            _Video.NewOutputFrame -= OnNewOutputFrame;

            BackController.ActionsChange -= OnActionsChange;
        }

        protected void templateWindow_MouseDown(object sender, MouseButtonEventArgs e) {
        }

        // resize control
        protected void Thumb_DragDelta(object sender, DragDeltaEventArgs e) {
            // The thumb's cursor tells which edges it moves: SizeWE changes only the width, SizeNS
            // only the height, and SizeNWSE or Hand change both.
            Thumb thumb = sender as Thumb;

            // Both sizes are clamped from below. A grid width of 250 dragged by -80 gives 170,
            // raised to 200. A grid height of 330 minus the 30 menu plus -250 gives 50, raised to
            // 100, so the player gets 100 and the grid 130.
            double width = Math.Max(UX_Grid.ActualWidth + e.HorizontalChange, _MinWidth);
            double height = Math.Max(UX_Grid.ActualHeight - _MenuHeight + e.VerticalChange, _MinHeight);

            // adjust player width
            if (width > 0) {
                if (thumb.Cursor == Cursors.SizeWE || thumb.Cursor == Cursors.SizeNWSE || thumb.Cursor == Cursors.Hand) {
                    UX_Player.Width = width;
                    UX_Grid.Width = width;
                    this.UpdateLayout();
                }
            }
            if (height > 0) {
                if (thumb.Cursor == Cursors.SizeNS || thumb.Cursor == Cursors.SizeNWSE || thumb.Cursor == Cursors.Hand) {
                    UX_Player.Height = height;
                    UX_Grid.Height = height + _MenuHeight;
                    this.UpdateLayout();
                }
            }
        }

        // handle context menu mouseover-out
        private void UX_Grid_MouseEnter(object sender, MouseEventArgs e) {
            // The button strip is shown only while the pointer is over the grid.
            UX_StackPanel.Visibility = Visibility.Visible;
        }
        private void UX_Grid_MouseLeave(object sender, MouseEventArgs e) {
            UX_StackPanel.Visibility = Visibility.Hidden;
        }
            #endregion User control handling

            #region Media action buttons events
        private void UX_Snap_Click(object sender, RoutedEventArgs e) {
            // A snapshot follows the current display mode, source or output.
            if (!_Output) BackController.SnapSource(_Video.Name);
            else BackController.SnapOutput(_Video.Name);
        }

        private void UX_Start_Click(object sender, RoutedEventArgs e) {
            Start();
        }

        private void UX_Pause_Click(object sender, RoutedEventArgs e) {
            Pause();
        }

        private void UX_Stop_Click(object sender, RoutedEventArgs e) {
            Stop();
        }

        private void UX_Record_Source_Click(object sender, RoutedEventArgs e) {
            // Flips the stored record state, not the button. The icon is not changed here; it is
            // updated through OnActionsChange.
            bool on = !BackController.Actions.Get(_Video.Name, Act.RecordSource, false);
            BackController.RecordSource(_Video.Name, on);
        }

        private void UX_Record_Output_Click(object sender, RoutedEventArgs e) {
            bool on = !BackController.Actions.Get(_Video.Name, Act.RecordOutput, false);
            BackController.RecordOutput(_Video.Name, on);
        }

        private ImageBrush RecordIcon(bool record) {
            ImageBrush brush = new ImageBrush();
                // A red ball marks an active recording and a grey one an idle one.
                if (record) brush.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/Images/Red_Ball.png", UriKind.Absolute));
                else        brush.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/Images/Grey_Ball.png", UriKind.Absolute));
            return brush;
        }

        private void UX_Input_Output_Click(object sender, RoutedEventArgs e) {
            // The mode switch and its icon change happen before the edition check, so the message
            // below does not undo them.
            _Output = !_Output;

            // change button color
            ImageBrush brush = new ImageBrush();
            if (_Output) brush.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/Images/flash_32x32_red.png", UriKind.Absolute));
            else         brush.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/Images/flash_32x32.png", UriKind.Absolute));
            UX_Input_Output.Background = brush;

            // SoftEdition equal to 0 only triggers the notice.
            if (BackController.Settings.SoftEdition == 0)
                MessageBox.Show("This option only available in registered version");
        }
            #endregion Media action buttons events
        #endregion ===================================================
        #endregion User Interface
    }
}
