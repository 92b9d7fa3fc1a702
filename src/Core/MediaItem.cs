using System;
using System.Runtime.Serialization;

namespace DorbeVan.Manager.Core
{
    /// <summary>
    /// An input or device the manager holds. Only its settings are DataMembers; what runs it is
    /// made on Start, so an item read back from a file starts like a new one.
    /// </summary>
    [DataContract]
    public abstract class MediaItem
    {
        [DataMember] public string Name;
        [DataMember] public string Group;
        [DataMember] public int Sort;

        protected MediaItem(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Orders by Sort, then by Name on ties; asc false swaps both comparisons.
        /// </summary>
        public int CompareTo(MediaItem item, bool asc = true)
        {
            if (asc)
                return Sort == item.Sort ? string.Compare(Name, item.Name) : Sort.CompareTo(item.Sort);
            else
                return Sort == item.Sort ? string.Compare(item.Name, Name) : item.Sort.CompareTo(Sort);
        }

        public virtual void Dispose()
        {
        }
    }
}
