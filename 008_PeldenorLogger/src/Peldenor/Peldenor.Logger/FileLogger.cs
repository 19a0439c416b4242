/*
 * Appends timestamped lines to a text file whose location is worked out from the constructor path
 * before each write, falling back to a dated file under a default directory.
 */
using System;
using System.Globalization;
using System.IO;
using log4net;

namespace Peldenor.Logger
{
    /// <summary>
    ///     The file logger
    /// </summary>
    public class FileLogger : LoggerBase
    {
        private const string defaultFileLogPath = @"c:\\logs\";

        private const int FileSize = 1048576;

        private string logDir;

        public FileLogger(string applicationName, string path)
            : base(applicationName, 0)
        {

            logDir = path;

        }

        public override void LogIt(string message)
        {
            // Resolves logDir to a concrete file path before writing; once resolved, later calls
            // find that file already in place.
            CreateFileDirectoryOnNotExist(); ;
            lock (lockObj)
                using (var sw = new StreamWriter(logDir, true))
                {
                    sw.WriteLine(DateTime.Now.ToString("yyyyMMddHHmmss.fff", CultureInfo.InvariantCulture) + " - " + message);
                    sw.Close();
                }
        }

        /// <summary>
        /// Rewrites logDir. A path containing ".txt" is cut to its folder. A missing target falls
        /// back to the default folder plus ApplicationName, yyyyMMdd and ".text". An existing
        /// folder whose attributes are exactly Directory gets that file name appended. Example:
        /// "D:\app\a.txt" with D:\app present and application "Svc" becomes
        /// D:\app\Svc&lt;yyyyMMdd&gt;.text. Returns true when a file name was chosen here.
        /// </summary>
        private bool CreateFileDirectoryOnNotExist()
        {
            var logFileName = ApplicationName + DateTime.Now.ToString("yyyyMMdd") + ".text";
            if (logDir.LastIndexOf(".txt") >= 0)
            {
                logDir = Path.GetDirectoryName(logDir);
                CreateNewLogFileOnExceeding();

            }
            if (!Directory.Exists(logDir) && !File.Exists(logDir) && !File.Exists(logDir + logFileName))
            {
                Directory.CreateDirectory(defaultFileLogPath);
                logDir = Path.Combine(defaultFileLogPath, logFileName);
                return true;
            }
            //if the path is already present,the log will append themessages...
            if (File.GetAttributes(logDir) == FileAttributes.Directory)
            {
                logDir = Path.Combine(logDir, logFileName);
                return true;
            }
            CreateNewLogFileOnExceeding();
            return false;
        }

        private bool CreateNewLogFileOnExceeding()
        {
            var fileInfo = new FileInfo(logDir);
            if (!fileInfo.Exists)
                return false;
            _ = fileInfo.Length;

            return false;
        }
    }
}
