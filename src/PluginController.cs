/*
 * Loads the video, audio and service plugins once, in the static constructor, into three
 * dictionaries keyed by plugin name. It then fans settings, item settings and disposal out across
 * all three. The Settings and ItemSettings getters merge every plugin's dictionaries into one map
 * keyed by plugin name, and the setters route each entry back to the plugin with that key. Load
 * applies saved item settings from Data, and DisposeItems and Dispose call each plugin in video,
 * audio, service order.
 */
#region using

using System.Collections.Generic;
using DorbeVan.Manager.Core;
using DorbeVan.Plugin.Loader;
using DorbeVan.Plugin.Manager;

#endregion

namespace DorbeVan.Manager {
    internal static class PluginController {
        #region Global Members

        /// <summary>
        /// Filled once by the static constructor and never reassigned here, so every member below
        /// sees the same plugin instances.
        /// </summary>
        public static Dictionary<string, IPMVideo> PMVideo;
        public static Dictionary<string, IPMAudio> PMAudio;
        public static Dictionary<string, IPMService> PMService;

        #endregion

        #region Init

        static PluginController() {
            //PMVideo
            var videoload = new LoadPMVideo();
            PMVideo = videoload.GetPlugins();

            //PMAudio
            var audioload = new LoadPMAudio();
            PMAudio = audioload.GetPlugins();

            //PMService
            var serviceload = new LoadPMService();
            PMService = serviceload.GetPlugins();
        }

        /// <summary>
        /// Has no body. Calling it triggers the static constructor, so plugin loading happens at
        /// this call rather than at the first use of another member.
        /// </summary>
        public static void Initialize() {}

        #endregion

        #region Plugin Settings

        public static Dictionary<string, Dictionary<string, string>> Settings {
            get {
                // A name found in more than one dictionary keeps the first non-null settings, in
                // video, audio, service order. Plugins whose Settings is null are left out.
                var settings = new Dictionary<string, Dictionary<string, string>>();

                foreach (var plugin in PMVideo) {
                    var pluginsettings = plugin.Value.Settings;
                    if (pluginsettings != null && !settings.ContainsKey(plugin.Key)) {
                        settings.Add(plugin.Key, pluginsettings);
                    }
                }

                foreach (var plugin in PMAudio) {
                    var pluginsettings = plugin.Value.Settings;
                    if (pluginsettings != null && !settings.ContainsKey(plugin.Key)) {
                        settings.Add(plugin.Key, pluginsettings);
                    }
                }

                foreach (var plugin in PMService) {
                    var pluginsettings = plugin.Value.Settings;
                    if (pluginsettings != null && !settings.ContainsKey(plugin.Key)) {
                        settings.Add(plugin.Key, pluginsettings);
                    }
                }

                return settings;
            }
            set {
                // Video wins over audio, but the service check is separate. A key present in both
                // PMVideo and PMService has the same dictionary assigned to both plugins. Null
                // values and unknown keys are skipped.
                foreach (var setting in value) {
                    if (setting.Value != null && PMVideo.ContainsKey(setting.Key)) {
                        PMVideo[setting.Key].Settings = setting.Value;
                    } else if (setting.Value != null && PMAudio.ContainsKey(setting.Key)) {
                        PMAudio[setting.Key].Settings = setting.Value;
                    }

                    if (setting.Value != null && PMService.ContainsKey(setting.Key)) {
                        PMService[setting.Key].Settings = setting.Value;
                    }
                }
            }
        }

        public static Dictionary<string, Dictionary<string, Dictionary<string, string>>> ItemSettings {
            get {
                var itemsettings = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();

                foreach (var plugin in PMVideo) {
                    var pluginsettings = plugin.Value.ItemSettings;
                    if (pluginsettings != null && !itemsettings.ContainsKey(plugin.Key)) {
                        itemsettings.Add(plugin.Key, pluginsettings);
                    }
                }

                foreach (var plugin in PMAudio) {
                    var pluginsettings = plugin.Value.ItemSettings;
                    if (pluginsettings != null && !itemsettings.ContainsKey(plugin.Key)) {
                        itemsettings.Add(plugin.Key, pluginsettings);
                    }
                }

                foreach (var plugin in PMService) {
                    var pluginsettings = plugin.Value.ItemSettings;
                    if (pluginsettings != null && !itemsettings.ContainsKey(plugin.Key)) {
                        itemsettings.Add(plugin.Key, pluginsettings);
                    }
                }

                return itemsettings;
            }
            set {
                // Unlike Settings, the three checks form one chain, so a key reaches only the
                // first dictionary that contains it, in video, audio, service order.
                foreach (var itemsetting in value) {
                    if (itemsetting.Value != null && PMVideo.ContainsKey(itemsetting.Key)) {
                        PMVideo[itemsetting.Key].ItemSettings = itemsetting.Value;
                    } else if (itemsetting.Value != null && PMAudio.ContainsKey(itemsetting.Key)) {
                        PMAudio[itemsetting.Key].ItemSettings = itemsetting.Value;
                    } else if (itemsetting.Value != null && PMService.ContainsKey(itemsetting.Key)) {
                        PMService[itemsetting.Key].ItemSettings = itemsetting.Value;
                    }
                }
            }
        }

        #endregion
        #region Load/Save/Dispose

        public static void Load(Data data) {
            // Only item settings are restored here. A null PluginItemSettings leaves the plugins'
            // current item settings as they are.
            if (data.PluginItemSettings != null) {
                ItemSettings = data.PluginItemSettings;
            }
        }

        /// <summary>
        /// Releases per-item state in every plugin; the plugins themselves stay in the
        /// dictionaries.
        /// </summary>
        public static void DisposeItems() {
            foreach (var plugin in PMVideo) {
                plugin.Value.DisposeItems();
            }

            foreach (var plugin in PMAudio) {
                plugin.Value.DisposeItems();
            }

            foreach (var plugin in PMService) {
                plugin.Value.DisposeItems();
            }
        }

        /// <summary>
        /// The same source string is passed to every plugin in all three dictionaries.
        /// </summary>
        public static void Dispose(string source) {
            foreach (var plugin in PMVideo) {
                plugin.Value.Dispose(source);
            }

            foreach (var plugin in PMAudio) {
                plugin.Value.Dispose(source);
            }

            foreach (var plugin in PMService) {
                plugin.Value.Dispose(source);
            }
        }

        #endregion
    }
}
