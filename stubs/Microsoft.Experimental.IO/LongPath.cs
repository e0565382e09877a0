// Stand-in for the Microsoft.Experimental.IO long-path library, which no package registry here
// serves: the members CyvaVio.Core calls, doing the work through System.IO.
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Experimental.IO
{
    public static class LongPathDirectory
    {
        public static bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        public static IEnumerable<string> EnumerateFiles(string path)
        {
            return Directory.EnumerateFiles(path);
        }

        public static IEnumerable<string> EnumerateDirectories(string path)
        {
            return Directory.EnumerateDirectories(path);
        }

        /// <summary>
        /// Removes an empty directory; throws IOException when it still holds anything.
        /// </summary>
        public static void Delete(string path)
        {
            Directory.Delete(path);
        }
    }

    public static class LongPathFile
    {
        public static void Delete(string path)
        {
            File.Delete(path);
        }
    }
}
