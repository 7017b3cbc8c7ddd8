/*
 * Relays vehicle image files between two FTP servers, or reads lane entries from a database,
 * depending on IsServer. At start-up ExecuteAsync loads settings into ConfigHelper.Config. When
 * IsServer is 0, it opens a download and an upload FtpClient, makes sure the upload root folder
 * exists and starts a thread that loops forever. Each pass lists the lane folders under
 * Tollxpert/Profiler/VehicleImage, copies each file to a local folder, uploads it to
 * UploadPath/Profiler/<lane>/<LaneId> and deletes the source, then sleeps. Otherwise it creates an
 * FTPConnection for each lane row that has a value. Progress and errors go to ErrorLogInFile's
 * daily files.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using RalleLor.Profiler.FTPOS.Helper;

namespace RalleLor.Profiler.FTPOS
{
    public class Worker : BackgroundService
    {
        /// <summary>
        /// Both clients are assigned only in the IsServer == 0 branch and are then used from the
        /// relay thread by DownloadFile and CreateFolderOnFTP. In the other mode they stay null.
        /// </summary>
        FtpClient ftpClientDownload = null;
        FtpClient ftpClientUpload = null;

        /// <summary>
        /// The method contains no await, so it runs synchronously during host start-up. It returns
        /// once the relay thread has started or the lane rows have been processed.
        /// </summary>
        protected async override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            try
            {
                // This must run first, since every later step reads ConfigHelper.Config. If it
                // throws partway, its catch leaves the remaining settings unset, and IsServer
                // keeps its default of 0.
                SetVariableValue();

                Common.WriteLog("Profiler FTP Service...", true);

                if (ConfigHelper.Config.IsServer == 0)
                {
                    ftpClientDownload = new FtpClient($"ftp://{ConfigHelper.Config.DownSERVER}/", ConfigHelper.Config.DownFTPUID, ConfigHelper.Config.DownFTPPWD);
                    ftpClientUpload = new FtpClient($"ftp://{ConfigHelper.Config.SERVER}/", ConfigHelper.Config.FTPUID, ConfigHelper.Config.FTPPWD);

                    // With UploadPath "data", this ensures "/data" and then "/data/Profiler" exist
                    // on the upload server before any lane folder is made below them.
                    string objUploadPath = $"{ConfigHelper.Config.UploadPath}/Profiler";
                    CreateFolderOnFTP(objUploadPath);

                    // A new Thread is a foreground thread by default, so this loop keeps the
                    // process alive on its own, independent of stoppingToken.
                    Thread child = new Thread(VehicleImageUpload);
                    child.Start();
                }
                else
                {
                    DataTable _dt = Logic.GetDataTableByQuery("select TollLaneID,Description,DefaultValue1 from mlaneconfigurationdtl where LaneConfigDtlID=140 and Active=1", 0);
                    foreach (DataRow dr in _dt.Rows)
                    {
                        // Rows with an empty value are skipped. Each other row builds an
                        // FTPConnection from that value and the row's TollLaneID, and the instance
                        // is not stored in any field.
                        if (dr["DefaultValue1"].ToString() != "")
                        {
                            Common.WriteLog($"Profiler Get Lane...{dr["DefaultValue1"].ToString()}", true);
                            FTPConnection _ftpConnection = new FTPConnection(dr["DefaultValue1"].ToString(), "admin", "admin", dr["TollLaneID"].ToString());
                        }
                    }
                }
            }

            catch (Exception error)
            {
                // Any exception here ends ExecuteAsync and is recorded through Common.WriteLog as
                // Failed. A relay thread that has already started keeps running.
                Common.WriteLog($"ExecuteAsync:{error.Message}", false);
            }
        }

        private List<FTPList> _objFTPList = new List<FTPList>();

        /// <summary>
        /// The loop has no exit. When a pass throws, the error is logged and the next pass starts
        /// at once, because the Sleep is skipped. With TransferTime 30, successful passes are 30
        /// seconds apart, and 0 runs them back to back.
        /// </summary>
        public void VehicleImageUpload()
        {
            while (true)
            {
                try
                {
                    DownloadFile();
                    Thread.Sleep(TimeSpan.FromSeconds(ConfigHelper.Config.TransferTime));
                }
                catch (Exception error)
                {
                    ErrorLogInFile("VehicleImageUpload==" + error.Message, false);
                }
            }
        }

        /// <summary>
        /// Each entry under VehicleImage is treated as a lane ID. For every lane, the method
        /// creates the local and remote folders and then relays each file in that lane folder.
        /// </summary>
        public void DownloadFile()
        {
            List<string> objLaneIDList = new List<string>();
            string[] TransDetailsDirectories = ftpClientDownload.directoryListSimple("Tollxpert/Profiler/VehicleImage");
            for (int i = 0; i < TransDetailsDirectories.Count(); i++)
            {
                objLaneIDList.Add(TransDetailsDirectories[i]);
            }
            for (int i = 0; i <= (objLaneIDList.Count - 1); i++)
            {
                // An entry containing a dot is taken to be a file rather than a lane folder.
                // IsPlainName makes sure the lane name is used as exactly one path segment, both
                // locally and on the upload server.
                if (!objLaneIDList[i].Contains(".") && IsPlainName(objLaneIDList[i]))
                {
                    // With Drive "D:\" and lane "L01" on Windows, files are stored locally in
                    // D:\TollXpert\Profiler\L01 before being uploaded.
                    string _ImageSavePath = @ConfigHelper.Config.Drive + "TollXpert" + ConfigHelper.Config.Seperator + "Profiler" + ConfigHelper.Config.Seperator + objLaneIDList[i];
                    CreateDirectoryNew(_ImageSavePath);

                    // With UploadPath "data" and LaneId "5", files for lane "L01" go to
                    // data/Profiler/L01/5 on the upload server.
                    string objUploadPath = $"{ConfigHelper.Config.UploadPath}/Profiler/{objLaneIDList[i]}";
                    // This runs on every pass, so it meets folders that already exist. The
                    // LaneId level is the one each upload below goes into.
                    CreateFolderOnFTP(objUploadPath + "/" + ConfigHelper.Config.LaneId);
                    ErrorLogInFile("DownloadFile==Path created" + objUploadPath, false);


                    string objPath = $"Tollxpert/Profiler/VehicleImage/{objLaneIDList[i]}";
                    string[] TransDetailsDirectory = ftpClientDownload.directoryListFile(objPath);
                    for (int j = 0; j < TransDetailsDirectory.Count(); j++)
                    {
                        // File names get the same single-segment check as lane names, because they
                        // are joined into local and remote paths.
                        if (TransDetailsDirectory[j] != "" && IsPlainName(TransDetailsDirectory[j]))
                        {
                            try
                            {

                                // This entry is logged before the transfer, so it appears even
                                // when the download or upload then fails.
                                ErrorLogInFile("DownloadFile==" + _ImageSavePath + ConfigHelper.Config.Seperator + TransDetailsDirectory[j], false);

                                // Order matters here. The device copy is deleted only after the
                                // download succeeded and the upload reported no error, so a failed
                                // file stays on the device for the next pass.
                                if (ftpClientDownload.download(objPath + "/" + TransDetailsDirectory[j], _ImageSavePath + ConfigHelper.Config.Seperator + TransDetailsDirectory[j])
                                    && ftpClientUpload.upload(objUploadPath + "/" + ConfigHelper.Config.LaneId + "/" + TransDetailsDirectory[j], _ImageSavePath + ConfigHelper.Config.Seperator + TransDetailsDirectory[j]) == "")
                                {
                                    ftpClientDownload.delete($"{objPath}//{TransDetailsDirectory[j]}");
                                }

                            }
                            catch (Exception error)
                            {
                                // An exception affects only this file. The loop moves on to the
                                // next one, and the file is tried again on a later pass.
                                ErrorLogInFile("DownloadFile==" + error.Message, false);
                            }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Returns true only for a non-empty single name that is not "." or "..", and contains no
        /// slash or backslash. The last check also rejects anything the current platform would
        /// split further, such as a drive prefix on Windows.
        /// </summary>
        private static bool IsPlainName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name != "." && name != ".."
                && name.IndexOfAny(new[] { '/', '\\' }) < 0
                && Path.GetFileName(name) == name;
        }

        /// <summary>
        /// Creates every level of a remote path as an absolute path: "data/Profiler/L01/5" becomes
        /// "/data", "/data/Profiler", "/data/Profiler/L01" and "/data/Profiler/L01/5". The whole
        /// loop shares one try, so an exception stops the remaining levels and is logged.
        /// </summary>
        private void CreateFolderOnFTP(string _path)
        {
            try
            {
                string _Back = "";
                var values = _path.Split('/');
                foreach (string value in values)
                {

                    _Back = _Back + "/" + value;
                    ftpClientUpload.createDirectory(_Back);

                }
            }
            catch (Exception error)
            {
                ErrorLogInFile("CreateFolderOnFTP==" + error.Message, false);

            }
        }

        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders. Errors are logged
        /// instead of thrown.
        /// </summary>
        public void CreateDir(string path)
        {
            try
            {
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
            }
            catch (Exception error)
            {
                ErrorLogInFile("CreateDir==" + error.Message, false);
            }
        }

        /// <summary>
        /// Convert.ToInt32 returns 0 for a missing key, and throws for text that is not a number.
        /// IsServer is assigned last, so any earlier exception leaves it at 0 and the relay mode is
        /// chosen.
        /// </summary>
        private void SetVariableValue()
        {
            try
            {
                var tdbType = ConfigHelper.Config.Configuration.GetSection("dbType").Value;
                var tdbConnection = ConfigHelper.Config.Configuration.GetSection("dbConnection").Value;
                switch (tdbType)
                {
                    case "1": ConfigHelper.Config.DbType = ConfigHelper.DbConnectionType.SqlServer; break;
                    case "2": ConfigHelper.Config.DbType = ConfigHelper.DbConnectionType.MySql; break;
                    case "3": ConfigHelper.Config.DbType = ConfigHelper.DbConnectionType.Oracle; break;
                    case "4": ConfigHelper.Config.DbType = ConfigHelper.DbConnectionType.Postgres; break;
                }
                ConfigHelper.Config.ServerConString = ConfigHelper.Config.Configuration.GetSection("dbConnection").Value;

                var tDrive = ConfigHelper.Config.Configuration.GetSection("Drive");
                ConfigHelper.Config.Drive = tDrive.Value;

                // Linux gets "/", and every other platform gets a backslash. All local paths in
                // the program are joined with this value.
                ConfigHelper.Config.Seperator = (RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? "/" : "\\");

                ConfigHelper.Config.ProjectID = ConfigHelper.Config.Configuration.GetSection("ProjectID").Value;
                ConfigHelper.Config.PlazaID = ConfigHelper.Config.Configuration.GetSection("PlazaID").Value;
                ConfigHelper.Config.LaneId = ConfigHelper.Config.Configuration.GetSection("LaneId").Value;
                ConfigHelper.Config.LaneIp = ConfigHelper.Config.Configuration.GetSection("LaneIp").Value;
                ConfigHelper.Config.SERVER = ConfigHelper.Config.Configuration.GetSection("SERVER").Value;
                ConfigHelper.Config.FTPUID = ConfigHelper.Config.Configuration.GetSection("FTPUID").Value;
                ConfigHelper.Config.FTPPWD = ConfigHelper.Config.Configuration.GetSection("FTPPWD").Value;
                ConfigHelper.Config.UploadPath = ConfigHelper.Config.Configuration.GetSection("UploadPath").Value;
                ConfigHelper.Config.DownSERVER = ConfigHelper.Config.Configuration.GetSection("DownSERVER").Value;
                ConfigHelper.Config.DownFTPUID = ConfigHelper.Config.Configuration.GetSection("DownFTPUID").Value;
                ConfigHelper.Config.DownFTPPWD = ConfigHelper.Config.Configuration.GetSection("DownFTPPWD").Value;
                ConfigHelper.Config.TransferTime = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("TransferTime").Value);
                ConfigHelper.Config.IsServer = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("IsServer").Value);

            }
            catch (Exception error)
            {
                ErrorLogInFile("SetVariableValue==" + error.Message, false);
            }
        }

        /// <summary>
        /// Appends a framed entry to a daily file under
        /// Drive/TollXpert/Log/TollXpertProfilerFTPService/Success or Failled. Every call in this
        /// class passes false, so all entries land in the Failled folder. The method has no
        /// try/catch of its own, so an I/O error reaches the caller.
        /// </summary>
        public void ErrorLogInFile(string Message, bool OperationType)//OperationType = true for success//OperationType = false for failled
        {
            String ServiceName = "TollXpertProfilerFTPService";
            var FolderPath = @ConfigHelper.Config.Drive + "TollXpert" + ConfigHelper.Config.Seperator + "Log" + ConfigHelper.Config.Seperator + ServiceName + ConfigHelper.Config.Seperator + (OperationType ? "Success" : "Failled");
            CreateDirectoryNew(@FolderPath);
            // The file name is the day as dd_MM_yyyy, so all entries from one day share a file.
            string filepath = FolderPath + ConfigHelper.Config.Seperator + DateTime.Now.ToString("dd_MM_yyyy") + ".txt";   //Text File Name
            FileStream fileStream = null;
            if (!File.Exists(filepath))
            {
                using (fileStream = File.Create(filepath))
                {

                }
            }
            String hostName = System.Net.Dns.GetHostName();
            fileStream = File.Open(filepath, FileMode.Append);
            using StreamWriter streamWriter = new StreamWriter(fileStream);
            streamWriter.Write("-----------------------------------------------------------------------------------------------------------------------------");
            streamWriter.Write(Environment.NewLine);
            // The time uses a 12-hour clock with an AM/PM marker and six fractional digits,
            // between two dashed separator lines.
            streamWriter.Write(Message + "--Date Time--" + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.ffffff tt") + "-");
            streamWriter.Write(Environment.NewLine);
            streamWriter.Write("-----------------------------------------------------------------------------------------------------------------------------");
            streamWriter.Write(Environment.NewLine);
            streamWriter.Close();
            fileStream.Close();
        }

        /// <summary>
        /// Creates the path one level at a time. A level that fails is ignored, and the later
        /// levels are still tried. The empty first part of an absolute path such as /tmp/x
        /// counts as a level, so the leading separator is kept.
        /// </summary>
        public void CreateDirectoryNew(string Path)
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

    /// <summary>
    /// Pairs an FTPConnection with a profiler's IP address, user name, password and a connection
    /// flag held as a string.
    /// </summary>
    public class FTPList
    {
        public FTPConnection _ftpConnection { get; set; }
        public string ProfilerIP { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string IsConnnected { get; set; }
    }
}
