/*
 * Declares a file-existence check and a listing of the files in a directory that match a search
 * pattern.
 */
using System.Collections.Generic;
using System.IO;

namespace EikonDM.Interfaces
{
    public interface IFileUtilities
    {
        // Return if the file exist
        bool FileExist(string filePath);

        IEnumerable<FileInfo> GetFileList(string searchPattern, string path);
    }
}
