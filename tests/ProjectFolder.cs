using System;
using System.IO;
using Xunit;

// The editor keeps its open project, its singletons and the native libraries' state in statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PageTurnEditor.Tests
{
    static class ProjectFolder
    {
        /// <summary>Writes a new project folder of CSV files, each given as its name and text.</summary>
        public static string Write(params (string file, string text)[] files)
        {
            string dir = Path.Combine(Path.GetTempPath(), "pageturn-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (var (file, text) in files)
            {
                string path = Path.Combine(dir, file);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, text);
            }
            return dir;
        }
    }
}
