using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DorbeVan.Manager.Core
{
    /// <summary>
    /// An item that is controlled rather than watched: it shows in the device tree and takes
    /// commands from automation steps.
    /// </summary>
    [DataContract]
    public class Device : MediaItem
    {
        [DataMember] public string Category;

        public Device(string name) : base(name) { }
    }

    /// <summary>
    /// A device an AutoSecLogic step can command: Commands maps the display name to the command.
    /// </summary>
    public interface ISecondary
    {
        Dictionary<string, string> Commands { get; }
        string Process(SecondaryMsg msg, string command);
    }

    /// <summary>
    /// What a secondary command is given: the last plugin result and the step's parameter.
    /// </summary>
    public class SecondaryMsg
    {
        public string Result;
        public string Parameter;

        public SecondaryMsg(string result, string parameter)
        {
            Result = result;
            Parameter = parameter;
        }
    }

    /// <summary>
    /// A service as a saved item, named by the saved-file contract.
    /// </summary>
    [DataContract]
    public class Service : Device
    {
        public Service(string name) : base(name) { }
    }
}
