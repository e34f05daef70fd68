using System;
using System.Collections.Generic;
using System.IO;

namespace caltatra.DevTools
{
    /// <summary>
    /// Folder helpers; the special folders end with a separator, so that callers append names to them.
    /// </summary>
    public static class Folder
    {
        #region Methods
        public static bool Exists(string _path)
        {
            return !string.IsNullOrEmpty(_path) && Directory.Exists(_path);
        }

        public static bool Exists(string _path, string _subFolder)
        {
            // Path.Combine returns the sub folder alone when it is a rooted path.
            return !string.IsNullOrEmpty(_path) && Directory.Exists(Path.Combine(_path, _subFolder));
        }

        /// <summary>
        /// Creates the folder with all folders above it that are missing.
        /// </summary>
        public static void Create(string _path)
        {
            // No error when the folder already exists.
            Directory.CreateDirectory(_path);
        }

        /// <summary>
        /// Bytes of all files in the folder and its sub folders.
        /// </summary>
        public static long GetDirectorySize(string _path)
        {
            long size = 0;
            // Directory.GetFiles throws when the folder does not exist. The sum is a long, so it
            // holds sizes far past 4 GB.
            foreach (string file in Directory.GetFiles(_path, "*", SearchOption.AllDirectories))
            {
                size += new FileInfo(file).Length;
            }
            return size;
        }

        /// <summary>
        /// Names (without path) of the sub folders; an empty list when the folder does not exist.
        /// </summary>
        public static List<string> GetDirectoryNames(string _path)
        {
            List<string> result = new List<string>();
            if (!Exists(_path)) { return result; }

            foreach (string dir in Directory.GetDirectories(_path))
            {
                result.Add(Path.GetFileName(dir));
            }
            return result;
        }

        /// <summary>
        /// Bytes of the drive that holds the folder.
        /// </summary>
        public static long GetDirectoryCapacity(string _path)
        {
            // DriveInfo takes the root of the full path. A relative path is resolved against the
            // current directory first.
            return new DriveInfo(Path.GetFullPath(_path)).TotalSize;
        }

        /// <summary>
        /// Free bytes of the drive that holds the folder.
        /// </summary>
        public static long GetDirectoryFreeSpace(string _path)
        {
            return new DriveInfo(Path.GetFullPath(_path)).AvailableFreeSpace;
        }

        /// <summary>
        /// Free share of the drive that holds the folder, in percent.
        /// </summary>
        public static double GetDirectoryFreePercentage(string _path)
        {
            // Two separate drive queries, e.g. 50 GB free of 200 GB gives 25.0.
            return GetDirectoryFreeSpace(_path) * 100.0 / GetDirectoryCapacity(_path);
        }
        #endregion

        public static class SpecialFolders
        {
            /// <summary>
            /// Folder of the running program.
            /// </summary>
            public static string Application
            {
                get { return WithSeparator(AppContext.BaseDirectory); }
            }

            /// <summary>
            /// Root of the caltatra settings (and program logs) of the user.
            /// </summary>
            public static string CaltatraSettings
            {
                // DoNotVerify returns the path even when the folder does not exist yet; nothing is
                // created here.
                get { return WithSeparator(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "caltatra")); }
            }

            /// <summary>
            /// The user's documents.
            /// </summary>
            public static string Personal
            {
                get { return WithSeparator(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify)); }
            }

            /// <summary>
            /// Documents folder of a caltatra program, e.g. "TELID®soft 6\TELIDReport".
            /// </summary>
            public static string getCaltatraDocumentsFolder(string _appSubFolder)
            {
                // Personal already ends with a separator, so plain concatenation gives
                // "<documents>\caltatra" before the sub folder is combined.
                return WithSeparator(Path.Combine(Personal + "caltatra", _appSubFolder));
            }

            private static string WithSeparator(string _path)
            {
                // The separator is only added when missing, so calling this on a path that already
                // has one leaves it unchanged.
                if (!_path.EndsWith(Path.DirectorySeparatorChar.ToString())) { _path += Path.DirectorySeparatorChar; }
                return _path;
            }
        }
    }
}
