/*
 * Moves files between an iOS device and local zip archives using SharpZipLib.
 * CompressDeviceFolderFiles walks a device folder and streams each file into a new zip.
 * DecompressFileToDevice reads a zip and recreates its entries as files under a device folder. The
 * public methods open the zip stream fields and the private per-file helpers use them, so the
 * helpers only work inside those calls. Progress is reported through events: when a file starts
 * compressing, when a file starts decompressing, and for each chunk written while compressing.
 */
using DeviceConnector;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;
using System.Collections.Generic;

namespace RecoveryBLL.Utility
{
    public class DeviceZipClass
    {
        public DeviceZipClass(iPhone ipod)
        {
            _ipod = ipod;
        }

        public delegate void StartCompressFileHandler(string fileFullName);
        public event StartCompressFileHandler CompressFileEvent;

        public delegate void StartDecompressFileHandler(string fileFullName);
        public event StartDecompressFileHandler DecompressFileEvent;

        /// <summary>
        /// Raised with the source file length and the byte count of the latest chunk. One last call
        /// passes 0 once a file is finished.
        /// </summary>
        public delegate void FileProcessValueHandler(long fileLength, int byteCopy);
        public event FileProcessValueHandler FileProcessValueEvent;
        
        private iPhone _ipod;
        private ZipOutputStream _zipOutputStream;
        /// <summary>
        /// Number of leading characters cut from each device path to form its entry name; set by
        /// CompressDeviceFolderFiles.
        /// </summary>
        private int _zipedTopFolderIndex;
        private ZipInputStream _zipInputStream;
        private Crc32 crc = new Crc32();
        private List<iDeviceFileInfo> _iphoneFileList = new List<iDeviceFileInfo>();
        private int fileCopiedCount;
        /// <summary>
        /// Adds one device file as a zip entry. A file that fails to open or has zero length gets
        /// no entry and raises no events.
        /// </summary>
        private void CompressSingleFile(string iphoneFileName, string zipedFileName)
        {
            using (iDeviceFile iPhoneFile = new iDeviceFile(_ipod, iphoneFileName, OpenMode.Read))
            {
                if (iPhoneFile._openState == FileOpenState.StatusSuccessful && iPhoneFile.Length > 0)
                {
                    if (null != CompressFileEvent)
                    { 
                        CompressFileEvent(iphoneFileName); 
                    }

                    // The entry name is the device path minus its first _zipedTopFolderIndex
                    // characters, so entries are stored relative to the compressed folder.
                    ZipEntry entry = new ZipEntry(iphoneFileName.Substring(_zipedTopFolderIndex, iphoneFileName.Length - _zipedTopFolderIndex));
                    entry.DateTime = DateTime.Now;
                    entry.Size = iPhoneFile.Length;
                    _zipOutputStream.PutNextEntry(entry);
                    entry = null;
                    byte[] buffer = null;
                    // The buffer size follows the file size. Files over 512000 bytes use a
                    // 512000-byte buffer, files from 102401 to 512000 bytes use 102400 bytes, and
                    // anything smaller uses 50240 bytes. For example, a 300000-byte file is read
                    // as 102400, 102400 and 95200 bytes, and then 0 ends the loop.
                    if (iPhoneFile.Length > 512000)
                    {
                        buffer = new byte[512000]; 
                    }
                    else if(iPhoneFile.Length <= 512000 && iPhoneFile.Length > 102400)
                    {
                        buffer = new byte[102400]; 
                    }
                    else if (iPhoneFile.Length <= 102400)
                    {
                        buffer = new byte[50240]; 
                    }
                    int sizeRead;
                    do
                    {
                        buffer.Initialize();
                        sizeRead = iPhoneFile.Read(buffer, 0, buffer.Length);
                        if (sizeRead > 0)
                        {
                            _zipOutputStream.Write(buffer, 0, sizeRead);
                            if (null != FileProcessValueEvent)
                            {
                                FileProcessValueEvent(iPhoneFile.Length, sizeRead);
                            }
                        }
                    } while (sizeRead > 0);

                    // This final progress call, with sizeRead at 0, marks the end of the current
                    // file.
                    if (null != FileProcessValueEvent)
                    {
                        FileProcessValueEvent(iPhoneFile.Length, sizeRead);
                    } 

                    iPhoneFile.Close();
                    iPhoneFile.Dispose(); 
                    
                }
            }
        }

        public void CompressDeviceFolderFiles(string sourcePath, string zipedFileName)
        {
            fileCopiedCount = 0;
            if (_ipod == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(sourcePath) || string.IsNullOrEmpty(zipedFileName))
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("compress books path is null");

                return;
            }

            List<string> itemPathList = new List<string>();

            this._ipod.GetItemPaths(sourcePath, ref itemPathList);

            if (itemPathList != null && itemPathList.Count > 0)
            {
                // Each entry name skips the length of sourcePath plus two characters. With a
                // 6-character sourcePath, names start at index 8 of each item path.
                this._zipedTopFolderIndex = sourcePath.Length + 2;

                // FileMode.Create overwrites any existing archive with the same name.
                System.IO.Stream zipFileStream = System.IO.File.Open(zipedFileName, System.IO.FileMode.Create);
                _zipOutputStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(zipFileStream);

                for (int i = 0; i < itemPathList.Count; i++)
                {
                    CompressSingleFile(itemPathList[i], zipedFileName);
                }
                // Finish writes the zip central directory; without it the archive could not be
                // read back.
                _zipOutputStream.Finish();
                _zipOutputStream.Close();
            }
            else
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Not find files. stop compress!");
            }
        }

        public void DecompressFileToDevice(string decompressFolderName, string unZipedFileName)
        {
            // A missing archive throws, while an archive of zero length is silently ignored.
            if (!File.Exists(unZipedFileName))
            {
                throw new ArgumentException("decompress file not exist" + unZipedFileName);
            }

            FileInfo unZippedFile = new FileInfo(unZipedFileName);
            if (unZippedFile.Length > 0)
            {
                try
                {
                    _zipInputStream = new ZipInputStream(File.OpenRead(unZipedFileName));

                    DecompressZipedFile(decompressFolderName);

                    _zipInputStream.Close();
                }
                catch (IOException ex)
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("decompress file to device fail" + ex.ToString());
                    _zipInputStream?.Close();
                }
            }
        }

        private void DecompressZipedFile(string decompressFolderName)
        {
            ZipEntry zippedItem = _zipInputStream.GetNextEntry();

            // The target folder is created first so that entries at the archive root have a parent
            // folder.
            if (!_ipod.ItemExists(decompressFolderName))
            {
                _ipod.CreateDirectory(decompressFolderName);
            }
            while (zippedItem != null)
            {
                // Entries with a .. segment are skipped, so no file is written outside
                // decompressFolderName.
                if (!IsEntryInsideFolder(zippedItem.Name))
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("skip zip entry outside decompress folder:" + zippedItem.Name);
                    zippedItem = _zipInputStream.GetNextEntry();
                    continue;
                }

                string directorName = Path.GetDirectoryName(zippedItem.Name);

                // Backslashes in entry names become forward slashes for device paths. An entry at
                // the archive root has an empty directory part, so this path ends in a slash.
                string finalDirectorName = decompressFolderName + "/" + directorName.Replace("\\", "/");
                if (!_ipod.ItemExists(finalDirectorName))
                {
                    _ipod.CreateDirectory(finalDirectorName);
                }
                string fileName = Path.GetFileName(zippedItem.Name);

                string finalFileName = finalDirectorName + "/" + fileName;

                if (null != DecompressFileEvent)
                {
                    DecompressFileEvent(finalFileName);
                }

                DecompressSingleFile(finalFileName);

                zippedItem = _zipInputStream.GetNextEntry();
            }
        }

        /// <summary>
        /// Splits on both separators and rejects any segment that is exactly two dots. For example,
        /// a/../b.txt is refused, while a..b/c.txt is kept.
        /// </summary>
        private static bool IsEntryInsideFolder(string entryName)
        {
            foreach (string segment in entryName.Split('/', '\\'))
            {
                if (segment == "..")
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the current zip entry into a new device file, 2048 bytes at a time, until Read
        /// returns 0 or throws an IO error, then closes the device file.
        /// </summary>
        private void DecompressSingleFile(string deviceFullFileName)
        {
            iDeviceFile deviceFile = new iDeviceFile(_ipod, deviceFullFileName, OpenMode.Write);
            byte[] buffer = new byte[2048];

            // An IOException while reading or writing ends only this file, keeping what was
            // already written. The caller then moves on to the next entry.
            while (true)
            {
                int sizeRead = 0;
                try
                {
                    sizeRead = _zipInputStream.Read(buffer, 0, buffer.Length);
                    if (sizeRead > 0)
                    {
                        deviceFile.Write(buffer, 0, sizeRead);
                    }
                    else
                    {
                        break;
                    }
                }
                catch (IOException ex)
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("Decompress error:" + ex.ToString());
                    break;
                }
            }
            deviceFile.Close();
        }
    }
}
