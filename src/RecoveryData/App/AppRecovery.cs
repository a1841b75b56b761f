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
					break;
				}
				if (string.IsNullOrEmpty(item.AppName))
				{
					item.AppName = "Unknown";
				}
				string text = recoveryCaches.CommonSaveFilePath(item.AppName, "", false);
				if (!Directory.Exists(text))
				{
					Directory.CreateDirectory(text);
				}
				foreach (AppFileModel files in item.FilesList)
				{
					string text2 = RecoveryHelp.CorrectFileName(files.FileName);
					if (string.IsNullOrEmpty(text2))
					{
						continue;
					}
					CheckSuspendThread();
					if (IsSkip)
					{
						break;
					}
					string fileName = Tools.TryGetFileNameWithoutExtension(text2);
					string text3 = Tools.TryGetExtension(files.FileName);
					if (recoveryEnum == RecoveryDataEnum.AppPhotos)
					{
						if (string.IsNullOrEmpty(text3))
						{
							text3 = ".jpg";
						}
						else
						{
							text3 = text3.ToLower();
							if (text3 != ".jpg" && text3 != ".gif" && text3 != ".png" && text3 != ".bmp" && text3 != ".tiff")
							{
								text3 = ".jpg";
							}
						}
					}
					string destPath = recoveryCaches.CreatFilePath(text, fileName, text3, true);
					string filePath = files.FilePath;
					if (string.IsNullOrEmpty(filePath))
					{
						continue;
					}
					if (iphone != null)
					{
						int num = TryCopyFileFromDevice(filePath, destPath);
						if (num == -39)
						{
							IsSkip = true;
							OnDiskSpaceException();
							break;
						}
						if (num == 0)
						{
							SuccessCount++;
						}
					}
					else
					{
						int num2 = ToolsBag.Tool.Tools.TryCopyFile(filePath, destPath);
						if (num2 == -39)
						{
							IsSkip = true;
							OnDiskSpaceException();
							break;
						}
						if (num2 == 0)
						{
							SuccessCount++;
						}
					}
					CurrCount += 1.0;
					OnRecoveryCountProgress();
				}
			}
			FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
			return true;
		}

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
					result = 0;
					return result;
				}
				catch (IOException ex2)
				{
					result = ((ToolsBag.Tool.Tools.HResultPublic(ex2) != 112) ? (-10) : (-39));
					LogMessager.WriteInfo("TryCopyFile IoException:" + ex2.Message + "\r\nStackTrace:" + ex2.StackTrace);
					return result;
				}
				catch (Exception ex3)
				{
					result = -10;
					LogMessager.WriteInfo(string.Format("copy source [{0}] to [{1}] failed.", sourcePath, targetPath));
					LogMessager.WriteInfo("StackTrace:" + ex3.StackTrace);
					LogMessager.WriteInfo("Message:" + ex3.Message);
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
