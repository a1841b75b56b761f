using System;
using System.IO;
using ToolsBag.SysLog;

namespace ToolsBag.Tool
{
    /// <summary>
    /// File helpers that report failures as codes instead of throwing: 0 on success, -39 when
    /// the disk is full, -10 on other errors.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// Windows "not enough space on the disk" error code.
        /// </summary>
        private const int DiskFullCode = 112;
        /// <summary>
        /// ENOSPC, the same error on Linux and macOS.
        /// </summary>
        private const int UnixDiskFullCode = 28;

        public static string TryGetFileNameWithoutExtension(string fileName)
        {
            try
            {
                return Path.GetFileNameWithoutExtension(fileName);
            }
            catch (Exception)
            {
                return fileName;
            }
        }

        public static string TryGetExtension(string fileName)
        {
            try
            {
                return Path.GetExtension(fileName);
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static int TryCopyFile(string sourcePath, string targetPath)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(targetPath)));
                File.Copy(sourcePath, targetPath, true);
                return 0;
            }
            catch (IOException ex)
            {
                LogMessager.WriteInfo("TryCopyFile IoException:" + ex.Message);
                return HResultPublic(ex) == DiskFullCode ? -39 : -10;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("copy source [{0}] to [{1}] failed. {2}", sourcePath, targetPath, ex.Message));
                return -10;
            }
        }

        /// <summary>
        /// Copies the file and gives the copy the creation (and last write) time.
        /// </summary>
        public static int TryCopyFileHoldCreateTime(string sourcePath, string targetPath, DateTime createTime)
        {
            int result = TryCopyFile(sourcePath, targetPath);
            if (result == 0)
            {
                TrySetCreateTime(targetPath, createTime);
            }
            return result;
        }

        /// <summary>
        /// Gives the file the creation (and last write) time; a failure is only logged.
        /// </summary>
        public static void TrySetCreateTime(string filePath, DateTime createTime)
        {
            try
            {
                File.SetCreationTime(filePath, createTime);
                File.SetLastWriteTime(filePath, createTime);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("set file time failed:" + ex.Message);
            }
        }

        /// <summary>
        /// True when the file is gone afterwards, also when it was never there.
        /// </summary>
        public static bool TryDeleteFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("delete file failed:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The Windows error code of an exception (the low 16 bits of its HResult); the disk-full
        /// error of other systems reads as its Windows code, 112.
        /// </summary>
        public static int HResultPublic(this Exception ex)
        {
            int code = ex.HResult & 0xFFFF;
            if (!OperatingSystem.IsWindows() && code == UnixDiskFullCode)
            {
                return DiskFullCode;
            }
            return code;
        }

        /// <summary>
        /// The folder of the running program.
        /// </summary>
        public static string GetStartupPath()
        {
            return AppContext.BaseDirectory;
        }
    }
}
