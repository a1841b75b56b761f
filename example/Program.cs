using System;
using System.IO;
using RecoveryBLL.RecoveryData;
using RecoveryBLL.Utility;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;

namespace Example
{
    /// <summary>
    /// Exports two text message conversations as text files into the folder named on the command
    /// line, the way a caller does: fill the data object, set the export folder, start.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: dotnet run --project example -- <export folder>");
                return 1;
            }
            string exportFolder = Path.GetFullPath(args[0]);
            Directory.CreateDirectory(exportFolder);

            // Only exported, not merged into a backup, so the data object needs no current backup.
            SMSDataDAL smsData = new SMSDataDAL(null);
            SMSChatModel anna = new SMSChatModel { ContactName = "Anna", ChatIdentifier = "+15550100", IsSelected = true };
            anna.MsgModelList.Add(new MessageModel { MsgText = "Lunch at noon?", MsgDateText = "2024-05-01 11:02:13", IsSent = 1, IsSelected = true });
            anna.MsgModelList.Add(new MessageModel { MsgText = "Yes, see you there.", MsgDateText = "2024-05-01 11:05:40", IsRead = 1, IsSelected = true });
            anna.MsgModelList.Add(new MessageModel { MsgText = "(not selected, not exported)", MsgDateText = "2024-05-01 11:06:00" });
            SMSChatModel ben = new SMSChatModel { ContactName = "Ben", ChatIdentifier = "+15550101", IsSelected = true };
            ben.MsgModelList.Add(new MessageModel { MsgText = "Call me back, please.", MsgDateText = "2024-05-02 09:30:00", IsRead = 1, IsSelected = true });
            smsData.SMSItemList.Add(anna);
            smsData.SMSItemList.Add(ben);

            RecoveryCaches.CreateInstence().ViewSetExportPath = exportFolder;
            SMSRecovery recovery = new SMSRecovery(smsData, RecoveryFormat.TEXT);
            recovery.RecoveryProgressEvent += progress => Console.WriteLine("progress: " + progress + " %");
            bool started = recovery.StartRecoveryData();

            Console.WriteLine(string.Format("exported: {0}, success: {1}, failure: {2}", started, recovery.SuccessCount, recovery.FailureCount));
            foreach (string file in Directory.GetFiles(RecoveryCaches.CreateInstence().CurrTransferFolder, "*", SearchOption.AllDirectories))
            {
                Console.WriteLine(file);
            }
            return started ? 0 : 1;
        }
    }
}
