/*
 * Holds the state shared by every recovery job: the data object to recover from, the backup paths,
 * count and size progress fields, success and failure counts, and the skip, stop and suspend
 * flags. Subclasses run StartRecoveryData and call CheckSuspendThread between items. A caller sets
 * IsSuspend and later calls ResetThread to release the wait. Progress and disk-space conditions
 * reach listeners only through the two events.
 */
using System;
using SqliteDAO.DeviceData;
using System.Threading;

namespace RecoveryBLL.RecoveryData
{
    public abstract class RecoveryBase
    {
        /// <summary>
        /// 数据库信息
        /// </summary>
        protected AbstractData RecoverDataDal;
        /// <summary>
        /// 备份文件所在目录
        /// </summary>
        public string SourceBackupPath { get; set; }
        public string CurrentBackupPath { get; set; }
        /// <summary>
        /// 恢复文件数据总数量
        /// </summary>
        public double TotalCount;
        /// <summary>
        /// 恢复数量进度：当前恢复文件数量
        /// </summary>
        protected double CurrCount;
        /// <summary>
        /// 文件总大小
        /// </summary>
        protected long TotalSize;
        /// <summary>
        /// 文件恢复进度：当前恢复文件大小
        /// </summary>
        protected long CurrSize;
        //语言
        public string Culture { get; set; }
        /// <summary>
        /// 成功数量
        /// </summary>
        public int SuccessCount { get; set; }
        /// <summary>
        /// 失败数量
        /// </summary>
        public int FailureCount { get; set; }
        /// <summary>
        ///是否点击了跳过按钮
        /// </summary>
        public bool IsSkip;
        /// <summary>
        /// 是否终止操作
        /// </summary>
        public bool IsStop;
        /// <summary>
        /// 线程是否挂起
        /// </summary>
        public bool IsSuspend;
        /// <summary>
        /// UI挂起恢复用线程
        /// </summary>
        public AutoResetEvent autoReset = new AutoResetEvent(false);

        public RecoveryBase(AbstractData abstractData)
        {
            RecoverDataDal = abstractData;
        }

        /// <summary>
        /// 恢复进度信号
        /// </summary>
        public delegate void RecoveryProgressHandler(double progress);

        public event RecoveryProgressHandler RecoveryProgressEvent;

        /// <summary>
        /// IO异常信号
        /// </summary>
        public delegate void IODiskExceptionHandler();
        public event IODiskExceptionHandler IODiskExceptionEvent;

        /// <summary>
        /// 恢复线程
        /// </summary>
        public void ResetThread()
        {
            // AutoResetEvent lets one waiting call to CheckSuspendThread continue and then resets
            // itself, so each resume releases one wait.
            if (autoReset != null)
            {
                autoReset.Set();
            }
        }

        /// <summary>
        /// 挂起线程
        /// </summary>
        public void CheckSuspendThread()
        {
            // Blocks only while IsSuspend is true; a Set issued before the wait is kept by the
            // event, so the next wait returns at once.
            if (IsSuspend)
            {
                if (autoReset != null)
                {
                    autoReset.WaitOne();
                }
            }
        }

        /// <summary>
        /// 开始数据恢复
        /// </summary>
        /// <returns></returns>
        public abstract bool StartRecoveryData();
        /// <summary>
        /// 触发按记录数量为单位的进度事件
        /// </summary>
        public void OnRecoveryCountProgress()
        {
            // Gives the percentage of records done, rounded to two decimals: CurrCount 3 of
            // TotalCount 8 gives 37.5. Callers set TotalCount from a non-empty list first.
            double rate = Math.Round(CurrCount / TotalCount*100, 2);
            if (RecoveryProgressEvent != null)
            {
                RecoveryProgressEvent(rate);
            }
        }

        /// <summary>
        /// 触发按文件大小为单位的进度事件
        /// </summary>
        public void OnRecoverySizeProgress()
        {
            // Works like the count rate but by bytes: a CurrSize of 512 out of a TotalSize of 2048
            // gives 25.
            double rate = Convert.ToDouble(CurrSize) / Convert.ToDouble(TotalSize) * 100;
            rate= Math.Round(rate, 2);
            if (RecoveryProgressEvent != null)
            {
                RecoveryProgressEvent(rate);
            }
        }
        /// <summary>
        /// 触发IO异常事件
        /// </summary>
        public void OnDiskSpaceException()
        {
            // With no handler attached, the call does nothing.
            if (IODiskExceptionEvent != null)
            {
                IODiskExceptionEvent();
            }
        }

        /// <summary>
        /// 清除临时文件夹中数据
        /// </summary>
        public abstract void CleanCachesData();
    }
}
