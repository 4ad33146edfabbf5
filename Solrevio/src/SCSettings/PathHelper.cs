/*
 * Normalizes directory paths by removing trailing separators; null or empty input comes back
 * unchanged.
 */
using System.IO;

namespace SCSettings
{
    internal static class PathHelper
    {
        internal static string TrimEndingDirectorySeparator(string directoryPath)
        {
            if (string.IsNullOrEmpty(directoryPath))
            {
                return directoryPath;
            }

            // Only the separator kind found last is trimmed, all its trailing copies at once; on
            // Windows a root such as "C:\" becomes "C:".
            if (directoryPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                return directoryPath.TrimEnd(Path.DirectorySeparatorChar);
            }

            if (directoryPath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                return directoryPath.TrimEnd(Path.AltDirectorySeparatorChar);
            }

            return directoryPath;
        }
    }
}
