using RecoveryBLL.RecoveryData;
using RecoveryBLL.Utility;

namespace RecoveryBLL.Tests
{
    /// <summary>
    /// Scratch folders for the file export tests.
    /// </summary>
    internal static class ExportScratch
    {
        /// <summary>
        /// Points the export caches at a fresh temp folder, with no run folder yet.
        /// </summary>
        public static RecoveryCaches NewExport()
        {
            RecoveryCaches caches = RecoveryCaches.CreateInstence();
            caches.CleanCaches();
            caches.ViewSetExportPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            return caches;
        }

        /// <summary>
        /// Points the export caches at a fresh temp folder that exists, and returns it.
        /// </summary>
        public static string NewExportFolder()
        {
            string folder = NewExport().ViewSetExportPath;
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A file holding the text, named as a backup names its files (no extension), outside the
        /// export folder.
        /// </summary>
        public static string BackupFile(string text)
        {
            string path = Path.Combine(RecoveryCaches.CreateInstence().ViewSetExportPath + "-backup", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }
    }

    /// <summary>
    /// Finds what an export wrote in the export folder.
    /// </summary>
    internal static class ExportFolder
    {
        /// <summary>
        /// The folder of a data type in the run folder, or the path of the given names below it.
        /// </summary>
        public static string TypeFolder(RecoveryDataEnum type, params string[] names)
        {
            string[] parts = new[] { RecoveryCaches.CreateInstence().CurrTransferFolder, type.ToString() };
            return Path.Combine(parts.Concat(names).ToArray());
        }

        /// <summary>
        /// Names of the files in a data type's folder, in ordinal order.
        /// </summary>
        public static string[] Files(RecoveryDataEnum type)
        {
            return Directory.GetFiles(TypeFolder(type)).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }
    }
}
