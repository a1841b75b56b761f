// Stand-in for the phone: a local folder plays the device's file system.
using System;
using System.Collections.Generic;

namespace DeviceConnector
{
    public class iPhone
    {
        public iPhone(string rootFolder)
        {
            throw new NotImplementedException();
        }

        public bool ItemExists(string path) { throw new NotImplementedException(); }
        public bool IsDirectory(string path) { throw new NotImplementedException(); }
        public void CreateDirectory(string path) { throw new NotImplementedException(); }
        public void GetItemPaths(string path, ref List<string> itemPaths) { throw new NotImplementedException(); }
        public void CopyFileFromDevice(string devicePath, string localPath) { throw new NotImplementedException(); }
        public void CopyDirectoryFromDevice(string devicePath, string localPath) { throw new NotImplementedException(); }
    }
}
