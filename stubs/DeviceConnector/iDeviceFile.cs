// Stand-in for the phone: a file of the local folder that plays the device's file system.
using System;
using System.IO;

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

    /// <summary>
    /// Named by DeviceZipClass for a list that it never fills.
    /// </summary>
    public class iDeviceFileInfo
    {
    }

    /// <summary>
    /// A file on the phone opened for reading, or created (emptied) for writing. Each Write goes
    /// straight to the file, so a writer that is never closed loses nothing.
    /// </summary>
    public class iDeviceFile : IDisposable
    {
        public FileOpenState _openState = FileOpenState.StatusFailed;

        private readonly string _localPath;
        private FileStream _readStream;

        public iDeviceFile(iPhone device, string path, OpenMode mode)
        {
            _localPath = device.LocalPath(path);
            try
            {
                if (mode == OpenMode.Read)
                {
                    _readStream = File.OpenRead(_localPath);
                }
                else
                {
                    File.Create(_localPath).Dispose();
                }
                _openState = FileOpenState.StatusSuccessful;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                _openState = FileOpenState.StatusFailed;
            }
        }

        /// <summary>
        /// The file's length in bytes, 0 when it could not be opened.
        /// </summary>
        public long Length
        {
            get { return _openState == FileOpenState.StatusSuccessful ? new FileInfo(_localPath).Length : 0; }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return _readStream.Read(buffer, offset, count);
        }

        /// <summary>
        /// Appends the bytes to the file.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            using (FileStream stream = new FileStream(_localPath, FileMode.Append, FileAccess.Write))
            {
                stream.Write(buffer, offset, count);
            }
        }

        public void Close()
        {
            if (_readStream != null)
            {
                _readStream.Dispose();
                _readStream = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
