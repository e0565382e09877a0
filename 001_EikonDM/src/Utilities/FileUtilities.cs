/*
 * Wraps a file-existence check and a top-level, pattern-filtered directory listing behind
 * IFileUtilities.
 */
using System.Collections.Generic;
using System.IO;
using EikonDM.Interfaces;

namespace EikonDM.Utilities
{
    internal class FileUtilities : IFileUtilities
    {
        public bool FileExist(string filePath)
        {
            return File.Exists(filePath);
        }

        public IEnumerable<FileInfo> GetFileList(string searchPattern, string path)
        {
            // A null or empty pattern or path, or an exception while setting up the enumeration,
            // yields an empty list, never null. Subdirectories are not searched.
            if (!string.IsNullOrEmpty(searchPattern) && !string.IsNullOrEmpty(path))
            {
                try
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(path);
                    return directoryInfo.EnumerateFiles(searchPattern, SearchOption.TopDirectoryOnly);
                }
                catch
                {
                    // ignored
                }
            }

            return new List<FileInfo>();
        }
    }
}
