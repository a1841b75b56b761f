using System;

namespace ToolsBag.PhotoTool
{
    public static class HEIFHelper
    {
        public static void Heic2Jpg(string extension, string heicPath, string fileName, DateTime createTime, string saveFolder)
        {
            throw new NotImplementedException();
        }

        public static void Heic2Jpg(string extension, string heicPath, string fileName, string saveFolder)
        {
            throw new NotImplementedException();
        }
    }
}
