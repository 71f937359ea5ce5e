/*
 * Writes timestamped lines through one shared instance to log.0.log in a single folder, and
 * rotates files by size. Open must run first to set the folder and the limits; until it succeeds,
 * each write fails inside CommonWrite and is dropped. Writes and Close share one lock, and writes
 * are ignored after Close.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace selleVik.Installer
{
    public class Log
    {
        public static Log Instance = new Log();

        private string _logFolder;
        private FileStream _fileStream;
        private int _maxFileCount;
        private int _maxLength;
        private bool _isClosed;
        private object _syncObj;

        private Log()
        {
            _syncObj = new object();
        }

        private void _Open(int maxFileCount, int maxLength)
        {
            _isClosed = false;
            _maxFileCount = maxFileCount;
            _maxLength = maxLength;

            var logFile = Path.Combine(_logFolder, "log.0.log");

            // Append mode keeps lines from earlier runs, and FileShare.ReadWrite lets other
            // processes open the file while it is written.
            _fileStream = new FileStream(logFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);

            var di = new DirectoryInfo(_logFolder);
            var fis = di.GetFiles();

            // Startup trim: with the default limit of 3 and five files present, log.3.log and
            // log.4.log are deleted. GetFiles counts every file in the folder, not only logs.
            if (fis.Length > maxFileCount)
            {
                for (var i = maxFileCount; i < fis.Length; i++)
                {
                    logFile = Path.Combine(_logFolder, $"log.{i}.log");
                    if (File.Exists(logFile))
                        File.Delete(logFile);
                }
            }
        }

        private void _Close()
        {
            lock (_syncObj)
            {
                _isClosed = true;
                _fileStream?.Close();
            }
        }

        /// <summary>
        /// Encoding happens outside the lock; only file access is serialized.
        /// </summary>
        private void _WriteLog(string msg)
        {
            var buffer = Encoding.UTF8.GetBytes(msg);

            lock (_syncObj)
            {
                if (_isClosed)
                    return;

                _fileStream.Write(buffer, 0, buffer.Length);
                buffer = Encoding.UTF8.GetBytes("\r\n");
                _fileStream.Write(buffer, 0, buffer.Length);
                // Each line is flushed at once, so it is on disk even if the process ends right
                // after.
                _fileStream.Flush();

                // With the default maxLength of 5 << 20, rotation starts once log.0.log reaches
                // 5,242,880 bytes.
                if (_fileStream.Length >= _maxLength)
                {
                    string logFile;

                    // 移除超出个数的日志文件
                    var di = new DirectoryInfo(_logFolder);
                    var fis = di.GetFiles();

                    // Files at index maxFileCount - 1 and above are removed first, to free the
                    // last slot.
                    if (fis.Length >= _maxFileCount)
                    {
                        for (var i = _maxFileCount - 1; i < fis.Length; i++)
                        {
                            logFile = Path.Combine(_logFolder, $"log.{i}.log");
                            if (File.Exists(logFile))
                                File.Delete(logFile);
                        }
                    }

                    // 关闭当前文件
                    _fileStream.Close();

                    // 起用新的文件
                    for (var i = fis.Length - 1; i >= 0; i--)
                    {
                        // The loop walks from the highest index down, so each move lands on a name
                        // already vacated. With files listed as log.0, log.1 and log.2 and the
                        // default limit, log.2 is deleted, log.1 moves to log.2, log.0 moves to
                        // log.1, and a fresh log.0.log is opened.
                        if (i >= _maxFileCount - 1)
                        {
                            logFile = Path.Combine(_logFolder, $"log.{i}.log");
                            if (File.Exists(logFile))
                                File.Delete(logFile);
                        }
                        else
                        {
                            logFile = Path.Combine(_logFolder, $"log.{i + 1}.log");
                            fis[i].MoveTo(logFile);
                        }
                    }

                    logFile = Path.Combine(_logFolder, "log.0.log");
                    _fileStream = new FileStream(logFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                }
            }
        }

        private static void CommonWrite(string type, string msg)
        {
            try
            {
                // Each line carries the local time to the millisecond, the level and the managed
                // thread ID.
                var s = $"[{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff")}][{type}][{Thread.CurrentThread.ManagedThreadId}] {msg}";
                // Exceptions from the file write are swallowed, so logging never throws to
                // callers; Debug output is written only after the file write succeeds.
                Instance._WriteLog(s);
                Debug.WriteLine($"{s}");
            }
            catch
            {
                // ignore all errors
            }
        }

        /// <summary>
        /// Errors from creating the folder or opening the file are ignored, and the logger is left
        /// unopened.
        /// </summary>
        public static void Open(string logFolder, int maxFileCount = 3, int maxLength = 5 << 20)
        {
            try
            {
                logFolder.CreateFolderIfNotExist();
                Instance._logFolder = logFolder;
                Instance._Open(maxFileCount, maxLength);
            }
            catch (Exception)
            {
                // ignore all errors
            }
        }

        public static void Close()
        {
            try
            {
                Instance._Close();
            }
            catch
            {
                // ignore all errors
            }
        }

        public static void Info(string msg)
        {
            CommonWrite("INFO", msg);
        }

        public static void Warn(string msg)
        {
            CommonWrite("WARN", msg);
        }

        public static void Error(string msg)
        {
            CommonWrite("ERROR", msg);
        }
    }
}
