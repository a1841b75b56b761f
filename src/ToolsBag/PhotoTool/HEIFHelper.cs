using System;
using ImageMagick;
using RecoveryBLL.Utility;
using ToolsBag.SysLog;
using ToolsBag.Tool;

namespace ToolsBag.PhotoTool
{
    /// <summary>
    /// Writes a JPEG beside an exported HEIC photo, so that the photo opens where HEIC does not.
    /// </summary>
    public static class HEIFHelper
    {
        /// <summary>
        /// Writes saveFolder/fileName.jpg from the HEIC file at heicPath and gives it the creation
        /// (and last write) time. extension is the photo's own extension, as the caller found it.
        /// </summary>
        public static void Heic2Jpg(string extension, string heicPath, string fileName, DateTime createTime, string saveFolder)
        {
            string jpgPath = WriteJpg(heicPath, fileName, saveFolder);
            if (jpgPath != null)
            {
                Tools.TrySetCreateTime(jpgPath, createTime);
            }
        }

        /// <summary>
        /// Writes saveFolder/fileName.jpg from the HEIC file at heicPath. extension is the photo's
        /// own extension, as the caller found it.
        /// </summary>
        public static void Heic2Jpg(string extension, string heicPath, string fileName, string saveFolder)
        {
            WriteJpg(heicPath, fileName, saveFolder);
        }

        /// <summary>
        /// Returns the JPEG's path, or null when the HEIC could not be read or the JPEG not
        /// written. An existing file is kept: the JPEG then gets the first free name
        /// "fileName-1.jpg", "fileName-2.jpg" and so on.
        /// </summary>
        private static string WriteJpg(string heicPath, string fileName, string saveFolder)
        {
            try
            {
                string jpgPath = RecoveryCaches.CreateInstence().CreatFilePath(saveFolder, fileName, ".jpg", true);
                using (MagickImage image = new MagickImage(heicPath))
                {
                    image.Write(jpgPath, MagickFormat.Jpeg);
                }
                return jpgPath;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("convert heic [" + heicPath + "] to jpg failed:" + ex.Message);
                return null;
            }
        }
    }
}
