/*
 * Wraps one MediaItem with its schedule, automation block, storage id and storage kind for
 * data-contract serialization. Name and Sort pass through to the MediaItem. Save picks what to
 * persist from ManDB: "Local" returns this object, "SQL" returns a copy that carries the id and
 * kind, and any other value returns a copy that carries the schedule and automation block but not
 * the MediaItem. CompareTo orders items by Sort and then by Name.
 */
using System;
using System.Runtime.Serialization;

using Microsoft.Win32;

using DorbeVan.Library.Lib1.Information;
using DorbeVan.Manager.Core;
using DorbeVan.Manager.Automation;
using DorbeVan.Manager.Template;
using DorbeVan.Plugin.Manager;
using DorbeVan.Manager.Properties;

namespace DorbeVan.Manager
{
    [DataContract]
    class ManagerMedia
    {

        [DataMember] public MediaItem MediaItem;

        [DataMember] public Schedule Schedule;
        [DataMember] public AutoBlock AutoBlock;
        [DataMember] public int ManDBId;
        /// <summary>
        /// With no MediaItem, Name reads as "" and Sort as 0, and setting either one does nothing.
        /// </summary>
        [DataMember] public string Name { get { return MediaItem != null ? MediaItem.Name : "" ; }  set { if (MediaItem != null) MediaItem.Name = value; } }
        [DataMember] public int Sort { get { return MediaItem != null ? MediaItem.Sort : 0; } set { if (MediaItem != null) MediaItem.Sort = value; } }
        [DataMember] public string ManDB = "Local";

        public ManagerMedia Load()
        {
            return this;
        }
        public ManagerMedia Save()
        {
            if (ManDB == "Local") return this;
            else if (ManDB == "SQL") return new ManagerMedia { Name = Name, ManDBId = ManDBId, ManDB = ManDB };
            else return new ManagerMedia { Name = Name, Schedule = Schedule, AutoBlock = AutoBlock, ManDBId = ManDBId, ManDB = ManDB };
        }
        public int CompareTo(ManagerMedia item, bool asc = true)
        {
            if (asc)
            {
                // Sort decides first. Names break ties. For example, Sort 1 against 2 gives -1,
                // and equal Sorts with "A" against "B" give a negative result. The descending
                // branch swaps the operands.
                return Sort == item.Sort ? Name.CompareTo(item.Name) : Sort.CompareTo(item.Sort);
            }
            else
            {
                return Sort == item.Sort ? item.Name.CompareTo(Name) : item.Sort.CompareTo(Sort);
            }
        }

        public void Dispose()
        {
            if (MediaItem != null) MediaItem.Dispose();
        }

    }
}
