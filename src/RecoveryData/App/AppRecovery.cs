/*
 * Copies each app's listed files into one folder per app under the recovery export path, tracking
 * progress, successes and failures. StartRecoveryAppData runs the loop. When the iphone field is
 * set it copies from the device through it, otherwise from local paths with Tools.TryCopyFile; a
 * result code of -39 from either stops the whole run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeviceConnector;
using RecoveryBLL.Utility;
using SqliteDAO.DeviceData;
using SqliteDAO.Model.AppDataModel;
using ToolsBag.SysLog;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData.App
{
	public class AppRecovery : RecoveryBase
	{
		/// <summary>
		/// When null, files are copied from the local file system instead of from the device.
		/// </summary>
		public iPhone iphone;

		public AppRecovery(AbstractData abstractData)
			: base(abstractData)
		{
		}

		public bool StartRecoveryAppData(List<AppModel> itemList, RecoveryDataEnum recoveryEnum)
		{
			LogMessager.WriteInfo("-------Start Recovery App--------");
			if (itemList == null || itemList.Count == 0)
			{
				return false;
			}
			CurrCount = 0.0;
			// TotalCount counts files, not apps: apps with 3 and 5 files give 8.
			TotalCount = itemList.Sum((AppModel p) => p.FilesList.Count);
			RecoveryCaches recoveryCaches = RecoveryCaches.CreateInstence();
			if (!recoveryCaches.CreateRecoverExportPath(recoveryEnum))
			{
				return false;
			}
			foreach (AppModel item in itemList)
			{
				CheckSuspendThread();
				if (IsSkip)
				{
					// Also reached after an inner break for -39, because IsSkip is true by then.
					break;
				}
				if (string.IsNullOrEmpty(item.AppName))
				{
					// This renames the caller's model in place, and the files go into an "Unknown"
					// folder.
					item.AppName = "Unknown";
				}
				string appFolderPath = recoveryCaches.CommonSaveFilePath(item.AppName, "", false);
				if (!Directory.Exists(appFolderPath))
				{
					Directory.CreateDirectory(appFolderPath);
				}
				foreach (AppFileModel appFile in item.FilesList)
				{
					string correctedFileName = RecoveryHelp.CorrectFileName(appFile.FileName);
					if (string.IsNullOrEmpty(correctedFileName))
					{
						// Skipped files add nothing to CurrCount or SuccessCount, so they end up
						// counted in FailureCount.
						continue;
					}
					CheckSuspendThread();
					if (IsSkip)
					{
						break;
					}
					string fileName = Tools.TryGetFileNameWithoutExtension(correctedFileName);
					string extension = Tools.TryGetExtension(appFile.FileName);
					// For photos the extension is lower-cased and kept only if it is one of five
					// image types: ".PNG" becomes ".png", while ".JPEG" or no extension becomes
					// ".jpg".
					if (recoveryEnum == RecoveryDataEnum.AppPhotos)
					{
						if (string.IsNullOrEmpty(extension))
						{
							extension = ".jpg";
						}
						else
						{
							extension = extension.ToLower();
							if (extension != ".jpg" && extension != ".gif" && extension != ".png" && extension != ".bmp" && extension != ".tiff")
							{
								extension = ".jpg";
							}
						}
					}
					string destPath = recoveryCaches.CreatFilePath(appFolderPath, fileName, extension, true);
					string filePath = appFile.FilePath;
					if (string.IsNullOrEmpty(filePath))
					{
						continue;
					}
					if (iphone != null)
					{
						int copyResult = TryCopyFileFromDevice(filePath, destPath);
						if (copyResult == -39)
						{
							IsSkip = true;
							OnDiskSpaceException();
							break;
						}
						if (copyResult == 0)
						{
							SuccessCount++;
						}
					}
					else
					{
						int copyResult = Tools.TryCopyFile(filePath, destPath);
						if (copyResult == -39)
						{
							IsSkip = true;
							OnDiskSpaceException();
							break;
						}
						if (copyResult == 0)
						{
							SuccessCount++;
						}
					}
					// Counts every attempted copy, failed ones included.
					CurrCount += 1.0;
					OnRecoveryCountProgress();
				}
			}
			// Anything not copied counts as a failure, including files left when the run stopped:
			// 8 files with 5 successes give 3.
			FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
			return true;
		}

		/// <summary>
		/// Returns 0 on success and -1 with no device. An IOException with HResult 112 gives -39,
		/// and a missing source or any other error gives -10.
		/// </summary>
		private int TryCopyFileFromDevice(string sourcePath, string targetPath)
		{
			int result = -10;
			if (iphone == null)
			{
				return -1;
			}
			if (iphone.ItemExists(sourcePath))
			{
				try
				{
					// An existing target is deleted first; if the delete throws, the error is only
					// logged and the copy is still attempted.
					if (File.Exists(targetPath))
					{
						try
						{
							File.Delete(targetPath);
						}
						catch (Exception ex)
						{
							LogMessager.WriteInfo(ex.Message);
						}
					}
					iphone.CopyFileFromDevice(sourcePath, targetPath);
					return 0;
				}
				catch (IOException ioEx)
				{
					result = ((Tools.HResultPublic(ioEx) != 112) ? (-10) : (-39));
					LogMessager.WriteInfo("TryCopyFile IoException:" + ioEx.Message + "\r\nStackTrace:" + ioEx.StackTrace);
					return result;
				}
				catch (Exception ex)
				{
					result = -10;
					LogMessager.WriteInfo(string.Format("copy source [{0}] to [{1}] failed.", sourcePath, targetPath));
					LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
					LogMessager.WriteInfo("Message:" + ex.Message);
					return result;
				}
			}
			return result;
		}

		public override bool StartRecoveryData()
		{
			return false;
		}

		public override void CleanCachesData()
		{
		}
	}
}
