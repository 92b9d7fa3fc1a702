/*
 * A serializable automation step that adds a command string to the name, parameter, condition and
 * sort order held by AutoLogic.
 */
using System;
using System.Runtime.Serialization;

namespace DorbeVan.Manager.Automation
{
    [DataContract]
    public class AutoSecLogic : AutoLogic
    {
        [DataMember] public String Command;

        public AutoSecLogic(string name, string command, string parameter, AutoCond cond, int sort)
            : base(name, parameter, cond, sort)
        {
            this.Command = command;
        }



    }
}
