/*
 * Pulls vehicle image files from one lane's FTP server into a local folder tree, with one folder
 * per remote image directory and a lane subfolder below it. The constructor stores the connection
 * details, makes the local Profiler root and starts a thread whose loop calls DownloadFile every
 * ten seconds. DownloadFile lists the remote VehicleImage directory through FtpClient, downloads
 * each file of each dotless entry and deletes the remote copy after a successful download.
 * CreateDirectory builds local paths one segment at a time, and IsInsideFolder limits where the
 * files land.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RalleLor.Profiler.FTPOS.Helper
{
    public class FTPConnection
    {
        string host = null;
        string user = null;
        string pass = null;
        /// <summary>
        /// The last folder level under each mirrored directory, so files from different lanes stay
        /// apart.
        /// </summary>
        string laneid = null;

        FtpClient ftpClientDownload;
        public FTPConnection(String hostIP, String userName, String password, string laneno)
        {
            try
            {
                host = hostIP;
                user = userName;
                pass = password;
                laneid = laneno;
                // The trailing "/" lets FtpClient append relative paths such as
                // "Belroto/Profiler/VehicleImage".
                ftpClientDownload = new FtpClient("ftp://" + host + "/", user, pass);
                Common.WriteLog("Profiler Lane Connected:" + host, true, 0);
                 string targetDir = ConfigHelper.Config.Drive + ConfigHelper.Config.UploadPath + ConfigHelper.Config.Seperator + "Profiler";
                CreateDirectory(targetDir);
                // If anything above throws, the catch below logs it and no polling thread is
                // started.
                Thread t2 = new Thread(VehicleImageUpload);
                t2.Start();
            }
            catch (Exception ex)
            {
                Common.WriteLog("FTPConnection:" + ex.Message, false, 0);
            }
        }
        /// <summary>
        /// Runs forever. DownloadFile catches its own errors, and anything else is logged here
        /// before the loop goes on.
        /// </summary>
        public  void VehicleImageUpload()
        {
            while (true)
            {
                try
                {
                    DownloadFile();
                    Thread.Sleep(TimeSpan.FromSeconds(10));
                }
                catch (Exception ex)
                {
                    Common.WriteLog("VehicleImageUpload:" + ex.Message, false, 0);
                }
            }
        }
        public void DownloadFile()
        {
            try
            {
                List<string> lstDir = new List<string>();
                // The listing ends with an empty entry after the last name, and a failed listing
                // is a single empty entry.
                String[] directoryListing = ftpClientDownload.directoryListSimple("Belroto/Profiler/VehicleImage");
                for (int i = 0; i < directoryListing.Count(); i++)
                {
                    lstDir.Add(directoryListing[i]);
                }

                for (int j = 0; j <= lstDir.Count - 1; j++)
                {
                   // Only names without a dot are treated as image directories. The empty entry
                   // also passes this test, but folder creation is skipped for it below.
                   if (!lstDir[j].Contains(".")) 
                    {
                      string  targetDir = ConfigHelper.Config.Drive + ConfigHelper.Config.UploadPath + ConfigHelper.Config.Seperator + "Profiler" + ConfigHelper.Config.Seperator + lstDir[j] + ConfigHelper.Config.Seperator + laneid;
                    if (lstDir[j] != "")
                    {
                        CreateDirectory(targetDir);
                    }
                    var dirCheck = "Belroto/Profiler/VehicleImage/" + lstDir[j];
                    String[] streamFiles = ftpClientDownload.directoryListFile(dirCheck);
                    for (int n = 0; n < streamFiles.Count(); n++)
                    {
                        if (streamFiles[n] != "")
                        {
                            try
                            {
                                string localFile = targetDir + ConfigHelper.Config.Seperator + streamFiles[n];
                                // GetFullPath resolves ".." and similar segments, so a name that
                                // would land outside targetDir is logged and skipped.
                                if (!IsInsideFolder(targetDir, localFile))
                                {
                                    Common.WriteLog("DownloadFile-2:Skipped file name " + streamFiles[n], false, 0);
                                    continue;
                                }
                                // The remote copy is deleted only after a full download. Otherwise
                                // it stays and is tried again on the next pass.
                                if (ftpClientDownload.download(dirCheck + "/" + streamFiles[n], localFile))
                                {
                                    ftpClientDownload.delete(dirCheck + "//" + streamFiles[n]);
                                }
                            }
                            catch (Exception ex)
                            {
                                Common.WriteLog("DownloadFile-2:" + ex.Message, false, 0);
                            }
                        }
                    }
                    }

                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("DownloadFile-1:" + ex.Message, false, 0);
            }
        }
        /// <summary>
        /// Ending root with exactly one separator keeps C:\img from matching C:\img2\a.jpg, and the
        /// length test rejects targetDir itself. The comparison is ordinal, so case matters.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string candidate)
        {
            string root = System.IO.Path.GetFullPath(baseDir).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string full = System.IO.Path.GetFullPath(candidate);
            return full.StartsWith(root, StringComparison.Ordinal) && full.Length > root.Length;
        }
        public void CreateDirectory(String Path)
        {
            try
            {
                // With a "\" separator, D:\Up\Profiler is checked as D:, then D:\Up, then the full
                // path, and each missing prefix is created.
                String[] ArrPath = Path.Split(ConfigHelper.Config.Seperator);
                if (ArrPath.Length != 0)
                {
                    String paths = null;
                    foreach (String Folder in ArrPath)
                    {
                        // A failed segment is ignored, and the loop moves on to the next one.
                        try
                        {
                            paths = paths != null ? paths + ConfigHelper.Config.Seperator + Folder : Folder;
                            if (!Directory.Exists(paths))
                            {
                                Directory.CreateDirectory(paths);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("CreateDirectory:" + ex.Message, false, 0);
            }
        }
    }
}
