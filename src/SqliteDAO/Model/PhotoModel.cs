using System;

namespace SqliteDAO.Model
{
    public class PhotoModel
    {
        public string Name { get; set; }
        public PhotoType Type { get; set; }
        public string BackupPath { get; set; }
        public string BackupThumbnailPath { get; set; }
        public DateTime CreateDateTime { get; set; }
    }

    public enum PhotoType
    {
        UserAsset,
    }
}
