/*
 * Log writes share one lock, and a failed append is silently dropped, so a logging problem never
 * reaches the code being logged.
 */
using System;
using System.IO;

namespace ToolsBag.SysLog
{
    /// <summary>
    /// Appends time-stamped lines to RecoveryBLL.log beside the program.
    /// </summary>
    public static class LogMessager
    {
        private static readonly object _lock = new object();

        public static void WriteInfo(string message)
        {
            // Serializes writers in this process so that lines from concurrent threads don't
            // interleave in the file.
            lock (_lock)
            {
                try
                {
                    File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "RecoveryBLL.log"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
