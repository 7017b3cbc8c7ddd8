/*
 * Appends timestamped status lines to hourly text logs under the configured drive. WriteLog builds
 * the folder from ConfigHelper.Config.Drive and Seperator, creates it level by level through
 * CreateDirectory if it is missing, makes sure the hour's file exists and then appends one line.
 * Both methods read those two settings, so they only produce useful paths once
 * Worker.SetVariableValue has filled them in. Every error is swallowed, so a logging failure never
 * reaches the caller.
 */
using System;
using System.IO;
using System.Linq;

namespace RalleLor.Profiler.FTPOS.Helper
{
    public class Common
    {
        /// <summary>
        /// Both branches build the same name, so OpertionType does not change where the line goes.
        /// Because ServiceName contains Seperator, the date becomes its own folder level: with
        /// Drive "D:\" the folder is D:\TollXpert\Log\ProfilerFTPServer\&lt;yyyy-MM-dd&gt;.
        /// </summary>
        public static void WriteLog(string message, bool IsSuccess, int OpertionType = 0)
        {
            try
            {
                string ServiceName = "";
                if (OpertionType == 0)
                {
                    ServiceName = "ProfilerFTPServer" + ConfigHelper.Config.Seperator + DateTime.Now.ToString("yyyy-MM-dd");
                }
                else
                {
                    ServiceName = "ProfilerFTPServer" + ConfigHelper.Config.Seperator + DateTime.Now.ToString("yyyy-MM-dd");
                }
                var FolderPath = @ConfigHelper.Config.Drive + "TollXpert" + ConfigHelper.Config.Seperator + "Log" + ConfigHelper.Config.Seperator + ServiceName;

                if (!Directory.Exists(FolderPath))
                {
                    CreateDirectory(FolderPath);
                }
                // The file is named after the unpadded hour from 0 to 23, so a line written at
                // 09:15 goes to 9.txt and at 14:05 to 14.txt.
                string filepath = FolderPath + ConfigHelper.Config.Seperator + DateTime.Now.Hour.ToString() + ".txt";   //Text File Name
                FileStream fileStream = null;
                if (!File.Exists(filepath))
                {
                    using (fileStream = File.Create(filepath))
                    {

                    }
                    fileStream.Close();
                }
                // FileShare.ReadWrite lets other handles read or write the file while this line is
                // appended.
                using (FileStream fileStream1 = new FileStream(filepath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    StreamWriter streamWriter = new StreamWriter(fileStream1);
                    // The newline comes before the entry, so each file starts with an empty line
                    // and a write such as "14:05:09.123 | Started, Status=Success" takes one line.
                    streamWriter.Write(Environment.NewLine);
                    streamWriter.Write(DateTime.Now.ToString("HH:mm:ss.fff"));
                    streamWriter.Write(" | " + message + ", Status=" + (IsSuccess ? "Success" : "Failed"));
                    streamWriter.Flush();
                    streamWriter.Close();
                }
            }
            catch (Exception ex)
            {
                // ignored
            }
        }

        /// <summary>
        /// Splits on Seperator and checks each cumulative prefix, creating any that is missing; a
        /// level that throws is skipped and the next is still tried. For "D:\TollXpert\Log" it
        /// checks "D:", then "D:\TollXpert", then "D:\TollXpert\Log".
        /// </summary>
        public static void CreateDirectory(string Path)
        {
            try
            {
                string[] pathParts = Path.Split(ConfigHelper.Config.Seperator);
                if (pathParts.Length > 0)
                {
                    string currentPath = null;
                    foreach (string pathPart in pathParts)
                    {
                        try
                        {
                            currentPath = (currentPath != null) ? (currentPath + ConfigHelper.Config.Seperator + pathPart) : pathPart;
                            if (!Directory.Exists(currentPath))
                            {
                                Directory.CreateDirectory(currentPath);
                            }
                        }
                        catch { }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
