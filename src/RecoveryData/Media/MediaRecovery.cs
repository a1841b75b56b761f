/*
 * Copies recovered media off a connected iPhone into the export folder that RecoveryCaches
 * prepares for the given RecoveryDataEnum, and reports progress through the counters and events
 * inherited from RecoveryBase. Each StartRecovery method rejects a null device or an empty list,
 * sets TotalCount to the items that have a source path, creates the export path, and then walks
 * the items, calling CheckSuspendThread and testing IsSkip before each one. Single files go
 * through TryCopyFileFromDevice, whose -39 result sets IsSkip, raises OnDiskSpaceException and
 * ends the run; folder books are zipped instead. When a run gets through, FailureCount is set to
 * TotalCount minus SuccessCount, so items never reached count as failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeviceConnector;
using SqliteDAO.Model.MediaModel;
using SqliteDAO.DeviceData;
using ToolsBag.SysLog;
using System.IO;
using ICSharpCode;
using RecoveryBLL.Utility;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData.Media
{
    public class MediaRecovery:RecoveryBase
    {
        #region constructor

        public MediaRecovery(AbstractData abstractData):base(abstractData)
        {
        }

        #endregion

        #region Public

        /// <summary>
        /// Returns false only when the input is unusable or the export path can't be created; copy
        /// failures still return true and show up in FailureCount, and the other StartRecovery
        /// methods follow the same rule.
        /// </summary>
        public  bool StartRecoveryRingtone(iPhone iphone, List<RingtoneModel> itemList, RecoveryDataEnum recoveryEnum)
        {
            LogMessager.WriteInfo("-------Start Recovery Ringtone--------");
            if (itemList == null || itemList.Count == 0 || iphone == null) return false;
            CurrCount = 0;
            // Items without a FilePath are left out of TotalCount and are later skipped without
            // touching CurrCount, so CurrCount can still reach TotalCount.
            var list = itemList.FindAll(p => { return !string.IsNullOrEmpty(p.FilePath); });
            TotalCount = list != null ? list.Count() : 0;
            RecoveryCaches cache = RecoveryCaches.CreateInstence();
            // The export path must exist before any target path is built from the cache; when it
            // can't be created the method returns false with TotalCount already set and nothing
            // copied.
            if (!cache.CreateRecoverExportPath(recoveryEnum)) return false;
            foreach (RingtoneModel model in itemList)
            {
                CheckSuspendThread();
                if (IsSkip) break;

                // The display name, not the device path, becomes the output name; if removing the
                // extension leaves nothing, the whole corrected name is used.
                var correctFileName = RecoveryHelp.CorrectFileName(model.Name);
                var targetFileName = Tools.TryGetFileNameWithoutExtension(correctFileName);
                if (string.IsNullOrEmpty(targetFileName))
                    targetFileName = correctFileName;
                // The extension is taken from Name here, whereas tracks and books take it from
                // their device path.
                var extName = Tools.TryGetExtension(model.Name);
                var targetPath = cache.CommonSaveFilePath(targetFileName, extName, true);
                var sourcePath = model.FilePath;
                if (!string.IsNullOrEmpty(sourcePath))
                {
                    var copyResult = TryCopyFileFromDevice(iphone, sourcePath, targetPath);
                    // Only a 0 result counts as success; -1 and -10 fall through, still advance
                    // CurrCount and end up in FailureCount.
                    if (copyResult == 0)
                    {
                        SuccessCount += 1;
                    }
                    else if (copyResult == -39)
                    {
                        IsSkip = true;
                        OnDiskSpaceException();
                        // The break comes before CurrCount is advanced, so the item that hit the
                        // full disk reports no progress.
                        break;
                    }
                    CurrCount += 1;
                    OnRecoveryCountProgress();
                }
            }
            // Example: with TotalCount 10, six copies succeeding and the disk filling on the
            // seventh, the loop stops and FailureCount is 10 - 6 = 4, covering the failed item and
            // the three never tried.
            FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            return true;
        }

        public bool StartRecoveryMedia(iPhone iphone, List<TrackFromSqlite> itemList, RecoveryDataEnum recoveryEnum)
        {
            LogMessager.WriteInfo("-------Start Recovery--------");
            if (itemList == null || itemList.Count == 0 || iphone == null) return false;
            CurrCount = 0;
            TotalCount = itemList.FindAll(p => { return !string.IsNullOrEmpty(p.FilePath); }).Count();
            LogMessager.WriteInfo(string.Format("Recovery {0} total count:{1},actually count:{2}. ", recoveryEnum,itemList.Count, TotalCount));
            RecoveryCaches cache = RecoveryCaches.CreateInstence();
            if (!cache.CreateRecoverExportPath(recoveryEnum)) return false;
            foreach (TrackFromSqlite model in itemList)
            {
                CheckSuspendThread();
                if (IsSkip) break;

                // The Title names the output file, while the extension at the next step comes from
                // the device FilePath.
                var correctFileName = RecoveryHelp.CorrectFileName(model.Title);
                var targetFileName = Tools.TryGetFileNameWithoutExtension(correctFileName);
                if(string.IsNullOrEmpty(targetFileName))
                    targetFileName = correctFileName;
                var extName = Tools.TryGetExtension(model.FilePath);
                var targetPath = cache.CommonSaveFilePath(targetFileName, extName, true);
                var sourcePath = model.FilePath;
                if (!string.IsNullOrEmpty(sourcePath))
                {
                    var copyResult = TryCopyFileFromDevice(iphone, sourcePath, targetPath);
                    if (copyResult == 0)
                    {
                        SuccessCount += 1;
                    }
                    else if (copyResult == -39)
                    {
                        IsSkip = true;
                        OnDiskSpaceException();
                        break;
                    }
                    else
                    {
                        // Unlike the ringtone, playlist and book loops, other failure codes are
                        // logged here before the item is counted.
                        LogMessager.WriteInfo("Media recovery failed:" + copyResult);
                    }
                    CurrCount += 1;
                    OnRecoveryCountProgress();
                }
            }
            FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            return true;
        }

        /// <summary>
        /// Copies each playlist's tracks into a folder named after the playlist, so a track that
        /// sits in several playlists is copied once for each of them.
        /// </summary>
        public bool StartRecoveryPlaylist(iPhone iphone, List<PlaylistFromSqlite> itemList, RecoveryDataEnum recoveryEnum)
        {
            LogMessager.WriteInfo("-------Start Recovery Playlist--------");
            if (itemList == null || itemList.Count == 0 || iphone == null) return false;
            CurrCount = 0;
            // TotalCount counts the tracks with a FilePath, as CurrCount and SuccessCount do.
            TotalCount = itemList.Sum(p => p.TrackList.FindAll(t => !string.IsNullOrEmpty(t.FilePath)).Count);
            RecoveryCaches cache = RecoveryCaches.CreateInstence();
            if (!cache.CreateRecoverExportPath(recoveryEnum)) return false;

            foreach (PlaylistFromSqlite playItem in itemList)
            {
                CheckSuspendThread();
                if (IsSkip) break;

                var trackList = playItem.TrackList;
                if (trackList != null && trackList.Count > 0)
                {
                    // The playlist folder is created only when it is missing, so a folder left
                    // from an earlier run is reused.
                    var targetFolder = cache.CommonSaveFilePath(playItem.Name, "", false);
                    if (!Directory.Exists(targetFolder))
                    {
                        try
                        {
                            Directory.CreateDirectory(targetFolder);
                        }
                        catch (Exception ex)
                        {
                            // 112 is the code TryCopyFileFromDevice maps to -39; here it stops the
                            // whole run by setting IsSkip and leaving the playlist loop, while any
                            // other error skips just this playlist, whose tracks then count in
                            // FailureCount.
                            if (ex.HResultPublic() == 112)
                            {
                                IsSkip = true;
                                break;
                            }
                            continue;
                        }
                    }
                    foreach (TrackFromSqlite model in trackList)
                    {
                        CheckSuspendThread();
                        // This break only leaves the track loop; the outer loop's IsSkip check
                        // then ends the run before the next playlist.
                        if (IsSkip) break;

                        var correctFileName = RecoveryHelp.CorrectFileName(model.Title);
                        var targetFileName = Tools.TryGetFileNameWithoutExtension(correctFileName);
                        if (string.IsNullOrEmpty(targetFileName))
                            targetFileName = correctFileName;
                        var extName = Tools.TryGetExtension(model.FilePath);
                        // CreatFilePath places the track inside the playlist folder instead of the
                        // export root.
                        var targetPath = cache.CreatFilePath(targetFolder, targetFileName, extName, true);
                        var sourcePath = model.FilePath;
                        if (!string.IsNullOrEmpty(sourcePath))
                        {
                            var copyResult = TryCopyFileFromDevice(iphone, sourcePath, targetPath);
                            if (copyResult == 0)
                            {
                                SuccessCount += 1;
                            }
                            else if (copyResult == -39)
                            {
                                IsSkip = true;
                                OnDiskSpaceException();
                                break;
                            }
                            CurrCount += 1;
                            OnRecoveryCountProgress();
                        }
                    }
                }
            }
            FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            return true;
        }

        #endregion
        #region ibook

        /// <summary>
        /// A book may be a single file or a folder on the device; folders are zipped into one
        /// archive and files are copied as they are.
        /// </summary>
        public bool StartRecoveryiBook(iPhone iphone, List<BookDataModal> itemList, RecoveryDataEnum recoveryEnum)
        {
            LogMessager.WriteInfo("-------Start Recovery iBook--------");
            if (itemList == null || itemList.Count == 0 || iphone == null) return false;
            CurrCount = 0;
            TotalCount = itemList.FindAll(p => { return !string.IsNullOrEmpty(p.BooksPath); }).Count();
            RecoveryCaches cache = RecoveryCaches.CreateInstence();
            if (!cache.CreateRecoverExportPath(recoveryEnum)) return false;
            foreach (BookDataModal model in itemList)
            {
                CheckSuspendThread();

                if (IsSkip) break;

                var correctFileName = RecoveryHelp.CorrectFileName(model.BooksName);
                var targetFileName = Tools.TryGetFileNameWithoutExtension(correctFileName);
                if (string.IsNullOrEmpty(targetFileName))
                    targetFileName = correctFileName;
                var extName = Tools.TryGetExtension(model.BooksPath);
                string targetPath = "";
                // For a folder book the target path is built from the corrected BooksName plus the
                // extension, bypassing CommonSaveFilePath.
                if (iphone.IsDirectory(model.BooksPath))
                {
                    targetPath = Path.Combine(cache.SaveRecoveryPath, correctFileName + extName);
                }
                else
                {
                    targetPath = cache.CommonSaveFilePath(targetFileName, extName, true);
                }
                var sourcePath = model.BooksPath;
                if (!string.IsNullOrEmpty(sourcePath))
                {
                    if (iphone.IsDirectory(model.BooksPath))
                    {
                        // A folder book is compressed from the device straight into targetPath,
                        // and SuccessCount only rises when CompressDeviceFolderFiles returns
                        // without throwing.
                        var zipClass = new DeviceZipClass(iphone);
                        try
                        {
                            zipClass.CompressDeviceFolderFiles(sourcePath, targetPath);
                            SuccessCount += 1;
                        }
                        catch (IOException ioex)
                        {
                            // The same 112 code that TryCopyFileFromDevice maps to -39 ends the
                            // run as a full disk; other IO errors and any other exception are only
                            // logged, and the book still advances CurrCount.
                            if (ioex.HResultPublic() == 112)
                            {
                                IsSkip = true;
                                OnDiskSpaceException();
                                break;
                            }
                            else
                            {
                                LogMessager.WriteInfo("Recovery Writer IOException:" + ioex.Message + "\r\nStackTrace:" + ioex.StackTrace);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogMessager.WriteInfo(string.Format("copy source [{0}] to [{1}] failed.", sourcePath, targetPath));
                            LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                            LogMessager.WriteInfo("Message:" + ex.Message);
                        }
                    }
                    else
                    {
                        var copyResult = TryCopyFileFromDevice(iphone, sourcePath, targetPath);
                        if (copyResult == 0)
                        {
                            SuccessCount += 1;
                        }
                        else if (copyResult == -39)
                        {
                            IsSkip = true;
                            OnDiskSpaceException();
                            break;
                        }
                        
                    }
                    // Progress advances for every book that has a path, whether it succeeded or
                    // not, except when a full disk broke out of the loop above.
                    CurrCount += 1;
                    OnRecoveryCountProgress();
                }
            }
            FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            return true;
        }

        #endregion

        #region
        /// <summary>
        /// Returns 0 on success, -1 with no device, -39 when the disk is full, and -10 when the
        /// file is not on the device or for other errors. Directory copy errors are logged only and
        /// still return 0.
        /// </summary>
        private int TryCopyFileFromDevice(iPhone iphone, string sourcePath, string targetPath)
        {
            var copyResult = 0;
            if (iphone == null) return -1;
            // Directories are tested before ItemExists, so a folder path is copied as a whole
            // tree.
            if (iphone.IsDirectory(sourcePath))
            {
                try
                {
                    iphone.CopyDirectoryFromDevice(sourcePath, targetPath);
                }
                catch (Exception e)
                {
                    LogMessager.WriteInfo(e.ToString());
                }
            }
            else if (iphone.ItemExists(sourcePath))
            {
                try
                {
                    // An existing file at the target is deleted first so the device copy writes a
                    // fresh file; if the delete fails, that is only logged and the copy is still
                    // attempted.
                    if (System.IO.File.Exists(targetPath))
                    {
                        try
                        {
                            System.IO.File.Delete(targetPath);
                            LogMessager.WriteInfo("File is exists:" + targetPath);
                        }
                        catch (Exception ex)
                        {
                            LogMessager.WriteInfo(ex.Message);
                        }
                    }
                    iphone.CopyFileFromDevice(sourcePath, targetPath);
                }
                catch (IOException ioex)
                {
                    // HResultPublic 112 becomes -39, the value every caller treats as a full disk;
                    // any other IO error becomes -10.
                    if (ioex.HResultPublic() == 112)
                    {
                        copyResult = -39;
                    }
                    else
                    {
                        copyResult = -10;
                    }
                    LogMessager.WriteInfo("Recovery Writer IOException:" + ioex.Message + "\r\nStackTrace:" + ioex.StackTrace);
                }
                catch (Exception ex)
                {
                    copyResult = -10;
                    LogMessager.WriteInfo(string.Format("copy source [{0}] to [{1}] failed.", sourcePath, targetPath));
                    LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                    LogMessager.WriteInfo("Message:" + ex.Message);
                }
            }
            else
            {
                // A path the device does not report as existing is never copied.
                copyResult = -10;
            }
            return copyResult;
        }

        #endregion

        #region impl override

        /// <summary>
        /// The general entry point is not supported; callers must use one of the typed
        /// StartRecovery methods above.
        /// </summary>
        public override bool StartRecoveryData()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Cache cleanup is likewise unsupported and throws if called.
        /// </summary>
        public override void CleanCachesData()
        {

            throw new NotSupportedException();
        }

        #endregion

    }
}
