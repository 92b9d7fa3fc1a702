/*
 * Describes automation steps and the containers that run them. AutoLogic holds a name, parameter,
 * condition and integer sort key. AutoServiceLogic adds a Command string on top of these.
 * AutoBlock keeps the steps in a list, orders them by sort key, and is its own non-generic
 * enumerator, so foreach walks the Block list through a single shared position.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Collections;
using System.Linq;
namespace DorbeVan.Manager.Automation
{   
   [DataContract()]
    public class AutoLogic
    {
        [DataMember]
        public string Name;
        [DataMember]
        public string Parameter;
        [DataMember]
        public int Sort;
        [DataMember]
        public AutoCond Cond;

        public AutoLogic(string name, string parameter, AutoCond cond, int sort =0)
        {
            Name = name;
            Parameter = parameter;
            Sort =sort;
            Cond = cond;
        }
    }

    [DataContract()]
    public class AutoBlock : IEnumerator
    {
        [DataMember]
        public string Source;
        [DataMember]
        public List<AutoLogic> Block;
        public AutoBlock() 
        {
            Block = new List<AutoLogic>();
        }

        public void Add(AutoLogic logic)
        {
            Block.Add(logic);
        }

        public void RemoveAll()
        {
            // Swaps in a new list rather than clearing the old one, so code still holding the
            // earlier Block list keeps its items.
            Block = new List<AutoLogic>();
        }

        public void Sort()
        {
            // Orders by ascending Sort key. List.Sort is not stable, so steps with equal keys may
            // swap places.
            Block.Sort((a, b) => a.Sort.CompareTo(b.Sort));
        }

        /// <summary>
        /// Starts at -1, before the first element; MoveNext advances it and Reset puts it back.
        /// </summary>
        private Int32 _Position = -1;

        public Object Current
        {
            get
            {
               // Reads the item at the current position; before the first MoveNext the position is
               // -1 and ElementAt throws.
               return Block.ElementAt(_Position);
            }
        }

        public bool MoveNext()
        {
            // Increments before comparing. With two steps the calls give 0 true, 1 true, then 2
            // false, and the position stays past the end until Reset.
            return ++_Position < Block.Count;
        }
        
        public void Reset()
        {
            _Position = -1;
        }

        /// <summary>
        /// The block is its own enumerator, put back before the first element for each foreach.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            Reset();
            return this;
        }
    }

    [DataContract]
    public class AutoServiceLogic : AutoLogic
    {
        [DataMember]
        public string Command;

        public AutoServiceLogic(string name, string command, string parameter, AutoCond cond, int sort)
            : base(name, parameter, cond, sort)
        {
            Command = command;
        }
    }
}
