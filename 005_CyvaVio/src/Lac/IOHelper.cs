/*
 * Empties a directory tree through the Microsoft.Experimental.IO long-path API, so paths longer
 * than MAX_PATH work. The root directory is kept, while every file and subdirectory inside it is
 * removed. Transient IOExceptions are retried every 25 ms until a timeout in milliseconds runs
 * out.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace CyvaVio.Lac
{
    // Helpers in order to deal with very long path (length > MAX_PATH)
    static class IOHelper
    {
        /// <summary>
        /// The timeout is in milliseconds and must be between 0 and 1000. With 0, the first
        /// IOException is rethrown at once; with 250, attempts repeat every 25 ms until about 250
        /// ms have passed.
        /// </summary>
        public static void EmptyDirectory(string path, double timeout)
        {
            bool needRetry = true;
            var timeStart = DateTime.Now;

            // TimeOut
            if (timeout < 0)
            {
                throw new ArgumentException("Directory deletion timeout value cannot be negative.", "timeout");

            }
            if (timeout > 1.0 * 1000)
            {
                throw new ArgumentException("Directory deletion timeout value cannot exceed 1s.", "timeout");
            }

            // empty directory name
            if (string.IsNullOrEmpty(path))
                return;

            // A missing directory is treated as already empty.
            if (!Microsoft.Experimental.IO.LongPathDirectory.Exists(path))
                return;

            do
            {
                try
                {
                    InternalEmptyDirectory(path, false);
                    needRetry = false;
                }
                catch (ArgumentException)
                {
                    // These catch clauses must stay before the IOException one.
                    // DirectoryNotFoundException and PathTooLongException derive from IOException
                    // and would otherwise be retried instead of rethrown.
                    throw;
                }
                catch (DirectoryNotFoundException)
                {
                    throw;
                }
                catch (UnauthorizedAccessException)
                {
                    throw;
                }
                catch (PathTooLongException)
                {
                    throw;
                }
                catch (IOException)
                {
                    // Elapsed time is measured from the first attempt, not from the last failure.
                    TimeSpan duration = DateTime.Now - timeStart;
                    if (duration.TotalMilliseconds >= timeout)
                        throw;

                    Thread.Sleep(25); // sleep 25ms before retry after failure
                }
            }
            while (needRetry);
        }

        /// <summary>
        /// The delete flag is false only for the root, so the root survives while each nested
        /// directory is deleted after its contents. The method returns false when the path does not
        /// exist.
        /// </summary>
        private static bool InternalEmptyDirectory(string path, bool delete)
        {
            if (Microsoft.Experimental.IO.LongPathDirectory.Exists(path))
            {
                // delete files
                foreach (string file in Microsoft.Experimental.IO.LongPathDirectory.EnumerateFiles(path))
                    Microsoft.Experimental.IO.LongPathFile.Delete(file);

                // enumerate sub directories
                foreach (string subDirPath in Microsoft.Experimental.IO.LongPathDirectory.EnumerateDirectories(path))
                    InternalEmptyDirectory(subDirPath, true);

                // delete directory
                if (delete)
                    Microsoft.Experimental.IO.LongPathDirectory.Delete(path);
                return true;
            }

            return false;
        }


        /// <summary>
        /// Throws DirectoryNotFoundException for a missing path. It returns false as soon as any
        /// file or subdirectory is found.
        /// </summary>
        private static bool IsDirectoryEmpty(string path)
        {
            if (!Microsoft.Experimental.IO.LongPathDirectory.Exists(path))
                throw new DirectoryNotFoundException(string.Format("Directory '{0}' not found", path));

            if (Microsoft.Experimental.IO.LongPathDirectory.EnumerateFiles(path).Count() > 0)
                return false;

            if (Microsoft.Experimental.IO.LongPathDirectory.EnumerateDirectories(path).Count() > 0)
                return false;

            return true;
        }
    }
}
