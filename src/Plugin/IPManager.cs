using System.Collections.Generic;
using System.Windows.Controls;

namespace DorbeVan.Plugin.Manager
{
    /// <summary>
    /// What the manager asks of every plugin: its name, the log and result it has to hand on,
    /// its settings (global and per input), its menus, and the release of what it holds.
    /// </summary>
    public interface IPManager
    {
        string Name { get; }

        bool HasLog { get; }
        string PopLog();

        bool HasResult { get; }
        string PopResult();

        Dictionary<string, string> Settings { get; set; }
        Dictionary<string, Dictionary<string, string>> ItemSettings { get; set; }

        MenuItem Menu { get; }
        MenuItem ItemMenu(string source);

        void DisposeItems();
        void Dispose(string source);
    }

    /// <summary>
    /// A video plugin: takes the message of one frame and returns the output frame (a Bitmap).
    /// </summary>
    public interface IPMVideo : IPManager
    {
        object Process(PluginMsg msg);
    }

    /// <summary>
    /// An audio plugin: takes the message of one buffer and returns the output buffer (a Wave).
    /// </summary>
    public interface IPMAudio : IPManager
    {
        object Process(PluginMsg msg);
    }

    /// <summary>
    /// A service plugin: offers commands (display name to command) that an automation step runs.
    /// </summary>
    public interface IPMService : IPManager
    {
        Dictionary<string, string> Commands { get; }
        string Process(PluginMsg msg, string command);
    }
}
