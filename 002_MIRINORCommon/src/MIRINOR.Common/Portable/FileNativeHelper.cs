/*
 * Static front for platform file services: Init stores an IFileNativeHelper, and OS type, base
 * path, bundle path, separator and resource copying all delegate to it, so Init must run first.
 * Reads and saves use System.IO directly, on paths built from those folders. Reads can come from
 * the bundle or the base folder, while saves always go under the base path. The Status variants
 * repeat the read and the save but return text describing the outcome instead of the content or a
 * boolean.
 */
using System;
using System.IO;
using MIRINOR.Common.Enums;

namespace MIRINOR.Common.Portable
{
    public class FileNativeHelper
    {
        public static IFileNativeHelper fm;

        public static void Init(IFileNativeHelper helper)
        {
            fm = helper;
        }

        public static OSType GetOSType()
        {
            return fm.GetOSType();
        }
        public static string GetBasePath()
        {
            return fm.GetBasePath();
        }

        public static string GetBundleAssetPath()
        {
            return fm.GetBundlePath();
        }

        public static string GetSeperator()
        {
            return fm.GetSeparator();
        }

        /// <summary>
        /// Opens synchronously with FileMode.Open, so a missing file throws FileNotFoundException;
        /// the stream is opened for reading and writing with no sharing, and the caller must
        /// dispose it.
        /// </summary>
        public static Stream GetFileStreamFromPathAsync(string path)
        {
            return File.Open(path, FileMode.Open);
        }

        /// <summary>
        /// Convenience method to help find the resource if it is necessary to use the URI as a reference
        /// </summary>
        /// <param name="file">Path to the resource, relative to the platform.</param>
        /// <returns></returns>
        public static Uri GenerateOSUri(string file)
        {
            // Android and iOS each get their own asset URI prefix, and every other OS type falls
            // through to the ms-appx Assets form; for example, 'img/a.png' on Android becomes the
            // android_asset path followed by img/a.png.
            var tos = fm.GetOSType();
            if (tos == OSType.Android) return new Uri("file:///android_asset/" + file);
            else if (tos == OSType.iOS) return new Uri("file://Resource/" + file);
            else return new Uri("ms-appx:///Assets/" + file);
        }

        public static string ReadBaseFile(string filename, bool readFromBundle)
        {
            string file;
            // readFromBundle selects the packaged asset folder; otherwise the base folder is used.
            if (readFromBundle)
            {
                file = Path.Combine(GetBundleAssetPath(), filename);
            }
            else
            {
                file = Path.Combine(GetBasePath(), filename);
            }
            // Returns an empty string when the file does not exist, the same result as an existing
            // empty file.
            if (!string.IsNullOrWhiteSpace(file) && File.Exists(file))
            {
                string contents = string.Empty;

                // StreamReader honours a byte order mark and otherwise reads the file as UTF-8.
                using (StreamReader stringReader = new StreamReader(file))
                {
                    contents = stringReader.ReadToEnd();
                }

                return contents;
            }

            return "";
        }

        public static string ReadBaseFileStatus(string filename, bool readFromBundle)
        {
            string file;
            if (readFromBundle)
            {
                file = Path.Combine(GetBundleAssetPath(), filename);
            }
            else
            {
                file = Path.Combine(GetBasePath(), filename);
            }
            if (!string.IsNullOrWhiteSpace(file) && File.Exists(file))
            {
                string contents = string.Empty;

                using (StreamReader stringReader = new StreamReader(file))
                {
                    contents = stringReader.ReadToEnd();
                }

                // A file holding 'abc' returns 'File read with content : abc'.
                return "File read with content : " + contents;
            }

            return "File Does not exists";
        }

        public static bool SaveBaseFile(string filename, string data)
        {
            try
            {
                // filename may include subfolders, such as 'cfg/user.json'; the directory check
                // below creates them under the base path.
                string file = Path.Combine(GetBasePath(), filename);

                // An existing file is removed first and the target folder is created if needed;
                // WriteAllText then writes UTF-8 without a byte order mark.
                if (File.Exists(file))
                {
                    File.Delete(file);
                }

                string dirName = Path.GetDirectoryName(file);
                if (!Directory.Exists(dirName))
                {
                    Directory.CreateDirectory(dirName);
                }
                File.WriteAllText(file, data);
                return true;
            }
            catch (Exception e)
            {
                // Every exception is logged at ERROR and turned into false, so callers never see
                // an exception from this method.
                DebugLog.Log("SaveBaseFile Exception: " + e.Message, DebugLogLevel.ERROR);
                return false;
            }
        }

        public static string SaveBaseFileStatus(string filename, string data)
        {
            try
            {
                string file = Path.Combine(GetBasePath(), filename);

                if (File.Exists(file))
                {
                    File.Delete(file);
                }

                string dirName = Path.GetDirectoryName(file);
                if (!Directory.Exists(dirName))
                {
                    Directory.CreateDirectory(dirName);
                }
                File.WriteAllText(file, data);
                // An empty string means success; on failure the full exception text, including the
                // stack trace, is returned and nothing is logged.
                return "";

            }
            catch (Exception e)
            {
                return e.ToString();
            }
        }

        public static bool CopyResourceToLocal(string asset, bool appversionchanged=false)
        {
            return fm.CopyResourceToLocal(asset, appversionchanged);
        }
    }
}
