/*
 * Event payload that carries an action's name, its Act and a Boolean value, all set once by the
 * constructor.
 */
using System;

namespace DorbeVan.Manager.Automation
{
    public class ActionsEventArgs : EventArgs
    {
        public String Name;
        public Act Actions;
        public Boolean Value;

        public ActionsEventArgs(String name, Act actions, Boolean value)
        {
            Name = name;
            Actions = actions;
            Value = value;
        }
    }
}
