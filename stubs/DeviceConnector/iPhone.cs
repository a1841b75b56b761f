// Stand-in for the phone: a local folder plays the device's file system.
using System.Collections.Generic;
using System.IO;

namespace DeviceConnector
{
    /// <summary>
    /// The connected phone. Device paths are phone-style absolute paths such as
    /// "/Media/iTunes_Control/Music/F00/x.mp3" and are read under the folder given at creation.
    /// </summary>
    public class iPhone
    {
        private readonly string _rootFolder;

        public iPhone(string rootFolder)
        {
            _rootFolder = rootFolder;
        }

        /// <summary>
        /// The local path of a device path, or null for an empty path.
        /// </summary>
        internal string LocalPath(string devicePath)
        {
            if (string.IsNullOrEmpty(devicePath))
            {
                return null;
            }
            return Path.Combine(_rootFolder, devicePath.TrimStart('/'));
        }

        public bool ItemExists(string path)
        {
            string localPath = LocalPath(path);
            return localPath != null && (File.Exists(localPath) || Directory.Exists(localPath));
        }

        public bool IsDirectory(string path)
        {
            string localPath = LocalPath(path);
            return localPath != null && Directory.Exists(localPath);
        }

        /// <summary>
        /// Creates the folder and any missing folders above it.
        /// </summary>
        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(LocalPath(path));
        }

        /// <summary>
        /// Adds every file under the folder, at any depth, as the folder's path, "//" and the
        /// file's path relative to the folder, e.g. "/Books/a.epub//OPS/c.html": DeviceZipClass
        /// names a zip entry after what follows the first sourcePath.Length + 2 characters.
        /// </summary>
        public void GetItemPaths(string path, ref List<string> itemPaths)
        {
            if (!IsDirectory(path))
            {
                return;
            }
            string localPath = LocalPath(path);
            foreach (string file in Directory.GetFiles(localPath, "*", SearchOption.AllDirectories))
            {
                itemPaths.Add(path + "//" + Path.GetRelativePath(localPath, file).Replace('\\', '/'));
            }
        }

        /// <summary>
        /// Copies a device file to a local file, overwriting it; throws as File.Copy does when
        /// either side is missing.
        /// </summary>
        public void CopyFileFromDevice(string devicePath, string localPath)
        {
            File.Copy(LocalPath(devicePath), localPath, true);
        }

        /// <summary>
        /// Copies a device folder and everything under it to a local folder.
        /// </summary>
        public void CopyDirectoryFromDevice(string devicePath, string localPath)
        {
            string sourceFolder = LocalPath(devicePath);
            Directory.CreateDirectory(localPath);
            foreach (string folder in Directory.GetDirectories(sourceFolder, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.Combine(localPath, Path.GetRelativePath(sourceFolder, folder)));
            }
            foreach (string file in Directory.GetFiles(sourceFolder, "*", SearchOption.AllDirectories))
            {
                File.Copy(file, Path.Combine(localPath, Path.GetRelativePath(sourceFolder, file)), true);
            }
        }
    }
}
