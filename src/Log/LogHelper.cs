using System;
using System.Diagnostics;
using System.IO;

namespace MIVETRO.Log
{
    /// <summary>
    /// 日志操作类
    /// </summary>
    public static class LogHelper
    {
        private static readonly object locker = new object();

        /// <summary>
        /// Writes one line (time, type, title where given, message) to the console, to
        /// Log\{type}.log under the application's base directory and to Trace, as the flags say.
        /// </summary>
        /// <param name="logType">日志类型</param>
        /// <param name="title">标题，可为空</param>
        /// <param name="message">内容</param>
        /// <param name="writeConsole">输出到控制台</param>
        /// <param name="writeFile">写入日志文件</param>
        /// <param name="writeTrace">输出到Trace</param>
        public static void WriteLog(LogType logType, string title, string message, bool writeConsole, bool writeFile, bool writeTrace)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}"
                , DateTime.Now, logType, string.IsNullOrEmpty(title) ? "" : title + ": ", message);

            if (writeConsole)
            {
                Console.WriteLine(line);
            }
            if (writeFile)
            {
                string logDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                lock (locker)
                {
                    Directory.CreateDirectory(logDirectory);
                    File.AppendAllText(Path.Combine(logDirectory, logType + ".log"), line + Environment.NewLine);
                }
            }
            if (writeTrace)
            {
                Trace.WriteLine(line);
            }
        }
    }
}
