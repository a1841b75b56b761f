using System;

namespace ToolsBag.Tool
{
    /// <summary>
    /// What the caller knows of the backups and the device: the iOS versions of the source
    /// backup and of the phone, and whether the source is an iCloud backup.
    /// </summary>
    public class InfoHelpSingle
    {
        private static readonly InfoHelpSingle _instance = new InfoHelpSingle();

        private InfoHelpSingle()
        {
        }

        public static InfoHelpSingle CreateInstence()
        {
            return _instance;
        }

        public bool IsiCloud9Backup { get; set; }
        /// <summary>
        /// iOS version of the source backup.
        /// </summary>
        public Version BackupiOSVersion { get; set; }
        /// <summary>
        /// iOS version of the phone, and so of its current backup.
        /// </summary>
        public Version IOSVersion { get; set; }
    }
}
