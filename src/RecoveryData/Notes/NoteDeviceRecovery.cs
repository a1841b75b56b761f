/*
 * Merges selected notes from a source backup into the current backup, and can also restore deleted
 * notes into the current backup. MergeInsertDataToDataBase gathers note and attachment row ids
 * plus selected deleted notes and hands them to the DAL for insertion. It then picks one of four
 * attachment-copy routines by comparing the major version of the backup and of the device against
 * 10, and finally calls UpdateManifest. UpdateManifest copies the DAL's database file into the
 * target and refreshes its size and hash in the index. InsertDeletedDataToDataBase takes a shorter
 * path that touches only the target. Every step reads the DAL's dbKeyName, dbPath,
 * isOverTenVersion and attachmentIdentifierList after the insert calls have run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using ToolsBag.BackupTools;
using ToolsBag.Tool;
using ToolsBag.SysLog;
using System.IO;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;

namespace RecoveryBLL.RecoveryData.Notes
{
	/// <summary>
	/// Holds the DAL and the two backup folder paths that every step reads. An instance built with
	/// the one-argument constructor keeps both paths empty, so both public write methods return
	/// false for it.
	/// </summary>
	internal class NoteDeviceRecovery : RecoveryDeviceBase
	{
		/// <summary>
		/// Supplies the note lists, row insertion, the database file location and the manifest
		/// helpers. Every public method checks it for null first and returns null or false.
		/// </summary>
		private NoteDataDAL _noteDataDal;
		private const string _noteDomainName = "AppDomainGroup-group.com.apple.notes";
		/// <summary>
		/// Folder that attachment files and index entries are read from. It stays empty unless the
		/// three-argument constructor sets it.
		/// </summary>
		private string _sourceBackupPath = "";
		/// <summary>
		/// Folder of the backup being written to. Both the merge path and the deleted-data path
		/// require it.
		/// </summary>
		private string _currentBackupPath = "";

		public NoteDeviceRecovery(NoteDataDAL noteDataDal)
		{
			this._noteDataDal = noteDataDal;
		}
		public NoteDeviceRecovery(NoteDataDAL noteDataDal, string sourceBackupPath, string currentBackupPath)
		{
			this._noteDataDal = noteDataDal;
			this._sourceBackupPath = sourceBackupPath;
			this._currentBackupPath = currentBackupPath;
		}
		

		#region 恢复设备备忘录数据

		/// <summary>
		/// 获取设备备忘录数据
		/// </summary>
		/// <returns></returns>
		public List<int> GetRecoverDeviceNoteData()
		{
			if (_noteDataDal == null)
			{
				LogMessager.WriteInfo("NoteDataDAL is null.");
				return null;
			}

			// Builds a flat id list. For each note that is selected and not deleted, it adds the
			// note's RowId, then for each attachment its RowID, MediaId, PreviewId and every
			// PreviewRowList entry. Example: one note with one attachment holding two preview rows
			// gives 1 + 3 + 2 = 6 ids. Ids are not deduplicated.
			List<int> lstRowId = new List<int>();
			if (_noteDataDal.AddNoteItemList != null)
			{
				foreach (var item in _noteDataDal.AddNoteItemList)
				{
					if (item.IsSelected && !item.IsDeleteData)
					{
						lstRowId.Add(item.RowId);
						if (item.AttachmentList != null && item.AttachmentList.Count > 0)
						{
							foreach (var attachment in item.AttachmentList)
							{
								lstRowId.Add(attachment.RowID);
								lstRowId.Add(attachment.MediaId);
								lstRowId.Add(attachment.PreviewId);
								if (attachment.PreviewRowList.Count > 0)
								{
									for (int i = 0; i < attachment.PreviewRowList.Count; i++)
									{
										lstRowId.Add(attachment.PreviewRowList[i]);
									}
								}
							}
						}
					}
				}
			}

			return lstRowId;
		}

		/// <summary>
		/// 获取设备备忘录数据(删除的数据)
		/// </summary>
		/// <returns></returns>
		public List<NoteModel> GetRecoverDeletedDeviceNoteData()
		{
			if (_noteDataDal == null)
			{
				LogMessager.WriteInfo("NoteDataDAL is null.");
				return null;
			}

			List<NoteModel> lstReturn = new List<NoteModel>();
			if (_noteDataDal.AddNoteItemList != null)
			{
				// Takes the notes that are both selected and flagged deleted, which the id list
				// above skips. FindAll gives an empty list when none match.
				var deletedNotes = _noteDataDal.AddNoteItemList.FindAll(n => n.IsSelected && n.IsDeleteData);
				if (deletedNotes != null)
				{
					foreach (var item in deletedNotes)
					{
						lstReturn.Add(item);
					}
				}
			}

			return lstReturn;
		}

		/// <summary>
		///  获取当前删除的数据
		/// </summary>
		public List<NoteModel> GetCurrentDeletedData()
		{
			if (_noteDataDal == null)
			{
				LogMessager.WriteInfo("NoteDataDAL is null.");
				return null;
			}

			// Stays null when NoteDelItemList is null, so the caller treats null and empty alike.
			List<NoteModel> lstResult = null;
			if (_noteDataDal.NoteDelItemList != null)
			{
				// Reads NoteDelItemList rather than AddNoteItemList and filters on selection only.
				lstResult = _noteDataDal.NoteDelItemList.FindAll(n => n.IsSelected);
			}

			return lstResult;
		}
		#endregion 恢复设备备忘录数据

		/// <summary>
		///合并数据
		/// </summary>
		public override bool MergeInsertDataToDataBase()
		{
			if (_noteDataDal == null)
			{
				LogMessager.WriteInfo("NoteDataDAL is null.");
				return false;
			}

			// The merge both reads from the source and writes to the target, so both paths must be
			// set.
			if (string.IsNullOrEmpty(_sourceBackupPath)
				|| string.IsNullOrEmpty(_currentBackupPath))
			{
				LogMessager.WriteInfo("Source backup path is null.");
				return false;
			}

			// The version fields of this shared instance set the DAL's source version here and
			// choose the attachment transfer further down.
			InfoHelpSingle infoHelpSingle = InfoHelpSingle.CreateInstence();
			// In the iCloud-flagged case, the backup version is copied straight into the DAL
			// instead of having the DAL read the source backup info.
			if (!infoHelpSingle.IsiCloud9Backup)
			{
				_noteDataDal.GetSourceBackupInfo(infoHelpSingle.BackupiOSVersion, _sourceBackupPath);
			}
			else
			{
				_noteDataDal._sourceVersion = infoHelpSingle.BackupiOSVersion;
			}
			try
			{
				// Live notes go in first, then deleted ones, and an empty list is only logged. An
				// exception returns false before any attachment is copied or the manifest is
				// touched.
				List<int> lstRowId = GetRecoverDeviceNoteData();
				if (lstRowId != null && lstRowId.Count > 0)
				{
					LogMessager.WriteInfo("----Step----:Merge Note start");
					_noteDataDal.InsertRecoverData(lstRowId);
					LogMessager.WriteInfo("----Step----:Merge Note finished");
				}
				else
				{
					LogMessager.WriteInfo("Get recovery note is null.");
				}

				List<NoteModel> lstDeletedNote = GetRecoverDeletedDeviceNoteData();
				if (lstDeletedNote != null && lstDeletedNote.Count > 0)
				{
					LogMessager.WriteInfo("----Step----:Merge Note delete data start");
					_noteDataDal.InsertRecovertDeletedData(lstDeletedNote);
					LogMessager.WriteInfo("----Step----:Merge Note delete data finished");
				}
				else
				{
					LogMessager.WriteInfo("Get recovery delete note is null.");
				}
			}
			catch (Exception e)
			{
				LogMessager.WriteInfo("Insert note data Failed. Message:" + e.ToString());
				return false;
			}

			// The four branches cover every pairing of backup and device major version around 10.
			// Example: a backup from 9 restored onto device 11 takes the low-to-high branch. Each
			// branch runs only when the DAL collected attachment identifiers.
			if (infoHelpSingle.BackupiOSVersion.Major < 10 && infoHelpSingle.IOSVersion.Major < 10)
			{
				if(_noteDataDal.attachmentIdentifierList.Count > 0)
					TransferNoteAttachement();		//less 9 -> less 9
			}	
			else if (infoHelpSingle.BackupiOSVersion.Major >= 10 && infoHelpSingle.IOSVersion.Major < 10)
			{
				if (_noteDataDal.attachmentIdentifierList.Count > 0)
					TransferAttachmentHightToLow();		//high -> low
			}	
			else if(infoHelpSingle.BackupiOSVersion.Major < 10 && infoHelpSingle.IOSVersion.Major >= 10)
			{
				if (_noteDataDal.attachmentIdentifierList.Count > 0)
					TransferAttachmentLowToHight();		//low -> high
			}
			else if (infoHelpSingle.BackupiOSVersion.Major >= 10 && infoHelpSingle.IOSVersion.Major >= 10)
			{
				if (_noteDataDal.attachmentIdentifierList.Count > 0)
					TransferAttachmentHightToHight();	//high -> high
			}

			// Runs even when no attachment was transferred, and its result becomes the merge
			// result.
			return UpdateManifest();
		}

		private bool UpdateManifest()
		{
			InfoHelpSingle infoHelpSingle = InfoHelpSingle.CreateInstence();
			try
			{
				if (!string.IsNullOrEmpty(_currentBackupPath))
				{
					//1.update db file and mbdb(target backup)
					string targetDbPath = "";
					string targetDbFolderPath = "";
					// In the newer layout a file sits in a subfolder named by the first two
					// characters of its key. Example: key ab34… lands in <target>/ab/ab34…. In the
					// older layout the file lies directly in the backup folder.
					if (_noteDataDal.isOverTenVersion)
					{
						string targetfoldername = _noteDataDal.dbKeyName.Substring(0, 2);
						targetDbFolderPath = Path.Combine(_currentBackupPath, targetfoldername);
						targetDbPath = Path.Combine(targetDbFolderPath, _noteDataDal.dbKeyName);
					}
					else
					{
						targetDbFolderPath = _currentBackupPath;
						targetDbPath = Path.Combine(_currentBackupPath, _noteDataDal.dbKeyName);
					}
					// The DAL's copy replaces the target file only when the old one could be
					// deleted. If dbPath is missing, nothing is copied, but the index steps below
					// still run.
					if (File.Exists(_noteDataDal.dbPath))
					{
						var fileInfo = new FileInfo(_noteDataDal.dbPath);
						if (Tools.TryDeleteFile(targetDbPath))
						{
							fileInfo.CopyTo(targetDbPath);
						}
					}

					//update mbdb source backup Media source path
					string sourceDbFolderPath = "";
					// The source layout is chosen from the backup version, while the target layout
					// above follows isOverTenVersion.
					if (infoHelpSingle.BackupiOSVersion.Major >= 10)
					{
						string sourcefoldername = _noteDataDal.dbKeyName.Substring(0, 2);
						sourceDbFolderPath = Path.Combine(_sourceBackupPath, sourcefoldername);
					}
					else
					{
						sourceDbFolderPath = _sourceBackupPath;
					}

					CheckDBIsOpen(Path.Combine(sourceDbFolderPath, _noteDataDal.dbKeyName));

					// For newer backups, UpdateManifestDBFile produces the file's size and hash
					// and the DAL stores them under dbKeyName in the source manifest. Older
					// backups update the mbdb entry instead.
					if (infoHelpSingle.BackupiOSVersion.Major >= 10)
					{
						long mbdbFileSize;
						byte[] mbdbFileHash;
						UpdateManifestDBFile(sourceDbFolderPath, _noteDataDal.dbKeyName, out mbdbFileSize, out mbdbFileHash);
						_noteDataDal.UpdateManifestDB(_sourceBackupPath, _noteDataDal.dbKeyName, mbdbFileSize, mbdbFileHash);
					}
					else
					{
						UpdateTargetBackupItemMBDBFile(sourceDbFolderPath, _noteDataDal.dbKeyName);
					}

					//update mbdb target backup Media source path
					if (_noteDataDal.isOverTenVersion)
					{
						long targetMbdbFileSize;
						byte[] targetMbdbFileHash;
						UpdateManifestDBFile(targetDbFolderPath, _noteDataDal.dbKeyName, out targetMbdbFileSize, out targetMbdbFileHash);
						_noteDataDal.UpdateManifestDB(_currentBackupPath, _noteDataDal.dbKeyName, targetMbdbFileSize, targetMbdbFileHash);

						// A second entry, dbLastKeyName, is refreshed the same way in the target,
						// also under its own two-character subfolder.
						long lastMbdbFileSize;
						byte[] lastMbdbFileHash;
						string targetPath = Path.Combine(_currentBackupPath, _noteDataDal.dbLastKeyName.Substring(0, 2));
						UpdateManifestDBFile(targetPath, _noteDataDal.dbLastKeyName, out lastMbdbFileSize, out lastMbdbFileHash);
						_noteDataDal.UpdateManifestDB(_currentBackupPath, _noteDataDal.dbLastKeyName, lastMbdbFileSize, lastMbdbFileHash);
					}
					else
					{
						UpdateTargetBackupItemMBDBFile(targetDbFolderPath, _noteDataDal.dbKeyName);
					}
				}
			}
			catch (Exception)
			{
				LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed");
				return false;
			}
			return true;
		}

		/// <summary>
		///	9.3版本
		/// </summary>
		private void TransferNoteAttachement()
		{
			// Handles older-format backup to older-format device. Both indexes are read as mbdb
			// record lists, and files sit flat in the backup folder under their key.
			var lstPath = this._noteDataDal.attachmentIdentifierList;
			LogMessager.WriteInfo("-----Step-----:Merge Note copy attachement files");
			// Holds keys whose files were missing from the target in this run. It only decides
			// whether the target mbdb is rewritten at the end, so when every file already existed
			// the index is left as it was.
			List<string> lstCopiedKey = new List<string>();
			if (lstPath == null || lstPath.Count == 0)
			{
				LogMessager.WriteInfo("----Error----:no attachement");
				return;
			}

			LogMessager.WriteInfo("Get sourcebackup mbdb file.");
			List<MBFileRecord> sourceMBFileList = mbdb.ReadMBDB(this._sourceBackupPath);
			LogMessager.WriteInfo("Get targeBackup mbdb file.");
			List<MBFileRecord> targetMBFileList = mbdb.ReadMBDB(_currentBackupPath);
			if (sourceMBFileList == null)
			{
				LogMessager.WriteInfo("read source mbdb file failed.");
				return;
			}
			if (targetMBFileList == null)
			{
				LogMessager.WriteInfo("read target mbdb file failed.");
				return;
			}
	
			#region Media attachement do
			List<string> lstRelativePath = new List<string>();
			try
			{
				// GetUniquePath fills lstRelativePath from each identifier. One exception abandons
				// the whole transfer before any file is copied.
				foreach (var item in lstPath)
				{
					GetUniquePath(lstRelativePath, item, true);
				}
			}
			catch (Exception e)
			{
				LogMessager.WriteInfo("get mbdb path exception." + e.Message);
				return;
			}

			// Paths are walked in sorted order. A path can match several source records in the
			// notes domain, and each record is copied only if its key file is absent from the
			// target.
			foreach (var item in lstRelativePath.OrderBy(p => p).ToList())
			{

				var lstSourceRecord = sourceMBFileList.FindAll(p => item == p.Path && p.Domain == _noteDomainName);
				if (lstSourceRecord == null || lstSourceRecord.Count == 0)
				{
					continue;
				}

				foreach (var mbFileRecord in lstSourceRecord)
				{
					if (mbFileRecord == null)
						continue;
					string sourceFilePath = Path.Combine(_sourceBackupPath, mbFileRecord.key);
					string targetFilePath = Path.Combine(_currentBackupPath, mbFileRecord.key);
					if (!File.Exists(targetFilePath))
					{
						if (!lstCopiedKey.Contains(mbFileRecord.key))
						{
							lstCopiedKey.Add(mbFileRecord.key);
						}
						// A record joins the target index only when no entry with the same path
						// and domain exists, so an existing entry keeps its own key.
						if (targetMBFileList.Find(t => t.Path == mbFileRecord.Path && t.Domain == mbFileRecord.Domain) == null)
						{
							targetMBFileList.Add(mbFileRecord);
						}

						// A nonzero result other than -39 is ignored and copying goes on. A result
						// of -39 ends only the loop over this path's records, and the next path is
						// still processed.
						int result = Tools.TryCopyFile(sourceFilePath, targetFilePath);
						if (result != 0)
						{
							if (result == -39)
							{
								break;
							}
						}
					}
				}
			}

			if (lstCopiedKey.Count > 0)
			{
				//remove existing attachments, fixed merge recover to original device duplication attachment display
				List<MBFileRecord> noteMediaRecords = targetMBFileList.FindAll(t => t.Domain == _noteDomainName && (t.Path.Contains("Media") || t.Path.Contains("Previews"))).OrderBy(s => s.Path).ToList();
				// Every notes-domain record whose path contains Media or Previews is pulled out,
				// earlier ones and newly added ones alike, so each can be re-added after its hash
				// is refreshed.
				for (int i = 0; i < noteMediaRecords.Count; i++)
				{
					targetMBFileList.Remove(noteMediaRecords[i]);
				}

				try
				{
					foreach (var item in noteMediaRecords)
					{
						string targetpath = Path.Combine(_currentBackupPath, item.key);
						if (File.Exists(targetpath))
						{
							// The hash is recomputed from the file now in the target. A record
							// whose file is missing is re-added unchanged.
							string newHash = mbdb.UpdateMBDBContentFileInfo(targetpath, item);
							if (item.DataHash != newHash)
							{
								item.DataHash = newHash;
							}
						}
						//Find mbfs to check if they are duplicates
						var existingRecord = targetMBFileList.Find(t => t.key == item.key);
						// Re-adding by key skips a record whose key is already present, so two
						// records sharing a key end up as one entry.
						if (existingRecord == null)
						{
							targetMBFileList.Add(item);
						}
					}
				}
				catch (Exception e)
				{
					LogMessager.WriteInfo("Transfer note attachment failed.Message:" + e.ToString());
					return;
				}
				
				// Not reached when the hash refresh above failed part way, so no record that was
				// not yet re-added is dropped from the index.
				WriteNewBackupItemMbdbFiles(targetMBFileList, _currentBackupPath);
			}

			#endregion
		}

		/// <summary>
		/// low to high
		/// </summary>
		private void TransferAttachmentLowToHight()
		{
			// Handles older-format source to newer-format target. Source files are read flat by
			// key, and the target's notes-domain entries come through the DAL. New index rows are
			// gathered in lstUpdateMBDB and inserted in one call.
			var lstPath = this._noteDataDal.attachmentIdentifierList;
			LogMessager.WriteInfo("-----Step-----:Merge Note copy attachement files");
			if(lstPath == null|| lstPath.Count==0)
			{
				LogMessager.WriteInfo("----Error----:no attachement");
				return;
			}

			List<MBFileRecord> sourceMBFileList = null;
			List<MBFileRecord> targetMBFileRecord = null;
			try
			{
				LogMessager.WriteInfo("Get sourcebackup mbdb file.");
				sourceMBFileList = mbdb.ReadMBDB(_sourceBackupPath);		//read all mbdb files of sourceBackup
				targetMBFileRecord = _noteDataDal.CreateManifestMBDBObject(_currentBackupPath, _noteDomainName);
			}
			catch (Exception e)
			{
				LogMessager.WriteInfo("get MBFileRecord object exception." + e.Message);
				return;
			}

			List<MBFileRecord> lstUpdateMBDB = new List<MBFileRecord>();
			if (sourceMBFileList == null)
			{
				LogMessager.WriteInfo("read source mbdb file failed.");
				return;
			}
			else if (sourceMBFileList.Count == 0)
			{
				LogMessager.WriteInfo("Source mbfile count is zero.");
				return;
			}

			//media relative paths
			List<string> lstRelativePath = new List<string>();
			try
			{
				foreach (var item in lstPath)
				{
					GetUniquePath(lstRelativePath, item, true);
				}
			}
			catch (Exception e)
			{
				LogMessager.WriteInfo("get mbdb path exception." + e.Message);
				return;
			}
			List<string> lstMBDBFileRelativePaths = lstRelativePath.OrderBy(p => p).ToList();

			// Without a Manifest.db in the target, nothing is copied or indexed and the method
			// returns without a log line.
			if (File.Exists(Path.Combine(_currentBackupPath, "Manifest.db")))
			{
				foreach (var item in lstMBDBFileRelativePaths)
				{
					var lstSourceRecord = sourceMBFileList.FindAll(p => item == p.Path && p.Domain == _noteDomainName);
					if (lstSourceRecord == null || lstSourceRecord.Count == 0)
					{
						continue;
					}
					foreach (var mbFileRecord in lstSourceRecord)
					{
						if (mbFileRecord == null)
							continue;
						string sourceFilePath = Path.Combine(_sourceBackupPath, mbFileRecord.key);
						// The target uses the subfolder layout. Example: key cd01… is copied from
						// <source>/cd01… to <target>/cd/cd01….
						string targetFilePath = Path.Combine(Path.Combine(_currentBackupPath, mbFileRecord.key.Substring(0,2)), mbFileRecord.key);
						if (!File.Exists(targetFilePath))
						{
							// A record is queued for insertion only when the target manifest lacks
							// its path and domain. Its file is copied either way if missing.
							if (targetMBFileRecord.Find(t => t.Path == mbFileRecord.Path && t.Domain == mbFileRecord.Domain) == null)
							{
								lstUpdateMBDB.Add(mbFileRecord);
							}
							int result = Tools.TryCopyFile(sourceFilePath, targetFilePath);
							if (result != 0)
							{
								if (result == -39)
								{
									break;
								}
							}
						}
					}

				}
				// Called even with an empty list. A failure is only logged, and files already
				// copied stay in place.
				try
				{
					_noteDataDal.InsertManifestDB(_currentBackupPath, lstUpdateMBDB);
				}
				catch (Exception e)
				{
					LogMessager.WriteInfo("Transfer note attachment failed.Message:" + e.ToString());
				}
			}
		}

		/// <summary>
		///  high to low
		/// </summary>
		private void TransferAttachmentHightToLow()
		{
			// Handles newer-format source to older-format target. Source entries come through the
			// DAL and the target as an mbdb list. The copy and re-add steps follow
			// TransferNoteAttachement, but here the mbdb is rewritten whenever the end is reached,
			// even if nothing was copied.
			var lstPath = this._noteDataDal.attachmentIdentifierList;
			LogMessager.WriteInfo("-----Step-----:Merge Note copy attachement files");
			if(lstPath == null|| lstPath.Count==0)
			{
				LogMessager.WriteInfo("----Error----:no attachement");
				return;
			}

			LogMessager.WriteInfo("Get targeBackup mbdb file.");
			List<MBFileRecord> targetMBFileList = mbdb.ReadMBDB(_currentBackupPath);
			if (targetMBFileList == null)
			{
				LogMessager.WriteInfo("read target mbdb file failed.");
				return;
			}

			List<MBFileRecord> sourceMBFileRecord = null;
			#region three do
			List<string> lstRelativePath = new List<string>();
			try
			{
				foreach (var item in lstPath)
				{
					GetUniquePath(lstRelativePath, item, true);
				}
			}
			catch (Exception e)
			{
				LogMessager.WriteInfo("get mbdb path exception." + e.Message);
				return;
			}
			// Source entries are fetched only after all identifiers are resolved. A null or empty
			// result stops the method before any file is copied.
			sourceMBFileRecord = _noteDataDal.CreateManifestMBDBObject(_sourceBackupPath, _noteDomainName);
			if (sourceMBFileRecord == null)
			{
				LogMessager.WriteInfo("read source mbdb file failed.");
				return;
			}
			else if (sourceMBFileRecord.Count == 0)
			{
				LogMessager.WriteInfo("Source mbfile count is zero.");
				return;
			}
			#endregion

			#region MBDB file Media source richmedia
			foreach (var item in lstRelativePath.OrderBy(p => p).ToList())
			{
				var lstSourceRecord = sourceMBFileRecord.FindAll(p => item == p.Path && p.Domain == _noteDomainName);
				if (lstSourceRecord == null || lstSourceRecord.Count == 0)
				{
					continue;
				}
				foreach (var mbFileRecord in lstSourceRecord)
				{
					if (mbFileRecord == null)
						continue;
					// Reads from the source's two-character subfolder and writes flat into the
					// target, the reverse of the low-to-high case.
					string sourceFilePath = Path.Combine(Path.Combine(_sourceBackupPath, mbFileRecord.key.Substring(0,2)), mbFileRecord.key);
					string targetFilePath = Path.Combine(_currentBackupPath, mbFileRecord.key);
					if (!File.Exists(targetFilePath))
					{
						if (targetMBFileList.Find(t => t.Path == mbFileRecord.Path && t.Domain == mbFileRecord.Domain) == null)
						{
							targetMBFileList.Add(mbFileRecord);
						}
						int result = Tools.TryCopyFile(sourceFilePath, targetFilePath);
						if (result != 0)
						{
							if (result == -39)
							{
								break;
							}
						}
					}
				}
			}

			//remove existing attachments, fixed merge recover to original device duplication attachment display
			List<MBFileRecord> noteMediaRecords = targetMBFileList.FindAll(t => t.Domain == _noteDomainName && (t.Path.Contains("Media") || t.Path.Contains("Previews"))).OrderBy(s=>s.Path).ToList();
			// The same pull-out, hash refresh and re-add by key as the older-format routine,
			// applied to every notes-domain Media and Previews record in the target list.
			for (int i = 0; i < noteMediaRecords.Count;i++ )
			{
				targetMBFileList.Remove(noteMediaRecords[i]);
			}

			try
			{
				foreach (var item in noteMediaRecords)
				{
					string targetpath = Path.Combine(_currentBackupPath, item.key);
					if (File.Exists(targetpath))
					{
						string newHash = mbdb.UpdateMBDBContentFileInfo(targetpath, item);
						if (item.DataHash != newHash)
						{
							item.DataHash = newHash;
						}
					}
					//Find mbfs to check if they are duplicates
					var existingRecord = targetMBFileList.Find(t => t.key == item.key);
					if (existingRecord == null)
					{
						targetMBFileList.Add(item);
					}
				}
			}
			catch (Exception e)
			{
				LogMessager.WriteInfo("Transfer note attachment failed.Message:" + e.ToString());
				return;
			}
			WriteNewBackupItemMbdbFiles(targetMBFileList, _currentBackupPath);
			#endregion
		}

		/// <summary>
		///hight to hight
		/// </summary>
		private void TransferAttachmentHightToHight()
		{
			// Handles newer-format to newer-format. Both sides use two-character subfolders, and
			// only records whose path and domain are absent from the target manifest are queued
			// for the index.
			var lstPath = this._noteDataDal.attachmentIdentifierList;
			LogMessager.WriteInfo("-----Step-----:Merge Note copy attachement files");
			if(lstPath == null|| lstPath.Count == 0)
			{
				LogMessager.WriteInfo("----Error----:no attachement");
				return;
			}

			LogMessager.WriteInfo("Get targeBackup mbdb file.");

			// The target entries are read first, so a null result stops the method before
			// identifiers are resolved or the source is read.
			List<MBFileRecord> targetMBFileRecord = _noteDataDal.CreateManifestMBDBObject(_currentBackupPath, _noteDomainName);
			List<MBFileRecord> lstUpdateMBDB = new List<MBFileRecord>();
			if (targetMBFileRecord == null)
			{
				LogMessager.WriteInfo("read target mbdb file failed.");
				return;
			}

			List<MBFileRecord> sourceMBFileRecord = null;
			#region three do
			//media relative paths
			List<string> lstRelativePath = new List<string>();
			try
			{
				foreach (var item in lstPath)
				{
					GetUniquePath(lstRelativePath, item, true);
				}
			}
			catch (Exception e)
			{
				LogMessager.WriteInfo("get mbdb path exception." + e.Message);
				return;
			}
			sourceMBFileRecord = _noteDataDal.CreateManifestMBDBObject(_sourceBackupPath, _noteDomainName);
			if (sourceMBFileRecord == null)
			{
				LogMessager.WriteInfo("read source mbdb file failed.");
				return;
			}
			else if (sourceMBFileRecord.Count == 0)
			{
				LogMessager.WriteInfo("Source mbfile count is zero.");
				return;
			}

			#endregion

			#region 获取文件列表并复制到目标路径
			//读取源文件描述列表
			foreach (var item in lstRelativePath.OrderBy(p => p).ToList())
			{
				var lstSourceRecord = sourceMBFileRecord.FindAll(p => item == p.Path && p.Domain == _noteDomainName);
				if (lstSourceRecord == null || lstSourceRecord.Count == 0)
				{
					continue;
				}
				foreach (var mbFileRecord in lstSourceRecord)
				{
					if (mbFileRecord == null)
						continue;
					string sourceFilePath = Path.Combine(Path.Combine(_sourceBackupPath, mbFileRecord.key.Substring(0, 2)), mbFileRecord.key);
					// Example: key ef56… is copied from <source>/ef/ef56… to <target>/ef/ef56…
					// only when that target file does not exist.
					string targetFilePath = Path.Combine(Path.Combine(_currentBackupPath, mbFileRecord.key.Substring(0, 2)), mbFileRecord.key);
					if (!File.Exists(targetFilePath))
					{
						if (targetMBFileRecord.Find(t => t.Path == mbFileRecord.Path && t.Domain == mbFileRecord.Domain) == null)
						{
							lstUpdateMBDB.Add(mbFileRecord);
						}
						int result = Tools.TryCopyFile(sourceFilePath, targetFilePath);
						if (result != 0)
						{
							if (result == -39)
							{
								break;
							}
						}
					}
				}

			}
			try
			{
				// The insert is skipped when no new record was queued, and a failure is only
				// logged.
				if (lstUpdateMBDB.Count > 0)
				{
					_noteDataDal.InsertManifestDB(_currentBackupPath, lstUpdateMBDB);
				}
			}
			catch (Exception e)
			{
				LogMessager.WriteInfo("Transfer note attachment failed.Message:" + e.ToString());
			}
			#endregion
		}

		#region 恢复被删除的数据
		/// <summary>
		///插入被删除的数据
		/// </summary>
		public override bool InsertDeletedDataToDataBase()
		{
			// Needs only the target path. Notes selected in NoteDelItemList are written through
			// the DAL, then only the target's database file and index entry are refreshed, and no
			// attachment is copied.
			if (_noteDataDal == null)
			{
				LogMessager.WriteInfo("NoteDataDAL is null.");
				return false;
			}

			if (string.IsNullOrEmpty(_currentBackupPath))
			{
				LogMessager.WriteInfo("Source backup path is null.");
				return false;
			}

			try
			{
				// An exception during insertion returns false before the target manifest is
				// touched.
				List<NoteModel> lstDeletedNote = GetCurrentDeletedData();
				if (lstDeletedNote != null && lstDeletedNote.Count > 0)
				{
					LogMessager.WriteInfo("----Step----:Insert Note delete data start");
					_noteDataDal.InsertRecovertDeletedData(lstDeletedNote);
					LogMessager.WriteInfo("----Step----:Insert Note delete data finished");

				}
				else
				{
					LogMessager.WriteInfo("Get recovery delete note is null.");
				}
			}
			catch (Exception e)
			{
				LogMessager.WriteInfo("Insert note data Failed. Message:" + e.ToString());
				return false;
			}

			// Runs even when no deleted note was selected, and its result becomes this method's
			// result.
			return UpdateTargetManifest();
		}

		/// <summary>
		/// Repeats the target half of UpdateManifest: it copies the database file, then refreshes
		/// its size and hash in the manifest database or the mbdb. No source entry and no
		/// dbLastKeyName entry is touched.
		/// </summary>
		private bool UpdateTargetManifest()
		{
			try
			{
				if (!string.IsNullOrEmpty(_currentBackupPath))
				{
					//1.update db file and mbdb(target backup)
					string targetDbPath = "";
					string targetDbFolderPath = "";
					if (_noteDataDal.isOverTenVersion)
					{
						string targetfoldername = _noteDataDal.dbKeyName.Substring(0, 2);
						targetDbFolderPath = Path.Combine(_currentBackupPath, targetfoldername);
						targetDbPath = Path.Combine(targetDbFolderPath, _noteDataDal.dbKeyName);
					}
					else
					{
						targetDbFolderPath = _currentBackupPath;
						targetDbPath = Path.Combine(_currentBackupPath, _noteDataDal.dbKeyName);
					}
					// As in UpdateManifest, the copy happens only when dbPath exists and the old
					// target file could be deleted. The index refresh still runs otherwise.
					if (File.Exists(_noteDataDal.dbPath))
					{
						var fileInfo = new FileInfo(_noteDataDal.dbPath);
						if (Tools.TryDeleteFile(targetDbPath))
						{
							fileInfo.CopyTo(targetDbPath);
						}
					}

					//update mbdb target backup Media source path
					if (_noteDataDal.isOverTenVersion)
					{
						long targetMbdbFileSize;
						byte[] targetMbdbFileHash;
						UpdateManifestDBFile(targetDbFolderPath, _noteDataDal.dbKeyName, out targetMbdbFileSize, out targetMbdbFileHash);
						_noteDataDal.UpdateManifestDB(_currentBackupPath, _noteDataDal.dbKeyName, targetMbdbFileSize, targetMbdbFileHash);
					}
					else
					{
						UpdateTargetBackupItemMBDBFile(targetDbFolderPath, _noteDataDal.dbKeyName);
					}
				}
			}
			catch (Exception)
			{
				// Any exception, such as a key too short for Substring, returns false with the
				// same log line used by UpdateManifest.
				LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed");
				return false;
			}
			return true;
		}
		#endregion 恢复被删除的数据
	}
}
