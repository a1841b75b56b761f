// Stand-in for the phone's SSH file service: a local folder plays the device's file system.
using System;

namespace DeviceConnector
{
    public class SFTPClient
    {
        public SFTPClient(string rootFolder) { throw new NotImplementedException(); }
        public bool Exsit(string remotePath) { throw new NotImplementedException(); }
        public int DownloadFile(string remotePath, string localPath) { throw new NotImplementedException(); }
        public int DownloadFileHoldCreateTime(string remotePath, string localPath, DateTime createTime) { throw new NotImplementedException(); }
    }
}
