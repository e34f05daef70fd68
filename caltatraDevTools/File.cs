using System.Collections.Generic;
using System.IO;

namespace caltatra.DevTools
{
    /// <summary>
    /// File helpers; the lists hold the file names without their folder.
    /// </summary>
    public static class File
    {
        public static bool Exists(string _path)
        {
            return System.IO.File.Exists(_path);
        }

        /// <summary>
        /// Names of the files in <paramref name="_folder"/> (and its sub folders when <paramref name="_recursive"/>) that match the pattern, e.g. "*.xml".
        /// An empty list when the folder does not exist.
        /// </summary>
        public static List<string> GetFileNames(string _folder, string _searchPattern, bool _recursive)
        {
            List<string> result = new List<string>();
            if (string.IsNullOrEmpty(_folder) || !Directory.Exists(_folder)) { return result; }

            // Only the name is kept, so with recursion files of the same name in different sub
            // folders appear more than once.
            foreach (string fullName in Directory.GetFiles(_folder, _searchPattern, _recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
            {
                result.Add(Path.GetFileName(fullName));
            }
            return result;
        }

        public static List<string> GetFileNames(string _folder, string _searchPattern)
        {
            // Top folder only.
            return GetFileNames(_folder, _searchPattern, false);
        }

        public static List<string> GetFileNames(string _folder, bool _recursive)
        {
            // "*" matches every file name.
            return GetFileNames(_folder, "*", _recursive);
        }
    }
}
