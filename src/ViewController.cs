/*
 * Builds and maintains the WPF explorer tree, docked documents and menus of the main manager
 * window, and routes user actions on them to BackController and PluginController. Initialize
 * creates the window and tray and fills the recent-files and plugins menus, and has to run before
 * any method that reads _Manager. Load rebuilds the tree from BackController.ManMedia and the
 * given template views. The Add methods create one node per name, register it in Tree and in
 * back-end storage, and attach a context menu whose Delete entry runs Delete_ContextClick.
 * Double-clicking a node opens a docked document recorded in Docs, and closing that document
 * removes the entry and restores the node header. Showing the window, starting, stopping, settings
 * and exit all pass through Unlock's password check first.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

using AvalonDock.Layout;

using DorbeVan.Plugin.Manager;
using DorbeVan.Manager.Core;
using DorbeVan.Manager.Doc;
using DorbeVan.Manager.Automation;

using DorbeVan.Manager.Template;

namespace DorbeVan.Manager
{
	internal static class ViewController
    {
		// METADATA
        const Boolean   _Debug = false;
        /// <summary>
        /// Open docked documents keyed by item name. An entry exists only while its document is
        /// open, so double-clicking a node whose document is already open creates nothing new.
        /// </summary>
        public static Dictionary<String, LayoutDocument> Docs;
        /// <summary>
        /// Explorer nodes keyed by item name. One dictionary serves videos, audios, devices and
        /// template views, so a name is unique across all kinds: an audio named like an existing
        /// video is refused.
        /// </summary>
        static Dictionary<String, TreeViewItem> Tree;
        /// <summary>
        /// The main window. It is null until Initialize runs, and the tree, menu, document and log
        /// methods all read it.
        /// </summary>
        public static Manager _Manager;
        public static Tray _Tray;
        /// <summary>
        /// Maps each recent-files menu header, such as "1. abc...klmnopqrst", to the full path it
        /// was built from. RecentFiles_Click looks the clicked header up here.
        /// </summary>
        static Dictionary<String, String> _RecentFiles = new Dictionary<String, String>();
        /// <summary>
        /// Set by Tree_MouseRightButtonDown and cleared by Dispose.
        /// </summary>
        static TreeViewItem _SelectedNode;
				
		// CONSTRUCT
		static ViewController ()
        {
            Docs = new Dictionary<String, LayoutDocument>();
            Tree = new Dictionary<String, TreeViewItem>();
            // WriteLog reads _Manager, which only Initialize creates.
            BackController.LogEvents += new EventHandler<LogEventArgs>(WriteLog);
        }
		
		// INITIALIZE
		public static void Initialize()
        {
            // The window has to exist before the menu builders below run, because they add to its
            // UX_RecentFiles and UX_Plugins.
            _Manager = new Manager();
            _Tray = new Tray();
            _Tray .Show();
            
            // CREATE TOOLS
            RecentFiles();
            PluginsMenu();
        }
		
		// DISPOSE
		public static void Dispose()
        {
            _SelectedNode = null;
            // Only the children of each root group are cleared; the group nodes themselves stay in
            // the window.
            foreach (TreeViewItem item in _Manager.UX_Exp_Root.Items)
            {
                item.Items.Clear();
            }

            // DISPOSE MEDIA
            List<LayoutDocument> doc_set = Docs.Values.ToList();
            // A copy is iterated because Close raises Closed, whose handler calls DocLayout_Closed
            // and removes the entry from Docs. Enumerating Docs itself while it shrinks would
            // throw.
            foreach (LayoutDocument item in doc_set)
            {
                item.Close();
            }
            // Both dictionaries are left null, so Load, which recreates them, must run before Add,
            // Delete or a double-click is used again.
            Docs = null;
            Tree = null;
        }
		
		// LOAD
		public static void Load(Data data)
        {
            // Fresh dictionaries discard the node and document entries of a previous project;
            // nodes already in the window are not removed here.
            Tree = new Dictionary<string, TreeViewItem>();
            Docs = new Dictionary<string, LayoutDocument>();

            if (BackController.ManMedia != null)
            {
                // Each stored media item is routed by its runtime type, and items of any other
                // type get no node. Passing load = true skips the CanAdd limit so a saved project
                // reloads, though AddDevice still refuses devices when SoftEdition is 0.
                foreach (var item in BackController.ManMedia)
                {
                    // Add Video to Tree
                    if (item.Value.MediaItem is DorbeVan.Manager.Core.Video)
                    {
                        AddVideo(item.Value.MediaItem as DorbeVan.Manager.Core.Video, true);
                    }
                    // Add Audio to Tree
                    else if (item.Value.MediaItem is DorbeVan.Manager.Core.Audio)
                    {
                        AddAudio(item.Value.MediaItem as DorbeVan.Manager.Core.Audio, true);
                    }
                    // Add Device to Tree
                    else if (item.Value.MediaItem is DorbeVan.Manager.Core.Device)
                    {
                        AddDevice(item.Value.MediaItem as DorbeVan.Manager.Core.Device, true);
                    }
                }
            }

            // Template views come from the loaded data rather than from BackController;
            // AddTemplateView registers each one into BackController.TemplateViews.
            if (data.TemplateViews != null)
            {
                foreach (var item in data.TemplateViews)
                {
                    // Add Template View to Tree
                    AddTemplateView(item.Value);
                }
            }
        }
		
		// SAVE
		public static void Save()
        {
        }
		
		// PLUGINS MENU
		public static void PluginsMenu()
        {
            // AUDIO PLUGINS
            Dictionary<String, MenuItem> PMAudio_Menu = PluginsMenu_PMAudio();
            // Each plugin kind gets one top-level submenu, which is added even when it has no
            // entries.
            MenuItem audio_item = new MenuItem { Header = "Audio" };
            foreach (var item in PMAudio_Menu)
            {
                audio_item.Items.Add(item.Value);
            }
            _Manager.UX_Plugins.Items.Add(audio_item);

            // VIDEO PLUGINS
            Dictionary<String, MenuItem> PMVideo_Menu = PluginsMenu_PMVideo();
            MenuItem video_item = new MenuItem { Header = "Video" };
            foreach (var item in PMVideo_Menu)
            {
                video_item.Items.Add(item.Value);
            }
            _Manager.UX_Plugins.Items.Add(video_item);

            // SERVICE PLUGINS
            Dictionary<String, MenuItem> PMService_Menu = PluginsMenu_PMService();
            MenuItem service_item = new MenuItem { Header = "Service" };
            foreach (var item in PMService_Menu)
            {
                service_item.Items.Add(item.Value);
            }
            _Manager.UX_Plugins.Items.Add(service_item);
        }

		/// <summary>
		/// Collects the menu of every video plugin that supplies one. A null Menu is skipped and
		/// only the first menu per key is kept. The audio and service versions below do the same
		/// over their own plugin sets.
		/// </summary>
		private static Dictionary<String, MenuItem> PluginsMenu_PMVideo()
        {
            var result = new Dictionary<string, MenuItem>();

            MenuItem plugin_menu_item;
            foreach (var item in PluginController.PMVideo)
            {
                // PluginMenu
                plugin_menu_item = item.Value.Menu;
                if (plugin_menu_item != null && !result.ContainsKey(item.Key))
                {
                    result.Add(item.Key, plugin_menu_item);
                }
            }

            return result;
        }

		private static Dictionary<String, MenuItem> PluginsMenu_PMAudio()
        {
            var result = new Dictionary<string, MenuItem>();

            MenuItem plugin_menu_item;
            foreach (var item in PluginController.PMAudio)
            {
                // PluginMenu
                plugin_menu_item = item.Value.Menu;
                if (plugin_menu_item != null && !result.ContainsKey(item.Key))
                {
                    result.Add(item.Key, plugin_menu_item);
                }
            }

            return result;
        }

		private static Dictionary<String, MenuItem> PluginsMenu_PMService()
        {
            var result = new Dictionary<string, MenuItem>();

            MenuItem plugin_menu_item;
            foreach (var item in PluginController.PMService)
            {
                // PluginMenu
                plugin_menu_item = item.Value.Menu;
                if (plugin_menu_item != null && !result.ContainsKey(item.Key))
                {
                    result.Add(item.Key, plugin_menu_item);
                }
            }

            return result;
        }
		
		// RECENT FILES
		public static void RecentFiles()
        {
            // Any exception is swallowed, leaving the menu filled only as far as it got.
            try
            {
                // Reversing puts the last entry of the settings list first, so that entry gets
                // number 1.
                var recent = BackController.Settings.RecentFiles.ToList();
                recent.Reverse();
                // The map is rebuilt on each call so it matches the menu, which is cleared just
                // below.
                _RecentFiles = new Dictionary<string, string>();

                int num = 1;
                _Manager.UX_RecentFiles.Items.Clear();
                foreach (var item in recent)
                {
                    String name = "";
                    // Paths over 14 characters are shortened to their first 3 and last 10
                    // characters. If the 20-character path "abcdefghijklmnopqrst" comes first, its
                    // header is "1. abc...klmnopqrst".
                    if (item.Length > 14)
                    {
                        name = num + ". " + item.Substring(0, 3) + "..." + item.Substring(item.Length - 10);
                    }
                    else
                    {
                        name = num + ". " + item;
                    }
                    // A path already shown is skipped, and num only advances for added entries, so
                    // numbering stays continuous across duplicates.
                    if (!_RecentFiles.ContainsValue(item))
                    {
                        MenuItem menu_item = new MenuItem();
                        menu_item.Click += new RoutedEventHandler(RecentFiles_Click);
                        menu_item.Header = name;
                        _RecentFiles.Add(name, item);
                        _Manager.UX_RecentFiles.Items.Add(menu_item);
                        num++;
                    }
                }
                _Manager.UX_RecentFiles.Items.Refresh();
            }
            catch (Exception)
            {
            }
        }

		private static void RecentFiles_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;

            // The header text is the lookup key, so it must match what RecentFiles stored. After
            // the file is opened, its path is saved as the current settings path.
            if (_RecentFiles.ContainsKey(item.Header.ToString()))
            {
                _Manager.OpenManager(_RecentFiles[item.Header.ToString()]);
                BackController.Settings.Path = _RecentFiles[item.Header.ToString()];
            }            
        }
		
		// ADD TREE ITEMS
		public static Boolean AddVideo(DorbeVan.Manager.Core.Video item, Boolean load = false)
        {
            // LIMITATION
            if (!load)
            {
                // Outside loading, BackController.CanAdd decides whether another item may be
                // added. A refusal returns false with no message.
                if (!BackController.CanAdd())
                {
                    return false;
                }
            }

            // ADD TO TREE
            if (!Tree.ContainsKey(item.Name))
            {
                TreeViewItem tvi = new TreeViewItem();
                tvi.Header = item.Name;
                tvi.Tag = item.Name;
                tvi.MouseDoubleClick += new MouseButtonEventHandler(Tree_MouseDoubleClick);
                tvi.ContextMenu = Video_Context(item);
                _Manager.UX_Exp_Video.Items.Add(tvi);
                _Manager.UX_Exp_Video.Items.SortDescriptions.Clear();
                // The sort description is reset and added again on each insert, so the group stays
                // ordered by name.
                _Manager.UX_Exp_Video.Items.SortDescriptions.Add(new SortDescription("Tag", ListSortDirection.Ascending));

                // ADD MEDIA ITEM
                BackController.AddMediaItem(item.Name, item);
                // ADD OBJECT
                Tree.Add(item.Name, tvi);
                
                return true;
            }
            else
            {
                // A duplicate name, even one used by another kind of item, is reported and nothing
                // is registered.
                MessageBox.Show(item.Name + " Name already exist, Use another name.");
                return false;
            }
        }

		/// <summary>
		/// Same steps as AddVideo, but the node goes under the audio group and gets the audio
		/// context menu.
		/// </summary>
		public static Boolean AddAudio(DorbeVan.Manager.Core.Audio item, Boolean load = false)
        {
            // LIMITATION
            if (!load)
            {
                if (!BackController.CanAdd())
                {
                    return false;
                }
            }

            // ADD TO TREE
            if (!Tree.ContainsKey(item.Name))
            {
                TreeViewItem tvi = new TreeViewItem();
                tvi.Header = item.Name;
                tvi.Tag = item.Name;
                tvi.MouseDoubleClick += new MouseButtonEventHandler(Tree_MouseDoubleClick);
                tvi.ContextMenu = Audio_Context(item);
                _Manager.UX_Exp_Audio.Items.Add(tvi);
                _Manager.UX_Exp_Audio.Items.SortDescriptions.Clear();
                _Manager.UX_Exp_Audio.Items.SortDescriptions.Add(new SortDescription("Tag", ListSortDirection.Ascending));

                // ADD MEDIA ITEM
                BackController.AddMediaItem(item.Name, item);
                // ADD OBJECT
                Tree.Add(item.Name, tvi);

                return true;
            }
            else
            {
                MessageBox.Show(item.Name + " Name already exist, Use another name.");
                return false;
            }
        }

		/// <summary>
		/// Same steps as AddVideo under the misc group, with one check first: when SoftEdition is 0
		/// no device is added, even during Load, and no message is shown.
		/// </summary>
		public static Boolean AddDevice(DorbeVan.Manager.Core.Device item, Boolean load = false)
        {
            // LIMITATION
            if (BackController.Settings.SoftEdition == 0)
            {
                return false;
            }
            if (!load)
            {
                if (!BackController.CanAdd())
                {
                    return false;
                }
            }

            // ADD TO TREE
            if (!Tree.ContainsKey(item.Name))
            {
                TreeViewItem tvi = new TreeViewItem();
                tvi.Header = item.Name;
                tvi.Tag = item.Name;
                tvi.MouseDoubleClick += new MouseButtonEventHandler(Tree_MouseDoubleClick);
                tvi.ContextMenu = Device_Context(item);
                _Manager.UX_Exp_Misc.Items.Add(tvi);
                _Manager.UX_Exp_Misc.Items.SortDescriptions.Clear();
                _Manager.UX_Exp_Misc.Items.SortDescriptions.Add(new SortDescription("Tag", ListSortDirection.Ascending));

                // ADD MEDIA ITEM
                BackController.AddMediaItem(item.Name, item);
                // ADD OBJECT
                Tree.Add(item.Name, tvi);

                return true;
            }
            else
            {
                MessageBox.Show(item.Name + " Name already exist, Use another name.");
                return false;
            }
        }
		
		// ADD TEMPLATE VIEW
		public static Boolean AddTemplateView(TemplateView item)
        {
            // ADD TO TREE
            if (!Tree.ContainsKey(item.Name))
            {
                // Template views skip the CanAdd limit and are stored in
                // BackController.TemplateViews instead of the media store. Delete later checks
                // both stores by name.
                TreeViewItem tvi = new TreeViewItem();
                tvi.Header = item.Name;
                tvi.Tag = item.Name;
                tvi.MouseDoubleClick += new MouseButtonEventHandler(Tree_MouseDoubleClick);
                tvi.ContextMenu = TemplateView_Context(item);
                _Manager.UX_Exp_Template.Items.Add(tvi);
                _Manager.UX_Exp_Template.Items.SortDescriptions.Clear();
                _Manager.UX_Exp_Template.Items.SortDescriptions.Add(new SortDescription("Tag", ListSortDirection.Ascending));

                // ADD MEDIA ITEM
                BackController.TemplateViews.Add(item.Name, item);
                // ADD OBJECT
                Tree.Add(item.Name, tvi);

                return true;
            }
            else
            {
                MessageBox.Show(item.Name + " Name already exist, Use another name.");
                return false;
            }
        }
		
		// TREE EVENTS
		private static void Tree_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            _SelectedNode = sender as TreeViewItem;
        }

		/// <summary>
		/// Opens a document for the clicked node unless one is already open under its name. The
		/// name is looked up first in the media store and then in the template views, and the new
		/// layout is recorded in Docs so DocLayout_Closed can remove it later.
		/// </summary>
		private static void Tree_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            TreeViewItem tvi = sender as TreeViewItem;

            String name = tvi.Tag.ToString();
            if (!Docs.ContainsKey(name))
            {
                // Any failure while building or opening a document is swallowed. Docs.Add is then
                // not reached, so another double-click tries again.
                try
                {
                    if (BackController.ManMedia.ContainsKey(name))
                    {
                        MediaItem media_item = BackController.ManMedia[name].MediaItem;
                        // Only audio and video items get a document, so double-clicking a device
                        // node opens nothing.
                        if (media_item != null)
                        {
                            // DOCUMENT AUDIO
                            if (media_item is DorbeVan.Manager.Core.Audio)
                            {
                                DorbeVan.Manager.Core.Audio audio = media_item as DorbeVan.Manager.Core.Audio;
                                Docs.Add(audio.Name, DocAudio_Open(audio));
                            }
                            // DOCUMENT VIDEO
                            if (media_item is DorbeVan.Manager.Core.Video)
                            {
                                DorbeVan.Manager.Core.Video video = media_item as DorbeVan.Manager.Core.Video;
                                Docs.Add(video.Name, DocVideo_Open(video));
                            }
                        }
                    }
                    else if (BackController.TemplateViews.ContainsKey(name))
                    {
                        TemplateView view = BackController.TemplateViews[name];
                        Docs.Add(view.Name, DocTemplate_Open(view));
                    }
                }
                catch (Exception)
                {
                }
            }
        }

		private static void Tree_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TreeViewItem tvi = sender as TreeViewItem;
                // Starts a move drag with the node as both source and data; failures are ignored.
                DragDrop.DoDragDrop(tvi, tvi, DragDropEffects.Move);
            }
            catch (Exception)
            {
            }
        }
		
		// VIDEO CONTEXT
		public static ContextMenu Video_Context(DorbeVan.Manager.Core.Video video)
        {
            // Builds the video node's menu: Start and Stop under Controls, then plugin entries,
            // Automation and Delete. The handlers capture the video object and read its Name only
            // when clicked.
            ContextMenu context = new ContextMenu();

            // ITEM CONTROLS
            MenuItem cont = new MenuItem { Header = "Controls" };
            MenuItem start = new MenuItem { Header = "Start" };
            start.Click += (a, b) =>
            {
                BackController.Start(video.Name);
            };
            cont.Items.Add(start);
            MenuItem stop = new MenuItem { Header = "Stop" };
            stop.Click += (a, b) =>
            {
                BackController.Stop(video.Name);
            };
            cont.Items.Add(stop);
            context.Items.Add(cont);
            context.Items.Add(new Separator());

            // ITEM PLUGINS
            MenuItem pplugins = new MenuItem { Header = "Plugins" };
            MenuItem plugin;
            // Each video plugin may add an entry for this item by name; a null result means the
            // plugin has none.
            foreach (var item in PluginController.PMVideo)
            {
                plugin = item.Value.ItemMenu(video.Name);
                if (plugin != null)
                {
                    pplugins.Items.Add(plugin);
                }
            }
            pplugins.Items.Add(new Separator());

            // ITEM SERVICE
            MenuItem pservices;
            // Service plugin entries go into the same Plugins submenu after its separator, not
            // into a menu of their own.
            foreach (var item in PluginController.PMService)
            {
                pservices = item.Value.ItemMenu(video.Name);
                if (pservices != null)
                {
                    pplugins.Items.Add(pservices);
                }
            }
            context.Items.Add(pplugins);
            context.Items.Add(new Separator());
            
            // ITEM AUTOMATION
            MenuItem automation = new MenuItem { Header = "Automation" };
            automation.Click += (a, b) =>
                {
                    // Each click opens a new automation window for this video.
                    AutoMediaWin au = new AutoMediaWin(video);
                    au.Show();
                };
            context.Items.Add(automation);
            context.Items.Add(new Separator());

            // ITEM DELETE
            MenuItem delete = new MenuItem { Header = "Delete" };
            // Delete asks for confirmation first and may remove the whole group the video belongs
            // to.
            delete.Click += (a, b) => { Delete_ContextClick(video.Name); };
            context.Items.Add(delete);

            return context;
        }

		/// <summary>
		/// Same layout as Video_Context, but fed by audio plugins, and it opens automation for the
		/// audio.
		/// </summary>
		public static ContextMenu Audio_Context(DorbeVan.Manager.Core.Audio audio)
        {
            ContextMenu context = new ContextMenu();

            // ITEM CONTROLS
            MenuItem cont = new MenuItem { Header = "Controls" };
            MenuItem start = new MenuItem { Header = "Start" };
            start.Click += (a, b) =>
            {
                BackController.Start(audio.Name);
            };
            cont.Items.Add(start);
            MenuItem stop = new MenuItem { Header = "Stop" };
            stop.Click += (a, b) =>
            {
                BackController.Stop(audio.Name);
            };
            cont.Items.Add(stop);
            context.Items.Add(cont);
            context.Items.Add(new Separator());

            // ITEM PLUGINS
            MenuItem pplugins = new MenuItem { Header = "Plugins" };
            MenuItem plugin;
            foreach (var item in PluginController.PMAudio)
            {
                plugin = item.Value.ItemMenu(audio.Name);
                if (plugin != null)
                {
                    pplugins.Items.Add(plugin);
                }
            }
            pplugins.Items.Add(new Separator());

            // ITEM SERVICE
            MenuItem pservices;
            foreach (var item in PluginController.PMService)
            {
                pservices = item.Value.ItemMenu(audio.Name);
                if (pservices != null)
                {
                    pplugins.Items.Add(pservices);
                }
            }
            context.Items.Add(pplugins);
            context.Items.Add(new Separator());

            // ITEM AUTOMATION
            MenuItem automation = new MenuItem { Header = "Automation" };
            automation.Click += (a, b) =>
            {
                AutoMediaWin au = new AutoMediaWin(audio);
                au.Show();
            };
            context.Items.Add(automation);
            context.Items.Add(new Separator());

            // ITEM DELETE
            MenuItem delete = new MenuItem { Header = "Delete" };
            delete.Click += (a, b) => { Delete_ContextClick(audio.Name); };
            context.Items.Add(delete);

            return context;
        }

		/// <summary>
		/// Template views and devices get only a Delete entry.
		/// </summary>
		public static ContextMenu TemplateView_Context(DorbeVan.Manager.Template.TemplateView template)
        {
            ContextMenu context = new ContextMenu();
            MenuItem delete = new MenuItem { Header = "Delete" };
            delete.Click += (a, b) => { Delete_ContextClick(template.Name); };
            context.Items.Add(delete);
            return context;
        }

		public static ContextMenu Device_Context(DorbeVan.Manager.Core.Device device)
        {
            ContextMenu context = new ContextMenu();

            // ITEM DELETE
            MenuItem delete = new MenuItem { Header = "Delete" };
            delete.Click += (a, b) => { Delete_ContextClick(device.Name); };
            context.Items.Add(delete);

            return context;
        }

		private static void propJPEGContexVideo_Click(object sender, RoutedEventArgs e)
        {
        }

		private static void propMJPEGContexVideo_Click(object sender, RoutedEventArgs e)
        {
        }
		
		// DELETE FILTER
		private static void Delete_ContextClick(String name)
        {
            // GET MEDIA ITEM
            MessageBoxResult result = MessageBox.Show("Delete this item?", "Delete", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                // Media items are deleted by group. With no group only this name is deleted;
                // otherwise every stored item with the same group id is deleted. For example,
                // deleting A when A and B share group "g1" removes both.
                if (BackController.ContainsMediaItem(name))
                {
                    String group_id = BackController.ManMedia[name].MediaItem.Group;
                    if (String.IsNullOrEmpty(group_id))
                    {
                        Delete(name);
                    }
                    else
                    {
                        // Keys are copied first because Delete removes entries from ManMedia
                        // during the loop.
                        List<String> keys = BackController.ManMedia.Keys.ToList();
                        foreach (var item in keys)
                        {
                            if (BackController.ManMedia[item].MediaItem.Group == group_id)
                            {
                                Delete(item);
                            }
                        }
                    }
                }
                else
                {
                    // Names not in the media store, such as template views, are deleted directly.
                    Delete(name);
                }
            }
        }
        /// <summary>
        /// Removes all state held under one name. Each step except the plugin cleanup checks its
        /// store first, so the method can run for every member of a group.
        /// </summary>
        private static void Delete(String name)
        {
            /// DOCUMENT
            // Documents, back-end storage, plugin state and the tree node are freed in that order,
            // all under the same name.
            if (Docs.ContainsKey(name))
            {
                // FREE DOCUMENT
                Docs[name].Close();
                // Close raises Closed, whose handler already calls DocLayout_Closed and removes
                // the entry, so the key is checked again before removing.
                if (Docs.ContainsKey(name))
                {
                    Docs.Remove(name);
                }
            }

            // MEMORY
            if (BackController.ContainsMediaItem(name))
            {
                // FREE MEDIA ITEM MEMORY
                BackController.RemoveMediaItem(name);
            }
            else if (BackController.TemplateViews.ContainsKey(name))
            {
                // FREE TEMPLATE VIEW MEMORY
                BackController.TemplateViews.Remove(name);
            }
            // Plugins are told to release per-item state for this name whether or not it was a
            // media item.
            PluginController.Dispose(name);
            
            /// TREE
            if (Tree.ContainsKey(name))
            {
                // FREE COMPONENTS
                TreeViewItem tvi = Tree[name];
                if (tvi.Items.Count > 0)
                {
                    tvi.Items.Clear();
                }

                TreeViewItem parent_tvi; 
                // Added nodes sit under a group node such as UX_Exp_Video, so the parent branch is
                // the usual path; otherwise removal from the root is tried.
                if (tvi.Parent is TreeViewItem)
                {
                    // ATTEMP TO REMOVE FROM PARENT
                    parent_tvi = (TreeViewItem)tvi.Parent;
                    parent_tvi.Items.Remove(tvi);
                }
                else
                {
                    // ATTEMP TO REMOVE FROM ROOT
                    _Manager.UX_Exp_Root.Items.Remove(tvi);
                }
                tvi = null;

                // FREE ELEMENT
                Tree.Remove(name);
            }
        }
		
        // DOCUMENT
			// TEMPLATE DOCUMENT
		private static LayoutDocument DocTemplate_Open(TemplateView template)
        {
            // DOC CONTROL
            DocTemplate doc_template = new DocTemplate(template);

            // DOC LAYOUT
            LayoutDocument doc_layout = new LayoutDocument();
            // The layout title shows the plain name, while the tree header is marked with
            // parentheses below to show that the document is open.
            doc_layout.Title = template.Name;
            doc_layout.Content = doc_template;
            // Closing the layout closes the control and then lets DocLayout_Closed drop the Docs
            // entry and unmark the node.
            doc_layout.Closed += new EventHandler((a, b) =>
            {
                doc_template.Close();
                DocLayout_Closed(template.Name);
            });

            _Manager.UX_Doc_Parent.Children.Add(doc_layout);

            // MARK
            if (Tree.ContainsKey(template.Name))
            {
                // For example, node "cam1" reads "(cam1)" while its document is open, and
                // DocLayout_Closed sets it back to "cam1".
                Tree[template.Name].Header = "(" + template.Name + ")";
            }

            return doc_layout;
        }
			// AUDIO DOCUMENT
		public static LayoutDocument DocAudio_Open(DorbeVan.Manager.Core.Audio audio)
        {
            // DOC CONTROL
            DocAudio doc_audio = new DocAudio(audio, audio.Name);

            // DOC LAYOUT
            LayoutDocument doc_layout = new LayoutDocument();
            doc_layout.Title = audio.Name;
            doc_layout.Content = doc_audio;
            doc_layout.Closed += new EventHandler((a, b) =>
                {
                    doc_audio.Close();
                    DocLayout_Closed(audio.Name);
                });
            // RESPONSE WHEN CLOSED
            doc_audio.Closing += new EventHandler((a, b) =>
                {
                    // When the control itself closes, the layout is closed as well, so the dock
                    // tab does not outlive its content.
                    doc_layout.Close();
                });
            // With StartOnOpen set, opening the document also starts the audio; closing the
            // document does not stop it here.
            if (BackController.Settings.StartOnOpen)
            {
                audio.Start();
            }
            // Adding the layout to UX_Doc_Parent is what makes the document appear in the dock.
            _Manager.UX_Doc_Parent.Children.Add(doc_layout);
            
            // MARK
            if (Tree.ContainsKey(audio.Name))
            {
                Tree[audio.Name].Header = "(" + audio.Name + ")";
            }

            return doc_layout;
        }
			// VIDEO DOCUMENT
		private static LayoutDocument DocVideo_Open(DorbeVan.Manager.Core.Video video)
        {
            // DOC CONTROL
            DocVideo doc_video = new DocVideo(video, video.Name);

            // DOC LAYOUT
            LayoutDocument doc_layout = new LayoutDocument();
            doc_layout.Title = video.Name;
            doc_layout.Content = doc_video;
            // Same wiring as the audio document: closing the layout closes the control and unmarks
            // the node, and closing the control closes the layout.
            doc_layout.Closed += new EventHandler((a, b) =>
            {
                doc_video.Close();
                DocLayout_Closed(video.Name);
            });
            // RESPONSE WHEN CLOSED
            doc_video.Closing += new EventHandler((a, b) =>
            {
                doc_layout.Close();
            });
            // As with audio, StartOnOpen starts the video when its document opens.
            if (BackController.Settings.StartOnOpen)
            {
                video.Start();
            }
            _Manager.UX_Doc_Parent.Children.Add(doc_layout);

            // MARK
            if (Tree.ContainsKey(video.Name))
            {
                Tree[video.Name].Header = "(" + video.Name + ")";
            }

            return doc_layout;
        }
			// WEBBROWSER DOCUMENT
		public static LayoutDocument DocWebBrowser_Open()
        {
            // This document is neither recorded in Docs nor tied to a tree node, so nothing tracks
            // or unmarks it when it closes.
            DocWebBrowser doc_wb = new DocWebBrowser();
            doc_wb.Go("http://www.google.com/");

            // DOC LAYOUT
            LayoutDocument doc_layout = new LayoutDocument();
            doc_layout.Title = "Test";
            doc_layout.Content = doc_wb;

            _Manager.UX_Doc_Parent.Children.Add(doc_layout);

            return doc_layout;
        }
			//DOCUMENT LAYOUT CONTROL
		private static void DocLayout_Closed(String name)
        {
            // Both lookups are guarded, so a name that is already gone from either dictionary is
            // ignored.
            if (Docs.ContainsKey(name))
            {
                Docs.Remove(name);
            }
            if (Tree.ContainsKey(name))
            {
                Tree[name].Header = name;
            }
        }
		
		// SHOW
		public static void ShowMain()
        {
            ShowManager();
        }

		public static void ShowManager()
        {
            // The window is shown only if Unlock succeeds, and a visible window counts as already
            // unlocked.
            if (Unlock())
            {
                _Manager.Show();
            }
        }

		public static void ShowAbout()
        {
            About about_win = new About();
            about_win.ShowDialog();
        }
		
		// START
		public static void StartAll()
        {
            // UNLOCK
            if (Unlock())
            {
                // Starting, stopping and the settings dialog below all require Unlock; a failed
                // password makes them do nothing.
                BackController.StartAll();
            }
        }
		
		// STOP
		public static void StopAll()
        {
            // UNLOCK
            if (Unlock())
            {
                BackController.StopAll();
            }
        }
		
		// SETTINGS
		public static void ShowSettings()
        {
            // UNLOCK
            if (Unlock())
            {
                SettingWin setting = new SettingWin();
                setting.ShowDialog();
            }
        }

		public static void Exit()
        {
            // UNLOCK
            if (Unlock())
            {
                // Exit also requires Unlock, so a failed password leaves the application running.
                // Otherwise the back-end writer is closed first, then the window, then the
                // application.
                BackController.WriterClose();
                _Manager.Close();
                // Closes the tray as the application exiting, which its FormClosing lets through.
                System.Windows.Forms.Application.Exit();
            }
        }
		
		// UNLOCK SOFTWARE
		public static Boolean Unlock()
        {
            // A visible manager means the user has already unlocked, so no password is asked
            // again.
            if (_Manager.IsVisible)
            {
                return true;
            }

            // SECURITY
            if (BackController.Settings.Lock && !String.IsNullOrEmpty(BackController.Settings.Password))
            {
                // GET PASSWORD
                String psswd = GetPassword("Software Unlock Password");

                // ATTEMP OF PASSWORD
                for (int i = 0; psswd != BackController.Settings.Password && i < 2; i++)
                {
                    // There are up to three tries in total: the first prompt above, then two
                    // retries. With wrong answers at i = 0 and i = 1 the prompts read "2 of 3" and
                    // "3 of 3", and at i = 2 the loop stops.
                    MessageBox.Show("Wrong Password, Retry");
                    psswd = GetPassword("Software Unlock Password, " + (i + 2) + " of 3 Attempt");
                }
                // Returns false only when a lock with a non-empty password is set and all three
                // tries fail. With no lock or an empty password, access is granted.
                if (psswd == BackController.Settings.Password)
                {
                    return true;
                }
                else
                {
                    MessageBox.Show("Wrong Password");
                    return false;
                }
            }
            return true;
        }

		private static String GetPassword(String title)
        {
            // Shows the prompt modally and returns the box's Password once the dialog has closed.
            PasswordBox pb = new PasswordBox(title);
            pb.ShowDialog();

            return pb.Password;
        }

        // LOG
		public static void WriteLog(Object sender, LogEventArgs e)
        {
            // Log events are raised on source, playback and timer threads; only the window's
            // thread may touch the pane, so the work is queued on its Dispatcher.
            _Manager.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                // Nothing is written while the log pane is missing, hidden or auto-hidden, so
                // entries raised at those times are dropped.
                if (_Manager.UX_Log != null && !_Manager.UX_Log.IsHidden && !_Manager.UX_Log.IsAutoHidden)
                {
                    // Each entry has the form time->source name->type->message, followed by a
                    // newline.
                    String log = e.DateTime + "->" + e.Name + "->" + e.Type + "->" + e.Log + "\n";
                    // The length limit is loose: once the text exceeds 500 characters, the next
                    // entry replaces it. At 510 characters the box then holds only the new entry,
                    // while at 480 the entry is appended even if that pushes the text well past
                    // 500.
                    if (_Manager.UX_Log_Text.Text.Length > 500)
                    {
                        _Manager.UX_Log_Text.Text = log;
                    }
                    else
                    {
                        _Manager.UX_Log_Text.Text += log;
                    }
                }
            }));
		}
	
		// UPDATE
		public static void CheckUpdate()
        {
            try
            {
                // The updater is looked for in the same folder as the running assembly.
                String dir = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
                // Four arguments are passed: a quoted product name, the number 11, the current
                // file version and "false". Any failure, such as the executable not being found,
                // is swallowed.
                Process.Start(new ProcessStartInfo
                {
                    FileName = dir + "\\DorbeVan.Update.exe",
                    Arguments =   "\"Intelligent Eye Manager\""
                                + " 11"
                                + " " + BackController.Settings.FileVersion.ToString()
                                + " false"
                });
            }
            catch (Exception)
            {
            }
        }
	}
}
