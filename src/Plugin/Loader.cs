using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using DorbeVan.Plugin.Manager;

namespace DorbeVan.Plugin.Loader
{
    /// <summary>
    /// Finds the plugins the user has put in the program's Plugins folder: an instance of every
    /// public class implementing T in its DLLs, keyed by the plugin's name. A missing folder, a
    /// DLL that does not load or a class that does not construct is passed over.
    /// </summary>
    public class PluginLoader<T> where T : class
    {
        private readonly Func<T, string> _Key;

        public PluginLoader(Func<T, string> key)
        {
            _Key = key;
        }

        public Dictionary<string, T> GetPlugins()
        {
            var plugins = new Dictionary<string, T>();
            string folder = Path.Combine(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName, "Plugins");

            if (!Directory.Exists(folder))
                return plugins;

            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                try
                {
                    foreach (Type type in Assembly.LoadFrom(file).GetExportedTypes())
                    {
                        if (type.IsClass && !type.IsAbstract && typeof(T).IsAssignableFrom(type))
                        {
                            T plugin = (T)Activator.CreateInstance(type);
                            string key = _Key(plugin);
                            if (!plugins.ContainsKey(key))
                                plugins.Add(key, plugin);
                        }
                    }
                }
                catch (Exception)
                { }
            }

            return plugins;
        }
    }

    public class LoadPMVideo : PluginLoader<IPMVideo>
    {
        public LoadPMVideo() : base(plugin => plugin.Name) { }
    }

    public class LoadPMAudio : PluginLoader<IPMAudio>
    {
        public LoadPMAudio() : base(plugin => plugin.Name) { }
    }

    public class LoadPMService : PluginLoader<IPMService>
    {
        public LoadPMService() : base(plugin => plugin.Name) { }
    }
}
