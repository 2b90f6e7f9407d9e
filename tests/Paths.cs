using System;
using System.IO;

namespace SOLLATRA.Tests
{
    static class Paths
    {
        /// <summary>The checkout root, found upwards from the test assembly.</summary>
        public static readonly string Root = Find(AppDomain.CurrentDomain.BaseDirectory);

        static string Find(string dir)
        {
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }
}
