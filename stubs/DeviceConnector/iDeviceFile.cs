// Stand-in for the phone: a file of the local folder that plays the device's file system.
using System;

namespace DeviceConnector
{
    public enum OpenMode
    {
        Read,
        Write,
    }

    public enum FileOpenState
    {
        StatusSuccessful,
        StatusFailed,
    }

    public class iDeviceFileInfo
    {
    }

    public class iDeviceFile : IDisposable
    {
        public FileOpenState _openState;

        public iDeviceFile(iPhone device, string path, OpenMode mode) { throw new NotImplementedException(); }
        public long Length { get { throw new NotImplementedException(); } }
        public int Read(byte[] buffer, int offset, int count) { throw new NotImplementedException(); }
        public void Write(byte[] buffer, int offset, int count) { throw new NotImplementedException(); }
        public void Close() { throw new NotImplementedException(); }
        public void Dispose() { throw new NotImplementedException(); }
    }
}
