/*
 * Reads and writes objects of any XmlSerializer-compatible type as XML files, and places program
 * settings under the caltatra settings folder. Load and save catch every exception, trace its
 * message through Tracer and return false instead of throwing, so callers must test the result.
 * SaveSettings builds a path from the program's sub folder and the type's name, then hands it to
 * the same load and save methods.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace caltatra.DevTools.Serializer
{
    /// <summary>
    /// Objects to and from XML files (XmlSerializer).
    /// </summary>
    public static class XML
    {
        #region Methods
        public static bool LoadFromXML<T>(string _path, out T _obj)
        {
            _obj = default(T);
            try
            {
                // A missing file is a plain false with nothing traced, unlike a failed read.
                if (!System.IO.File.Exists(_path)) { return false; }
                using (FileStream fs = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    _obj = (T)new XmlSerializer(typeof(T)).Deserialize(fs);
                }
                // A file that deserializes to null also counts as a failed load.
                return _obj != null;
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(string.Format("XML load of {0} failed: {1}", _path, ex.Message));
                _obj = default(T);
                return false;
            }
        }

        public static bool SaveToXML<T>(string _path, T _obj)
        {
            // Overwrites any existing file and discards the error text.
            return SaveToXML(_path, _obj, true, out string _error);
        }

        /// <summary>
        /// Saves the object; with <paramref name="_overwrite"/> false an existing file is kept and the save fails.
        /// </summary>
        public static bool SaveToXML<T>(string _path, T _obj, bool _overwrite, out string _error)
        {
            _error = "";
            try
            {
                if (!_overwrite && System.IO.File.Exists(_path))
                {
                    _error = "File exists: " + _path;
                    return false;
                }
                string dir = Path.GetDirectoryName(_path);
                // Missing folders above the file are created, so a first save into a new settings
                // folder works. A bare file name has no folder part and skips this step.
                if (!string.IsNullOrEmpty(dir)) { Directory.CreateDirectory(dir); }

                // FileMode.Create truncates an existing file, so a failed serialization can leave
                // it partly written.
                using (FileStream fs = new FileStream(_path, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    new XmlSerializer(typeof(T)).Serialize(fs, _obj);
                }
                return true;
            }
            catch (Exception ex)
            {
                _error = ex.ToString();
                Tracer.WriteLine(string.Format("XML save of {0} failed: {1}", _path, ex.Message));
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Settings of a program: CaltatraSettings\&lt;app sub folder&gt;\&lt;type name&gt;.xml.
        /// </summary>
        public class SaveSettings
        {
            public static bool Load<T>(string _appSubFolder, out T _obj)
            {
                return LoadFromXML(GetPath<T>(_appSubFolder), out _obj);
            }

            public static bool Save<T>(string _appSubFolder, T _obj)
            {
                return SaveToXML(GetPath<T>(_appSubFolder), _obj);
            }

            internal static string GetPath<T>(string _appSubFolder)
            {
                // Only the type's short name is used, not its namespace, so two types with one
                // name share one file. For example, sub folder "App" and type Options give
                // CaltatraSettings + "App\Options.xml".
                return Folder.SpecialFolders.CaltatraSettings + _appSubFolder + "\\" + typeof(T).Name + ".xml";
            }
        }
    }
}
