/*
 * Keeps open writers in a two-key map by name and plugin. It builds their output paths and closes
 * them at three levels: one pair, every pair under a name, or everything. Initialize must run
 * before any lookup, because it creates the map. Subclasses create and store the writers and
 * override Close(TWriter) to finish one writer. The broader Close overloads go through that
 * override and then drop the entries.
 */
using System;
using System.Collections.Generic;

using DorbeVan.Library.Lib1.Collections;
using DorbeVan.Manager;
using DorbeVan.Manager.Core;

namespace DorbeVan.Manager
{
    class BaseWriter<TWriter> 
    {
        protected MultiList<string, string, TWriter> _Writers;

        public virtual void Initialize()
        {
            _Writers = new MultiList<string, string, TWriter>();
        }

        public string GetFile(string name, string plugin)
        {
            // Builds the path OutputFolder\name\plugin and creates the folder if it is missing.
            // The file name is then a local "yyyyMMdd.HHmmss" stamp with no extension, which
            // callers add.
            string folder = BackController.Settings.OutputFolder + @"\" + name + @"\" + plugin;

            if (!System.IO.Directory.Exists(folder)) System.IO.Directory.CreateDirectory(folder);

            folder = folder + @"\" + DateTime.Now.ToString("yyyyMMdd'.'HHmmss");

            return folder;
        }


        public virtual void Close(TWriter writer)
        {
            
        }

        public virtual void Close(string name, string plugin)
        {
            try
            {
                var writer = _Writers.Get(name, plugin, default(TWriter));

                if (writer != null)
                {
                    // The null check covers reference types, and the comparison with
                    // default(TWriter) covers value types, where default is not null.
                    if (!Object.Equals(writer, default(TWriter)))
                    {
                        Close(writer);
                        // The entry is removed after closing, so a later Write opens a new file.
                        _Writers.Remove(name, plugin);
                    }
                }
            }
            catch (Exception e0)
            {
            }
        }

        public virtual void Close(string name)
        {
            try
            {
                var writerList = _Writers.Get(name, null);
                if (writerList != null)
                {
                    foreach (var i in writerList) Close(i.Value);
                    _Writers.Remove(name);
                }
            }
            catch (Exception e0)
            {
            }
        }
        
        public virtual void Close()
        {
            try
            {
                foreach (var i in _Writers.Items)
                    foreach (var j in i.Value) Close(j.Value);

                // The whole map is replaced by an empty one, so all entries are dropped together.
                Initialize();
            }
            catch (Exception e0)
            {
            }
        }

    }
}
