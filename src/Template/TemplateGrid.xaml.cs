/*
 * Shows the media items held in BackController.ManMedia as a grid of DocVideo and DocAudio
 * controls, with layout, filter, sort and background options kept per template view. The
 * constructor takes the options from the TemplateView, or gives the view this page's defaults. It
 * then collects the matching items with GetMediaItem and draws them with Refresh. Refresh sorts
 * the items, and CreateGrid closes every existing control before it walks the sorted list with a
 * reset/hasNext/next cursor to fill rows. When the options popup closes, its controls are read
 * back into the fields and stored on the view, and the grid is rebuilt.
 */
using DorbeVan.Manager.Core;
using DorbeVan.Manager.Doc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorbeVan.Manager.Template
{
    // TEMPLATE GRID
    // A template to manage the videos and audios in docs in a grid
    public partial class TemplateGrid : Page
    {
        private const bool _Debug = false;

        /// <summary>
        /// One inner list per grid row, each holding the controls of that row; bound to UX_List and
        /// closed through Doc_Close before every rebuild.
        /// </summary>
        private List<List<UserControl>> _List;
        List<MediaItem> _MediaItems;
        /// <summary>
        /// Cursor into _MediaItems used by reset, hasNext and next while CreateGrid fills the
        /// cells.
        /// </summary>
        int _ListCounter = 0;

        TemplateView _TemplateView;

        public TemplateGrid(TemplateView templateView)
        {

            this.InitializeComponent();

            _TemplateView = templateView;

            // Options are applied before GetMediaItem runs, because the type and running filters
            // decide which items are collected.
            if(_TemplateView.Settings != null)
            {
                Settings = _TemplateView.Settings;
            }
            else
            {
                _TemplateView.Settings = Settings;
            }

            GetMediaItem();
            Refresh();

        }

        

        private int _Row = 10;
        private int _Column = 3;
        private int _Height = 250;
        private int _Width = 250;
        private string _RunningFilter = "All";
        private string _TypeFilter = "All";
        private bool _Sort = true;
        private string _Background = "#FFADADAD";
        /// <summary>
        /// Pushes the current field values into the popup controls, sorts the collected items in
        /// place and rebuilds the grid; it does not re-read ManMedia, so items removed from
        /// _MediaItems stay out.
        /// </summary>
        public void Refresh()
        {       
             
            UX_Column.Text = _Column.ToString();
            UX_Row.Text = _Row.ToString();
            UX_Height.Text = _Height.ToString();
            UX_Width.Text = _Width.ToString();
            UX_Window.Background = (Brush) new BrushConverter().ConvertFromString(_Background);
            UX_Background_Color.Text = _Background;

            UX_TypeFilter_All.IsChecked = false;
            UX_TypeFilter_Video.IsChecked = false;
            UX_TypeFilter_Audio.IsChecked = false;

            // Any type filter other than Video or Audio checks the All button, so an unknown
            // stored value shows as All.
            if (_TypeFilter == "Video")
            {
                UX_TypeFilter_Video.IsChecked = true;
            }
            else
            {
                if (_TypeFilter == "Audio")
                {
                    UX_TypeFilter_Audio.IsChecked = true;
                }
                else
                {
                    UX_TypeFilter_All.IsChecked = true;
                }
            }  

            // Any running filter other than "All" shows as Running, matching GetMediaItem, which
            // filters on running for every value except "All".
            if (_RunningFilter == "All")
            {
                UX_RunningFilter_All.IsChecked = true;
                UX_RunningFilter_Running.IsChecked = false;
            }
            else
            {
                UX_RunningFilter_All.IsChecked = false;
                UX_RunningFilter_Running.IsChecked = true;
            }

            UX_Sort_Asc.IsChecked = _Sort;
            UX_Sort_Desc.IsChecked = (!_Sort);

            // The order set here is the order in which CreateGrid places items, row by row, left
            // to right.
            _MediaItems.Sort(delegate (MediaItem a, MediaItem b)
            {
                return a.CompareTo(b, _Sort);
            });

            CreateGrid(_Column, _Row);

            UpdateLayout();
        }

        /// <summary>
        /// Fills at most row × column cells in row order: with 3 columns and 10 rows there are 30
        /// cells, so with 35 items the last 5 in sort order are not shown. Every row list is
        /// created even when empty; with 4 items, row 0 gets 3 controls, row 1 gets 1, and rows 2
        /// to 9 stay empty.
        /// </summary>
        private void CreateGrid(int column, int row)
        {
            // Existing controls are closed before _List is replaced, so none of them stays open
            // after the rebuild.
            Doc_Close();

            reset();

            _List = new List<List<UserControl>>();
           
            for(int currentRow=0; currentRow<row; currentRow++)
            {
                _List.Add(new List<UserControl>());

                for (int currentColumn = 0; currentColumn < column; currentColumn++)
                {
                    if (hasNext())
                    {
                        // next is called only after hasNext returns true. An item that is neither
                        // Video nor Audio still uses a cell, but no control is added for it.
                        MediaItem item = next();

                        if (item is Video)
                        {
                            Video video = item as Video;

                            // Create DocVideo
                            DocVideo docVideo = new DocVideo(video, _TemplateView.Name + "_" + video.Name);
                            // The handler captures this control, so a close request from it
                            // removes exactly its own media item and triggers a rebuild.
                            docVideo.Closing += delegate (object a, EventArgs b)
                            {
                                this.DocVideo_Close(docVideo);
                            };

                     

                            docVideo.UpdateSize(_Height, _Width);

                            _List[currentRow].Add(docVideo);

                        }
                        else
                        {
                            if (item is Audio)
                            {
                                Audio audio = item as Audio;

                                // Create DocAudio
                                DocAudio docAudio = new DocAudio(audio, _TemplateView.Name + "_" + audio.Name);
                                docAudio.Closing += delegate (object a, EventArgs b)
                                {
                                    this.DocAudio_Close(docAudio);
                                };

                             
                                
                                docAudio.UpdateSize(_Height, _Width);

                                _List[currentRow].Add(docAudio);
                            }
                        }
                       
                    }
                }
            }

            UX_List.ItemsSource = _List;
          
        }

        /// <summary>
        /// Rebuilds _MediaItems from scratch on each call, so items removed by closing a control
        /// come back if they are still in ManMedia and pass the filters. When the running filter is
        /// anything but "All", only items whose IsRunning is true are added.
        /// </summary>
        private void GetMediaItem()
        {
            _MediaItems = new List<MediaItem>();

            foreach (KeyValuePair<string, ManagerMedia> entry in BackController.ManMedia)
            {
                // Check if TypeFilter is all
                if (_TypeFilter == "All" || _TypeFilter == "Video")
                {
                    // Check if MediaItem is a Video
                    if (entry.Value.MediaItem is Video)
                    {

                        Video video = entry.Value.MediaItem as Video;

                        // Check if the RunningFilter is set we filter
                        if (_RunningFilter != "All" && video.IsRunning)
                        {
                            // Add to the ListMediaItem
                            _MediaItems.Add(video);
                        }
                        else
                        {
                            // Check if the RunningFilter is still all
                            if (_RunningFilter == "All")
                            {
                                _MediaItems.Add(video);
                            }
                        }

                        // A Video never reaches the Audio check below. With the type filter
                        // "Audio", the Video block is skipped and a Video then fails the Audio
                        // type test, so it is left out.
                        continue;
                    }
                }

                if (_TypeFilter == "All" || _TypeFilter == "Audio")
                {
                    // Check if MediaItem is an Audio
                    if (entry.Value.MediaItem is Audio)
                    {

                        Audio audio = entry.Value.MediaItem as Audio;

                        // Check if the RunningFilter is set we filter
                        if (_RunningFilter != "All" && audio.IsRunning)
                        {
                            // Add to the ListMediaItem
                            _MediaItems.Add(audio);
                        }
                        else
                        {
                            // Check if the RunningFilter is still all
                            if (_RunningFilter == "All")
                            {
                                _MediaItems.Add(audio);
                            }
                        }

                    }
                }

            }

        }

        private void reset()
        {
            _ListCounter = 0;
        }

        /// <summary>
        /// Does no bounds check of its own; an index past the end throws, which is why callers
        /// check hasNext first.
        /// </summary>
        private MediaItem next()
        {
            int index = _ListCounter;

            _ListCounter++;

            return _MediaItems[index];
        }

        private bool hasNext()
        {

            return _ListCounter < _MediaItems.Count();
        }


        /// <summary>
        /// The setter ignores unknown keys and keeps the current values when it gets null or an
        /// empty dictionary. A numeric or boolean entry that cannot be parsed makes Convert throw.
        /// The getter writes the column count under the same "_Columnn" key the setter reads, so
        /// the value round-trips through the view.
        /// </summary>
        private Dictionary<string, string> Settings
        {
            set
            {
                if(value != null && value.Count > 0)
                {
                    foreach (KeyValuePair<string, string> entry in value)
                    {
       
                        switch (entry.Key)
                        {
                            case "_Columnn":
                                _Column = Convert.ToInt32(entry.Value);
                                break;
                            case "_Row":
                                _Row = Convert.ToInt32(entry.Value);    
                                break;
                            case "_Height":
                                _Height = Convert.ToInt32(entry.Value);  
                                break;
                            case "_Width":
                                _Width = Convert.ToInt32(entry.Value);   
                                break;
                            case "_TypeFilter":
                                _TypeFilter = entry.Value;                  
                                break;
                            case "_RunningFilter":
                                _RunningFilter = entry.Value;
                                break;
                            case "_Sort":
                                _Sort = Convert.ToBoolean(entry.Value);
                                break;
                            case "_Background":
                                _Background = entry.Value;
                                break;
                        }    
                
                    }
                }
            }

            get
            {
                Dictionary<string, string> Settings = new Dictionary<string, string>()
                {
                    {"_Columnn", _Column.ToString() },
                    {"_Row", _Row.ToString() },
                    {"_Width", _Width.ToString() },
                    {"_Height", _Height.ToString() },
                    {"_TypeFilter", _TypeFilter },
                    {"_RunningFilter", _RunningFilter },
                    {"_Sort", _Sort.ToString() },
                    {"_Background", _Background }
                };

                return Settings;
            }
        }



       
        /// <summary>
        /// Re-reads ManMedia before redrawing, so this picks up media added since the last
        /// collection and restores items whose controls were closed.
        /// </summary>
        private void Refresh_Click(Object sender, RoutedEventArgs e)
        {
            GetMediaItem();
            Refresh();
        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            // The digit pattern accepts only unsigned whole numbers, so a negative value or text
            // is ignored and the field keeps its value. "0" is accepted and gives an empty grid. A
            // digit string too large for int makes Convert.ToInt32 throw OverflowException.
            System.Text.RegularExpressions.Regex digit = new System.Text.RegularExpressions.Regex("^[0-9]+$");
            // Accepts #RGB, #RRGGBB or #AARRGGBB; anything else keeps the previous background, so
            // the BrushConverter in Refresh gets a colour string.
            System.Text.RegularExpressions.Regex color = new System.Text.RegularExpressions.Regex("^#([A-Fa-f0-9]{6}|[A-Fa-f0-9]{3}|[A-Fa-f0-9]{8})$");

            if (digit.IsMatch(UX_Column.Text))
            {
                _Column = Convert.ToInt32(UX_Column.Text);
            }

            if (digit.IsMatch(UX_Row.Text))
            {
                _Row = Convert.ToInt32(UX_Row.Text);
            }

            if (digit.IsMatch(UX_Height.Text))
            {
                _Height = Convert.ToInt32(UX_Height.Text);
            }

            if (digit.IsMatch(UX_Width.Text))
            {
                _Width = Convert.ToInt32(UX_Width.Text);
            }

            // If none of the three type buttons is checked, the previous type filter stays in
            // place.
            if (UX_TypeFilter_All.IsChecked.Value)
            {
                _TypeFilter = "All";
            }
            else
            {
                if (UX_TypeFilter_Video.IsChecked.Value)
                {
                    _TypeFilter = "Video";
                }
                else
                {
                    if (UX_TypeFilter_Audio.IsChecked.Value)
                    {
                        _TypeFilter = "Audio";
                    }
                }
            }

            if (UX_RunningFilter_All.IsChecked.Value)
            {
                _RunningFilter = "All";
            }
            else
            {
                _RunningFilter = "Running";
            }

            if (color.IsMatch(UX_Background_Color.Text))
            {
                _Background = UX_Background_Color.Text;
            }

            _Sort = UX_Sort_Asc.IsChecked.Value;



            // Set Setting to be saved in project
            _TemplateView.Settings = Settings;

            
            // Items are collected again because the filters may have changed; Refresh alone would
            // only re-sort the old list.
            GetMediaItem();
            Refresh();

        }


      

        public void Close()
        {
             Doc_Close();
        }

        /// <summary>
        /// _List is null until the first CreateGrid call, so the check lets Close run safely before
        /// any grid exists.
        /// </summary>
        private void Doc_Close()
        {
            if (_List != null)
            {

                foreach (List<UserControl> list in _List)
                {
                    foreach (UserControl doc in list)
                    {   
                        if (doc is DocVideo)
                        {
                            (doc as DocVideo).Close();
                        }
                        else
                        {
                            if (doc is DocAudio)
                            {
                                (doc as DocAudio).Close();
                            }
                        }

                    }
                }

            }

        }

        /// <summary>
        /// Removes the first list entry equal to this control's video, and Refresh then closes and
        /// recreates every control in the grid. The item stays out until GetMediaItem runs again.
        /// </summary>
        private void DocVideo_Close(DocVideo docVideo)
        {

            docVideo.Close();

            // Remove mediaItem from _MediaItem
            _MediaItems.Remove(docVideo._Video);

            this.Refresh();
        }

        /// <summary>
        /// Same flow as DocVideo_Close, for the audio item behind the control.
        /// </summary>
        private void DocAudio_Close(DocAudio docAudio)
        {

            docAudio.Close();

            // Remove mediaItem from _MediaItem
            _MediaItems.Remove(docAudio._Audio);

            this.Refresh();
        }

    }
}
