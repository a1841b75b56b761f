using RecoveryBLL.Utility;

namespace RecoveryBLL.Tests
{
    /// <summary>
    /// Files put on the folder that plays the phone, and what an export wrote.
    /// </summary>
    internal static class PhoneTestHelp
    {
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
        /// The export folder of the last Start call.
        /// </summary>
        public static string Exported(params string[] names)
        {
            return Path.Combine(new[] { RecoveryCaches.CreateInstence().SaveRecoveryPath }.Concat(names).ToArray());
        }
    }
}
