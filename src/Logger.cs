/*
 * Appends timestamped lines to a text log and prunes old log files. The path is fixed in the
 * constructor and defaults to LogFile.txt in the temp folder. Write produces output only while
 * IsEnabled is true, and it recreates the folder and file before each append. DeleteOldLogs runs
 * on a background task and reports failures through the shared Config's logger.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace AgnosticPaymentListener
{
    public class Logger
    {
        public Boolean IsEnabled { get; set; }
        public String LogFile { get; private set; }

        public Logger(String folderName, String fileName, Boolean replaceOld = false)
        {
            // For example, folder "C:\Logs" and name "app" give C:\Logs\app.txt; blank arguments
            // fall back to "LogFile" and the temp path.
            var logFileName = String.Format("{0}.txt", (!String.IsNullOrWhiteSpace(fileName)) ? fileName : "LogFile");
            var folder = (!String.IsNullOrWhiteSpace(folderName)) ? folderName : Path.GetTempPath();

            LogFile = Path.Combine(folder, logFileName);

            if (File.Exists(LogFile) && replaceOld)
            {
                File.Delete(LogFile);
                Thread.Sleep(250);
            }
        }

        public void DeleteOldLogs(Int32 keepDayOld, String folderName, String fileNamePrefix)
        {
            var logFilePattern = String.Format("{0}*.txt", (!String.IsNullOrWhiteSpace(fileNamePrefix)) ? fileNamePrefix : "LogFile");
            var folder = (!String.IsNullOrWhiteSpace(folderName)) ? folderName : Path.GetTempPath();

            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                Directory.GetFiles(folder, logFilePattern, SearchOption.TopDirectoryOnly).ToList().ForEach(logFile =>
                {
                    try
                    {
                        var info = new FileInfo(logFile);
                        // Age is measured from the last write time in UTC; with keepDayOld 7, a
                        // file last written 7.5 days ago is deleted and one written 6.9 days ago
                        // is kept.
                        if (DateTime.UtcNow.Subtract(info.LastWriteTimeUtc).TotalDays > keepDayOld)
                        {
                            File.Delete(logFile);
                        }
                    }
                    catch (Exception)
                    {
                        Listener.Configuration.Log.Write("**ERROR**", "Could not delete old log file {0}", logFile);
                    }
                });
            });
        }

        public void Write(String foreignKey, String message)
        {
            Write(foreignKey, message, null);
        }

        public void Write(String foreignKey, String message, params object[] arguments)
        {
            if (IsEnabled)
            {
                // Formatting happens only when arguments are given, so a message containing braces
                // that comes through the two-argument overload is written literally.
                if ((arguments != null) && (arguments.Length > 0))
                {
                    message = String.Format(message, arguments);
                }
                message = (message ?? "null");

                if ((!String.IsNullOrWhiteSpace(foreignKey)) && (!String.IsNullOrWhiteSpace(message)))
                {
                    // For example, key "ab12" and message "Starting" give the timestamp, two tabs,
                    // "ab12", a tab and "Starting"; a blank key adds no extra tab.
                    foreignKey += "\t";
                }

                var output = String.Format("{0}\t\t{1}{2}{3}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"), foreignKey, message, Environment.NewLine);

                // The result of MakeLogFile is ignored; AppendAllText creates the file itself if
                // it still does not exist.
                MakeLogFile();
                // Locks on this instance's path string, so appends made through this logger from
                // several threads do not interleave.
                lock (LogFile)
                {
                    File.AppendAllText(LogFile, output);
                }
            }
        }

        private Boolean MakeLogFile()
        {
            try
            {
                var folder = Path.GetDirectoryName(LogFile);
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                    Thread.Sleep(250);
                }

                if (!File.Exists(LogFile))
                {
                    File.Create(LogFile).Dispose();
                    Thread.Sleep(500);

                    // Let everyone access this log!
                    var sec = File.GetAccessControl(LogFile);
                    // New log files are granted full control for the Everyone group, so processes
                    // under other accounts can write to the same log.
                    sec.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule("Everyone",
                        System.Security.AccessControl.FileSystemRights.FullControl,
                        System.Security.AccessControl.AccessControlType.Allow));
                    File.SetAccessControl(LogFile, sec);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
