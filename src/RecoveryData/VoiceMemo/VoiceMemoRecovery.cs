/*
 * Copies a caller-supplied list of voice memos into the voice memo export folder, one file per
 * memo, tracking progress and successes in the RecoveryBase counters. StartRecoveryData does
 * nothing here and returns false, so recovery goes only through StartRecoveryPhotos.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RecoveryBLL.Utility;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData.VoiceMemo
{
    public class VoiceMemoRecovery : RecoveryBase
    {
        public VoiceMemoRecovery(AbstractData abstractData)
            : base(abstractData)
        {
        }

        /// <summary>
        /// Returns false for a null or empty list or when the export folder cannot be created,
        /// otherwise true after the loop, even if copies failed.
        /// </summary>
        public bool StartRecoveryPhotos(List<VoiceMemoModel> memosList)
        {
            ToolsBag.SysLog.LogMessager.WriteInfo("-------Start Recovery Voice Memos--------");
            if (memosList == null || memosList.Count == 0)
            {
                return false;
            }
            this.CurrCount = 0;
            this.TotalCount = memosList.Count;

            RecoveryCaches cachesRecovery = RecoveryCaches.CreateInstence();
            if (!cachesRecovery.CreateRecoverExportPath(RecoveryDataEnum.VoiceMemo))
            {
                return false;
            }
            foreach (VoiceMemoModel memo in memosList)
            {
                this.CheckSuspendThread();
                if (this.IsSkip)
                {
                    break;
                }
                // The saved file takes its base name from the memo's Name but its extension from
                // its Path, and its content is copied from RealPath.
                string oldFileName = RecoveryHelp.CorrectFileName(memo.Name);
                string tryFileName = Tools.TryGetFileNameWithoutExtension(oldFileName);
                if (string.IsNullOrEmpty(tryFileName))
                    tryFileName = oldFileName;
                string extension = Tools.TryGetExtension(memo.Path);
                string saveFileName = cachesRecovery.CommonSaveFilePath(tryFileName, extension,true);
                int result = Tools.TryCopyFile(memo.RealPath, saveFileName);
                if (result == -39)
                {
                    this.IsSkip = true;
                    this.OnDiskSpaceException();
                    break;
                }
                if (result == 0)
                    this.SuccessCount += 1;
                
                this.CurrCount++;

                this.OnRecoveryCountProgress();
            }
            // Example: 4 memos, 3 copies returning 0 and one other failure, gives FailureCount 1;
            // after a -39 stop, every memo not yet copied also counts as a failure.
            this.FailureCount = Convert.ToInt32(this.TotalCount) - SuccessCount;
            return true;
        }

        /// <summary>
        /// Always returns false; this class does its work only through StartRecoveryPhotos.
        /// </summary>
        public override bool StartRecoveryData()
        {
            return false;
        }

        public override void CleanCachesData()
        {
        }
    }
}
