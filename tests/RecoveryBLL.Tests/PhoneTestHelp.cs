namespace RecoveryBLL.Tests
{
    /// <summary>
    /// Files put on the folder that plays the phone.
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
    }
}
