using System;
using System.Drawing;
using System.IO;
using System.Linq;

using DorbeVan.Manager;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorbeVan.Manager.Tests
{
    /// <summary>
    /// BackController and its writers are static: each test gives them settings and an output
    /// folder of its own, and removes its inputs at the end.
    /// </summary>
    static class TestEnv
    {
        public static string Use(Editions edition, bool recordLog = false)
        {
            string folder = Path.Combine(Path.GetTempPath(), "dvtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            BackController.Settings = new Setting { OutputFolder = folder, SoftEdition = (int)edition, RecordLog = recordLog };
            BackController.WriterClose();
            return folder;
        }

        public static void Remove(params string[] names)
        {
            foreach (string name in names)
                BackController.RemoveMediaItem(name);
        }

        public static string[] Files(string folder, string name, string plugin)
        {
            string path = Path.Combine(folder, name, plugin);
            return Directory.Exists(path) ? Directory.GetFiles(path) : new string[0];
        }

        public static Bitmap Frame(int width, int height, Color color)
        {
            var bitmap = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bitmap))
                g.Clear(color);
            return bitmap;
        }

        /// <summary>
        /// Waits up to the timeout for the condition; true when it came.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            var until = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < until)
            {
                if (condition())
                    return true;
                System.Threading.Thread.Sleep(50);
            }
            return condition();
        }
    }
}
