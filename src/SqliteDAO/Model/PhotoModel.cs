using System;

namespace SqliteDAO.Model
{
    public class PhotoModel
    {
        /// <summary>
        /// The photo's file name, e.g. "IMG_0001.HEIC", which names the exported file.
        /// </summary>
        public string Name { get; set; }
        public PhotoType Type { get; set; }
        /// <summary>
        /// The photo's file in the backup; for a user asset read off a connected phone, its path
        /// on the phone.
        /// </summary>
        public string BackupPath { get; set; }
        /// <summary>
        /// A thumbnail file of the photo on this machine.
        /// </summary>
        public string BackupThumbnailPath { get; set; }
        /// <summary>
        /// When the photo was taken, local time; the export keeps it where asked.
        /// </summary>
        public DateTime CreateDateTime { get; set; }
    }

    public enum PhotoType
    {
        /// <summary>
        /// A photo that a connected phone gives directly; other kinds are read from the backup.
        /// </summary>
        UserAsset,
    }
}
