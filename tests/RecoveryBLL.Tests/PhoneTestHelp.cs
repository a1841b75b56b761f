using RecoveryBLL.Utility;

namespace RecoveryBLL.Tests
{
    /// <summary>
    /// Scratch folders for the phone tests: the folder that plays the phone, files put on it, and
    /// a fresh export folder.
    /// </summary>
    internal static class PhoneTestHelp
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "rbll-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Writes a file at a device path under the phone folder and returns its local path.
        /// </summary>
        public static string Put(string phoneFolder, string devicePath, string text)
        {
            string localPath = Path.Combine(phoneFolder, devicePath.TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(localPath));
            File.WriteAllText(localPath, text);
            return localPath;
        }

        /// <summary>
        /// Starts a new export run in a fresh temp folder.
        /// </summary>
        public static void NewExportFolder()
        {
            RecoveryCaches caches = RecoveryCaches.CreateInstence();
            caches.CleanCaches();
            caches.ViewSetExportPath = NewFolder();
        }

        /// <summary>
        /// The export folder of the last Start call.
        /// </summary>
        public static string Exported(params string[] names)
        {
            return Path.Combine(new[] { RecoveryCaches.CreateInstence().SaveRecoveryPath }.Concat(names).ToArray());
        }
    }
}
