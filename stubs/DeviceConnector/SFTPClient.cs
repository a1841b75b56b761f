// Stand-in for the phone's SSH file service: a local folder plays the device's file system.
using System;
using System.IO;

namespace DeviceConnector
{
    /// <summary>
    /// Downloads files off the phone over SSH. Remote paths are phone-style absolute paths read
    /// under the folder given at creation. Downloads return 0 when done, -39 when the disk is
    /// full and -10 on any other error.
    /// </summary>
    public class SFTPClient
    {
        private readonly iPhone _device;

        public SFTPClient(string rootFolder)
        {
            _device = new iPhone(rootFolder);
        }

        public bool Exsit(string remotePath)
        {
            return _device.ItemExists(remotePath);
        }

        public int DownloadFile(string remotePath, string localPath)
        {
            try
            {
                _device.CopyFileFromDevice(remotePath, localPath);
                return 0;
            }
            catch (Exception ex)
            {
                return ErrorCode(ex);
            }
        }

        /// <summary>
        /// Downloads the file and gives the local copy the creation time.
        /// </summary>
        public int DownloadFileHoldCreateTime(string remotePath, string localPath, DateTime createTime)
        {
            int result = DownloadFile(remotePath, localPath);
            if (result != 0)
            {
                return result;
            }
            try
            {
                File.SetCreationTime(localPath, createTime);
                return 0;
            }
            catch (Exception ex)
            {
                return ErrorCode(ex);
            }
        }

        /// <summary>
        /// -39 for a full disk (Windows error 112, or ENOSPC 28 elsewhere), -10 for anything else.
        /// </summary>
        private static int ErrorCode(Exception ex)
        {
            int code = ex.HResult & 0xFFFF;
            bool diskFull = ex is IOException && (code == 112 || (!OperatingSystem.IsWindows() && code == 28));
            return diskFull ? -39 : -10;
        }
    }
}
