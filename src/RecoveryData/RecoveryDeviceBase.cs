/*
 * Provides helpers shared by jobs that write recovered data back into a device backup folder. They
 * collect a path together with its parent folders and recompute a database file's size and SHA-1
 * hash. They also refresh a file's record in the backup's Manifest.mbdb and rewrite that manifest
 * under a rename sequence, and try opening a SQLite file. UpdateTargetBackupItemMBDBFile calls
 * WriteNewBackupItemMbdbFiles after updating the record, so the manifest on disk is replaced only
 * after the new one has been written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Data.SQLite;
using SqliteDAO.Model;
using ToolsBag.BackupTools;
using ToolsBag.Tool;
using ToolsBag.SysLog;

namespace RecoveryBLL.RecoveryData
{
    public abstract class RecoveryDeviceBase
    {
        /// <summary>
        /// Adds the path and then, recursively, each parent not yet in the list, found by cutting
        /// at the last '/'. For attachments every level is added, so "a/b/c" gives "a/b/c", "a/b"
        /// and "a". Otherwise a parent is cut only while the last '/' sits past index 19, so
        /// shorter prefixes are never added.
        /// </summary>
        protected void GetUniquePath(List<string> uniquePathList, string filePath, bool isNoteAttach = false)
        {
            uniquePathList.Add(filePath);
            if(filePath.Contains('/'))
            {
                int index = filePath.LastIndexOf('/');
                if (!isNoteAttach)
                {
                    if (index > 19)
                    {
                        filePath = filePath.Substring(0, index);
                        if (!uniquePathList.Contains(filePath))
                        {
                            GetUniquePath(uniquePathList, filePath);
                        }
                    }
                }
                else
                {
                    filePath = filePath.Substring(0, index);
                    if (!uniquePathList.Contains(filePath))
                    {
                        GetUniquePath(uniquePathList, filePath, true);
                    }

                }
            }
            
        }

        /// <summary>
        /// Writes the records to a free temporary manifest, then renames the current Manifest.mbdb
        /// to a backup name and moves the temporary one into its place.
        /// </summary>
        protected void WriteNewBackupItemMbdbFiles(List<MBFileRecord> targetMbFileRecords, string targetBackupItemFolder)
        {

            string targetMbdbPath = Path.Combine(targetBackupItemFolder, "Manifest.mbdb");
            int mbdbNewIndex = 1;
            // When Manifest.mbdb exists, the temporary name becomes Manifest-1.mbdb, which is
            // deleted first so the loop ends; if that delete fails, the next number is tried.
            while (File.Exists(targetMbdbPath))
            {
                string newMbdbName = "Manifest-" + mbdbNewIndex.ToString() + ".mbdb";
                targetMbdbPath = Path.Combine(targetBackupItemFolder, newMbdbName);
                Tools.TryDeleteFile(targetMbdbPath);
                mbdbNewIndex++;
            }
            string targetMbdbCopyPath = Path.Combine(targetBackupItemFolder, "Manifest.mbdb");
            // Passes the current manifest path and the free temporary path to the writer. A failed
            // write is logged and ends here, so the current manifest stays in place.
            if (!mbdb.WriteMBDB(targetMbFileRecords, targetMbdbCopyPath, targetMbdbPath))
            {
                LogMessager.WriteInfo("write mbdb file failed. path:" + targetMbdbPath);
                return;
            }
            // The backup name is freed the same way, so an older backup copy left by a previous
            // run is removed.
            string targetOriMbdbPath = Path.Combine(targetBackupItemFolder, "Manifest-Copy.mbdb");
            Tools.TryDeleteFile(targetOriMbdbPath);
            int mbdbOriIndex = 1;
            while (File.Exists(targetOriMbdbPath))
            {
                string newMbdbOriName = "Manifest-copy-" + mbdbOriIndex.ToString() + ".mbdb";
                targetOriMbdbPath = Path.Combine(targetBackupItemFolder, newMbdbOriName);
                Tools.TryDeleteFile(targetOriMbdbPath);
                mbdbOriIndex++;
            }
            try
            {
                // Order matters: File.Move fails if the target exists, so the current manifest
                // must move away before the new one takes its name. An exception here is only
                // logged.
                File.Move(targetMbdbCopyPath, targetOriMbdbPath);
                File.Move(targetMbdbPath, targetMbdbCopyPath);
            }
            catch(Exception ex)
            {
                LogMessager.WriteInfo("move MBFile.mbdb failed, stacktrace:" + ex.StackTrace.ToString() + "\r\n message:" + ex.Message);
            }
        }

        /// <summary>
        /// 更新ManifestDB数据库文件的相关信息
        /// </summary>
        /// <param name="targetBackupPath">目标备份文件夹</param>
        /// <param name="dbKey">ManifestDB数据库文件的KEY</param>
        /// <param name="sizeLength">ManifestDB大小</param>
        /// <param name="hashStr">ManifestDB哈希值</param>
        public void UpdateManifestDBFile(string targetBackupPath, string dbKey, out long sizeLength, out byte[] hashStr)
        {
            // These are the defaults returned when the file is missing: size 0 and an empty hash.
            sizeLength = 0;
            hashStr = new byte[0];
            string dbPath = Path.Combine(targetBackupPath, dbKey);
            if (File.Exists(dbPath))
            {
                FileInfo fileInfo = new FileInfo(dbPath);
                long dbLength = fileInfo.Length;
                sizeLength = dbLength;
                try
                {
                    // The whole file is read into one buffer of its length and hashed with SHA-1;
                    // an exception leaves the size set but the hash empty.
                    SHA1CryptoServiceProvider sha1CryPro = new SHA1CryptoServiceProvider();
                    FileStream fStream = new FileStream(dbPath, FileMode.Open, FileAccess.Read);
                    byte[] buffers = new byte[dbLength];


                    BinaryReader binRead = new BinaryReader(fStream);
                    binRead.Read(buffers, 0, (int)dbLength);
                    binRead.Close();
                    fStream.Close();

                    hashStr = sha1CryPro.ComputeHash(buffers);
                }
                catch (Exception)
                {
                }
            }
        }

        protected void UpdateTargetBackupItemMBDBFile( string targetBackupPath, string dbKey)
        {
            // The manifest is rewritten whenever it can be read, even when no record has the given
            // key or the database file is missing.
            List<MBFileRecord> allMbfileRecordList = mbdb.ReadMBDB(targetBackupPath);
            if (allMbfileRecordList != null)
            {
                MBFileRecord oriMBFileRecord = allMbfileRecordList.Find(p => p.key == dbKey);
                if (oriMBFileRecord != null)
                {
                    string dbPath = Path.Combine(targetBackupPath, dbKey);
                    if (File.Exists(dbPath))
                    {
                        string smallHasnValue = mbdb.UpdateMBDBContentFileInfo(dbPath, oriMBFileRecord);
                        oriMBFileRecord.DataHash = smallHasnValue;
                    }
                    //更新MBDB文件
                }
                WriteNewBackupItemMbdbFiles(allMbfileRecordList, targetBackupPath);
            }
        }

         /// <summary>
        /// 检查数据库是否已经是打开状态
        /// </summary>
        protected void CheckDBIsOpen(string dbPath)
        {
            // Opens and closes a connection to the file if it exists; any failure is logged and
            // not rethrown, so callers cannot tell from the method whether the open succeeded.
            try
            {
                if (File.Exists(dbPath))
                {
                    //数据库文件存在
                    using (var sqliteCon = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;"))
                    {
                        sqliteCon.Open();
                        if (sqliteCon.State == ConnectionState.Open)
                        {
                            sqliteCon.Close();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo(ex.ToString());
            }
        }
        
        /// <summary>
        /// 合并插入数据到数据库
        /// </summary>
        /// <returns></returns>
        public abstract bool MergeInsertDataToDataBase();
        /// <summary>
        /// 恢复设备删除数据
        /// </summary>
        /// <returns></returns>
        public abstract bool InsertDeletedDataToDataBase();

    }
}
