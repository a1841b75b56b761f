/*
 * Copies photo, thumbnail and photo-video files from a connected device, a local backup or an SFTP
 * server into the export folder prepared by RecoveryCaches, keeping progress and result counters
 * on the base class. Each Start method resets CurrCount, sets TotalCount and creates the export
 * path, then walks the list. For each item it checks for suspension and IsSkip, builds a target
 * name from the corrected photo name, copies the file, and updates SuccessCount, CurrCount and
 * progress. A copy result of -39 raises OnDiskSpaceException, sets IsSkip and stops the loop.
 * After the loop, FailureCount is TotalCount minus SuccessCount, so items never reached or never
 * copied all count as failures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeviceConnector;
using RecoveryBLL.Utility;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsBag.PhotoTool;
using ToolsBag.SysLog;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData.Photos
{
    public class PhotosRecovery : RecoveryBase
    {
        public PhotosRecovery(AbstractData abstractData)
            : base(abstractData)
        { 
        }

        /// <summary>
        /// Only logs and returns false; real exports go through the Start methods below that take a
        /// photo list.
        /// </summary>
        public override bool StartRecoveryData()
        {
            LogMessager.WriteInfo("-------Start Recovery Photos--------");
            return false;
        }

        /// <summary>
        /// 文件导出CES路径
        /// </summary>
        /// <param name="iphone"></param>
        /// <param name="photosList"></param>
        /// <returns></returns>
        public bool StartRecoveryPhotos(iPhone iphone, List<PhotoModel> photosList, bool isKeepCreateDate)
        {
            LogMessager.WriteInfo("-------Start Recovery Photos--------");

            // A null or empty list returns false before the counters are reset, and a failure to
            // create the export folder also returns false. Otherwise the method returns true
            // whatever the copy results were.
            if (photosList == null || photosList.Count == 0)
            {
                return false;
            }

            this.CurrCount = 0;
            // Only items with a BackupPath are counted, matching the loop, which skips items
            // without one and never advances CurrCount for them. For example, 10 items of which 8
            // have a BackupPath give a TotalCount of 8.
            this.TotalCount = photosList.FindAll(p => !string.IsNullOrEmpty(p.BackupPath)).Count();

            RecoveryCaches recoveryCaches = RecoveryCaches.CreateInstence();
            if (!recoveryCaches.CreateRecoverExportPath(RecoveryDataEnum.Photos))
            {
                return false;
            }

            foreach (var phototAsset in photosList)
            {
                // Called before each item, then IsSkip is tested, so an IsSkip already set when an
                // item is reached ends the loop before that item is copied.
                CheckSuspendThread();
                if (this.IsSkip)
                {
                    break;
                }

                // The name without extension comes from the corrected name, falling back to the
                // whole corrected name when nothing can be extracted. The extension, however, is
                // taken from the raw Name, and both are passed to CommonSaveFilePath to get the
                // target path.
                string name = RecoveryHelp.CorrectFileName(phototAsset.Name);
                string recordName = Tools.TryGetFileNameWithoutExtension(name);
                if (string.IsNullOrEmpty(recordName))
                {
                    recordName = name;
                }
                string extension = Tools.TryGetExtension(phototAsset.Name);

                string targetPath = recoveryCaches.CommonSaveFilePath(recordName, extension, true);
                string sourcePath = phototAsset.BackupPath;
                if (!string.IsNullOrEmpty(sourcePath))
                {
                    // User assets are pulled straight from the connected device; any other type,
                    // or a null device, is copied from the local backup instead.
                    if (phototAsset.Type == PhotoType.UserAsset && iphone != null)
                    {
                        int res = 0;
                        if (isKeepCreateDate)
                        {
                            // With isKeepCreateDate set, the device copy also sets the copied
                            // file's creation time to CreateDateTime; both variants return the
                            // same codes.
                            res = TryCopyFileFromDeviceHoldCreateTime(iphone, sourcePath, targetPath, phototAsset.CreateDateTime);
                        }
                        else
                        {
                            res = TryCopyFileFromDevice(iphone, sourcePath, targetPath);
                        }
                        // Only 0 counts as a success, and only -39 stops the run. Other codes,
                        // such as -10 for a file missing on the device, fall through and show up
                        // as failures in the final count.
                        if (res == 0)
                        {
                            this.SuccessCount++;

                        }
                        else if (res == -39)
                        {
                            this.IsSkip = true;
                            OnDiskSpaceException();
                            break;
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(sourcePath))
                        {
                            sourcePath = phototAsset.BackupThumbnailPath;
                        }
                        // When the full-size backup file is absent locally, the thumbnail path is
                        // used instead, so a thumbnail may be exported under the original name and
                        // extension.
                        if (!File.Exists(sourcePath))
                        {
                            sourcePath = phototAsset.BackupThumbnailPath;
                        }
                        if (File.Exists(sourcePath))
                        {
                            int res = 0;
                            if (isKeepCreateDate)
                            {
                                // Local copies use Tools helpers whose result codes are read the
                                // same way as the device copy's: 0 for success and -39 to stop.
                                res = Tools.TryCopyFileHoldCreateTime(sourcePath, targetPath, phototAsset.CreateDateTime);
                                // HEIC conversion runs only after a successful copy, and nothing
                                // it returns is checked, so res alone decides whether the item
                                // counts as a success.
                                if (res == 0 && extension.ToLower().Equals(".heic"))
                                {
                                    //复制原图时完成对heic格式文件转为jpg
                                    HEIFHelper.Heic2Jpg(extension, targetPath, recordName, phototAsset.CreateDateTime, recoveryCaches.SaveRecoveryPath);
                                }
                            }
                            else
                            {
                                res = Tools.TryCopyFile(sourcePath, targetPath);
                                if (res == 0 && extension.ToLower().Equals(".heic"))
                                {
                                    //复制原图时完成对heic格式文件转为jpg
                                    HEIFHelper.Heic2Jpg(extension, targetPath, recordName, recoveryCaches.SaveRecoveryPath);
                                }
                            }

                            if (res == 0)
                            {
                                this.SuccessCount++;

                            }
                            else if (res == -39)
                            {
                                this.IsSkip = true;
                                OnDiskSpaceException();
                                break;
                            }
                        }
                    }
                    
                    // Progress advances for every item with a BackupPath, copied or not, except
                    // when the loop breaks on -39.
                    this.CurrCount++;
                    OnRecoveryCountProgress();
                }
            }

            // For example, a TotalCount of 8 and 5 successes give a FailureCount of 3; after a -39
            // break, the unvisited items are included in those failures too.
            this.FailureCount = Convert.ToInt32(this.TotalCount) - this.SuccessCount;

            return true;
        }

        /// <summary>
        /// 文件导出CES路径
        /// </summary>
        /// <param name="sftpClient"></param>
        /// <param name="photosList"></param>
        /// <returns></returns>
        public bool StartRecoverySftpPhotos(SFTPClient sftpClient, List<PhotoModel> photosList, bool isKeepCreateDate)
        {
            LogMessager.WriteInfo("-------Start Recovery Sftp Photos--------");

            if (photosList == null || photosList.Count == 0)
            {
                return false;
            }
            this.CurrCount = 0;
            // Counted the same way as the local copy: only entries that have a BackupPath.
            this.TotalCount = photosList.FindAll(p => !string.IsNullOrEmpty(p.BackupPath)).Count();

            RecoveryCaches recoveryCaches = RecoveryCaches.CreateInstence();
            if (!recoveryCaches.CreateRecoverExportPath(RecoveryDataEnum.Photos))
            {
                return false;
            }

            foreach (var phototAsset in photosList)
            {
                CheckSuspendThread();
                if (this.IsSkip)
                {
                    break;
                }

                string name = RecoveryHelp.CorrectFileName(phototAsset.Name);
                string recordName = Tools.TryGetFileNameWithoutExtension(name);
                if (string.IsNullOrEmpty(recordName))
                {
                    recordName = name;
                }
                string extension = Tools.TryGetExtension(phototAsset.Name);

                string targetPath = recoveryCaches.CommonSaveFilePath(recordName, extension, true);
                string sourcePath = phototAsset.BackupPath;
                if (!string.IsNullOrEmpty(sourcePath))
                {
                    // A null client, or a path the server reports as absent, copies nothing but
                    // still advances progress, so the item ends up in FailureCount.
                    if (sftpClient != null && sftpClient.Exsit(sourcePath))
                    {
                        try
                        {
                            //copy sourcePath to targetPath
                            int ret = 0;
                            if (isKeepCreateDate)
                            {
                                // Both download calls follow the same convention: 0 is a success
                                // and -39 stops the run.
                                ret = sftpClient.DownloadFileHoldCreateTime(sourcePath, targetPath, phototAsset.CreateDateTime);
                            }
                            else
                            {
                                ret = sftpClient.DownloadFile(sourcePath, targetPath);
                            }
                            if (ret == 0)
                            {
                                this.SuccessCount++;
                            }
                            else if (ret == -39)
                            {
                                OnDiskSpaceException();
                                this.IsSkip = true;
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            // Download exceptions are logged and swallowed, so one bad file does
                            // not abort the batch; the item is counted in progress but not as a
                            // success.
                            LogMessager.WriteInfo("Download file from sftp Exception：" + e.Message);
                        }

                    }

                    this.CurrCount++;
                    OnRecoveryCountProgress();
                }
            }

            this.FailureCount = Convert.ToInt32(this.TotalCount) - this.SuccessCount;

            return true;
        }

        public bool StartRecoveryThumbnail(iPhone iphone, List<PhotoModel> photosList)
        {
            LogMessager.WriteInfo("-------Start Recovery Thumbnail--------");

            if (photosList == null || photosList.Count == 0)
            {
                return false;
            }
            this.CurrCount = 0;
            // Unlike the photo export, TotalCount is the full list size, so items with neither a
            // usable thumbnail nor a BackupPath become failures without advancing progress.
            this.TotalCount = photosList.Count;
            RecoveryCaches recoveryCaches = RecoveryCaches.CreateInstence();
            if (!recoveryCaches.CreateRecoverExportPath(RecoveryDataEnum.Thumbnail))
            {
                return false;
            }

            foreach (var phototAsset in photosList)
            {
                CheckSuspendThread();
                if (this.IsSkip)
                {
                    break;
                }

                string name = RecoveryHelp.CorrectFileName(phototAsset.Name);

                string recordName = Tools.TryGetFileNameWithoutExtension(name);
                if (string.IsNullOrEmpty(recordName))
                {
                    recordName = name;
                }
                string extension = Tools.TryGetExtension(phototAsset.Name);

                string targetPath = recoveryCaches.CommonSaveFilePath(recordName, extension, true);

                string sourcePath = phototAsset.BackupThumbnailPath;
                // A thumbnail that exists locally is preferred; otherwise the full file is copied
                // from the device using BackupPath, without checking the photo type.
                if (!string.IsNullOrEmpty(sourcePath) && File.Exists(sourcePath))
                {
                    int res = Tools.TryCopyFile(sourcePath, targetPath);
                    if (res == 0)
                    {
                        this.SuccessCount++;

                    }
                    else if (res == -39)
                    {
                        this.IsSkip = true;
                        OnDiskSpaceException();
                        break;
                    }

                    this.CurrCount++;
                    OnRecoveryCountProgress();
                }
                else
                {//调取图片缩略图，过滤出缩略图出错情况
                    sourcePath = phototAsset.BackupPath;
                    if (!string.IsNullOrEmpty(sourcePath) && iphone != null)
                    {
                        int res = TryCopyFileFromDevice(iphone, sourcePath, targetPath);
                        if (res == 0)
                        {
                            this.SuccessCount++;
                        }
                        else if (res == -39)
                        {
                            this.IsSkip = true;
                            OnDiskSpaceException();
                            break;
                        }

                        this.CurrCount++;
                        OnRecoveryCountProgress();
                    }
                }
            }

            this.FailureCount = Convert.ToInt32(this.TotalCount) - this.SuccessCount;

            return true;
        }

        public bool StartRecoveryPhotosVideo(List<PhotoModel> photosList)
        {
            LogMessager.WriteInfo("-------Start Recovery Photo Video--------");

            if (photosList == null || photosList.Count == 0)
            {
                return false;
            }
            this.CurrCount = 0;
            // Every item counts toward the total, but only files found locally at BackupPath are
            // copied. Missing ones are only logged, do not advance progress and end up as
            // failures.
            this.TotalCount = photosList.Count;

            LogMessager.WriteInfo("Photo Video:" + TotalCount);

            RecoveryCaches recoveryCaches = RecoveryCaches.CreateInstence();
            if (!recoveryCaches.CreateRecoverExportPath(RecoveryDataEnum.PhotoVideos))
            {
                return false;
            }

            foreach (var phototAsset in photosList)
            {
                CheckSuspendThread();
                if (this.IsSkip)
                {
                    break;
                }

                string name = RecoveryHelp.CorrectFileName(phototAsset.Name);

                string recordName = Tools.TryGetFileNameWithoutExtension(name);
                if (string.IsNullOrEmpty(recordName))
                {
                    recordName = name;
                }
                string extension = Tools.TryGetExtension(phototAsset.Name);

                string targetPath = recoveryCaches.CommonSaveFilePath(recordName, extension, true);

                string sourcePath = phototAsset.BackupPath;
                if (!string.IsNullOrEmpty(sourcePath) && File.Exists(sourcePath))
                {
                    int res = Tools.TryCopyFile(sourcePath, targetPath);

                    if (res == 0)
                    {
                        this.SuccessCount++;
                    }
                    else if (res == -39)
                    {
                        this.IsSkip = true;
                        OnDiskSpaceException();
                        break;
                    }

                    this.CurrCount++;
                    OnRecoveryCountProgress();
                }
                else
                {
                    LogMessager.WriteInfo("File is not exists,path:" + sourcePath);
                }
            }

            this.FailureCount = Convert.ToInt32(this.TotalCount) - this.SuccessCount;

            return true;
        }

        /// <summary>
        /// 恢复设备上的文件到目标路径。优化2408，增加返回值。0-恢复完成；-1-PC断开连接；-10-其他异常；-39-磁盘空间不足。
        /// </summary>
        /// <param name="iphone"></param>
        /// <param name="sourcePath"></param>
        /// <param name="targetPath"></param>
        /// <returns></returns>
        private int TryCopyFileFromDevice(iPhone iphone, string sourcePath, string targetPath)
        {
            // Starts at -10, so a source the device reports as missing returns -10 without any
            // exception; a null device returns -1 before any check.
            int result = -10;
            if(iphone == null)
            {
                return -1;
            }

            if (iphone.ItemExists(sourcePath))
            {
                try
                {
                    // An existing target is deleted first. If deletion fails, the error is logged
                    // and the copy is still attempted, and any failure of that copy is caught
                    // below.
                    if (File.Exists(targetPath))
                    {
                        try
                        {
                            File.Delete(targetPath);
                        }
                        catch (Exception e)
                        {
                            LogMessager.WriteInfo(e.Message);
                        }
                    }

                    iphone.CopyFileFromDevice(sourcePath, targetPath);
                    result = 0;
                }
                catch (IOException ioex)
                {
                    // An IOException whose HResultPublic value is 112 is reported as -39, the code
                    // callers treat as out of disk space and use to stop the whole run; other IO
                    // errors become -10.
                    if (Tools.HResultPublic(ioex) == 112)
                    {
                        result = -39;
                    }
                    else
                    {
                        result = -10;
                    }
                    LogMessager.WriteInfo("Recovery Writer IOException:" + ioex.Message + "\r\nStackTrace:" + ioex.StackTrace);
                }
                catch(Exception ex)
                {
                    // Any other exception is logged with both paths and mapped to -10, which
                    // callers count as a plain failure.
                    result = -10;
                    LogMessager.WriteInfo(string.Format("copy source [{0}] to [{1}] failed.", sourcePath, targetPath));
                    LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                    LogMessager.WriteInfo("Message:" + ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// 恢复设备上的文件到目标路径.保留创建日期
        /// </summary>
        /// <param name="iphone"></param>
        /// <param name="sourcePath"></param>
        /// <param name="targetPath"></param>
        /// <returns></returns>
        private int TryCopyFileFromDeviceHoldCreateTime(iPhone iphone, string sourcePath, string targetPath, DateTime createTime)
        {
            // Uses the same codes and steps as TryCopyFileFromDevice; the only addition is
            // stamping the creation time after the copy.
            int result = -10;
            if (iphone == null)
            {
                return -1;
            }

            if (iphone.ItemExists(sourcePath))
            {
                try
                {
                    if (File.Exists(targetPath))
                    {
                        try
                        {
                            File.Delete(targetPath);
                        }
                        catch (Exception e)
                        {
                            LogMessager.WriteInfo(e.Message);
                        }
                    }

                    iphone.CopyFileFromDevice(sourcePath, targetPath);
                    // CreationTime is set only when the copied file exists. An exception while
                    // setting it skips result = 0, so the item is reported as failed even though
                    // the file was already copied.
                    if (File.Exists(targetPath))
                    {
                        FileInfo file = new FileInfo(targetPath);
                        file.CreationTime = createTime;
                    }
                    result = 0;
                }
                catch (IOException ioex)
                {
                    if (Tools.HResultPublic(ioex) == 112)
                    {
                        result = -39;
                    }
                    else
                    {
                        result = -10;
                    }
                    LogMessager.WriteInfo("Recovery Writer IOException:" + ioex.Message + "\r\nStackTrace:" + ioex.StackTrace);
                }
                catch(Exception ex)
                {
                    result = -10;
                    LogMessager.WriteInfo(string.Format("copy source [{0}] to [{1}] failed.", sourcePath,targetPath));
                    LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                    LogMessager.WriteInfo("Message:" + ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Empty override, so calling it does nothing for photos.
        /// </summary>
        public override void CleanCachesData()
        {
        }
    }
}
