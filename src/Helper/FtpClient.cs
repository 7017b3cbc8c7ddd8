/*
 * Wraps FtpWebRequest so that each FTP operation is one call on a client holding a host prefix and
 * credentials. Every method builds a new request from host plus a relative path, sets credentials
 * and transfer options, gets the response and closes it before returning. Most WebException cases
 * come back as a status string, false, an empty string or a one-empty-entry array, not as an
 * exception. The request, response and stream are kept in instance fields that each call
 * overwrites. FTPConnection relies on the listing methods, download and delete.
 */
using System;
using System.IO;
using System.Net;

namespace RalleLor.Profiler.FTPOS.Helper
{
    public class FtpClient
    {
        /// <summary>
        /// host must be a full URI prefix ending in "/", because each method appends a relative
        /// path directly to it.
        /// </summary>
        private string host = null;
        private string user = null;
        private string pass = null;
        /// <summary>
        /// These are shared fields. Each call replaces them with its own objects, so an overlapping
        /// call on the same instance would swap out objects that another call is still using.
        /// </summary>
        private FtpWebRequest ftpRequest = null;
        private FtpWebResponse ftpResponse = null;
        private Stream ftpStream = null;
        /// <summary>
        /// 2048 × 100 = 204,800 bytes (200 KiB) are read or written per chunk in download and
        /// upload.
        /// </summary>
        private int bufferSize = 2048 * 100;

        //constructor
        public FtpClient(string hostIP, string userName, string password)
        {
            host = hostIP;
            user = userName;
            pass = password;
        }

        //方法，用于从FTP服务器下载文件到本地
        public bool download(string remoteFile, string localFile)
        {
            // Returns true only when the response stream was read to its end and written to
            // localFile. A WebException from the request or the copy gives false. Any other
            // exception, such as one from opening localFile, reaches the caller.
            bool status = false;
            try
            {
                //设置参数
                ftpRequest = (FtpWebRequest)FtpWebRequest.Create(host + remoteFile);
                ftpRequest.Credentials = new NetworkCredential(user, pass);
                ftpRequest.UseBinary = true;
                // Passive mode has the client open the data connection to a port that the server
                // names.
                ftpRequest.UsePassive = true;
                // KeepAlive leaves the control connection open after the response closes, so the
                // next request to the same server can reuse it.
                ftpRequest.KeepAlive = true;
                // UseBinary with DownloadFile retrieves the bytes unchanged, with no line-ending
                // conversion.
                ftpRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                //连接并下载
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                ftpStream = ftpResponse.GetResponseStream();
                using FileStream outputStream = new FileStream(localFile, FileMode.Create);
                //缓冲
                byte[] buffer = new byte[bufferSize];
                // Read returns 0 at the end of the stream, which ends the loop. An empty remote
                // file therefore gives an empty local file and true. FileMode.Create truncates any
                // existing localFile first.
                int readCount = ftpStream.Read(buffer, 0, bufferSize);
                try
                {
                    while (readCount > 0)
                    {
                        outputStream.Write(buffer, 0, readCount);
                        readCount = ftpStream.Read(buffer, 0, bufferSize);
                    }
                    status = true;
                }
                catch (WebException)
                {
                    status = false;
                }
                outputStream.Close();
                ftpStream.Close();
                ftpResponse.Close();
                ftpRequest = null;
            }
            catch (WebException ex)
            {
                status = false;
            }
            return status;
        }

        //方法，用于从本地上传文件到FTP服务器
        public string upload(string remoteFile, string localFile)
        {
            // An empty string means the whole file was sent. Otherwise it holds the server's
            // status text for a WebException, or the exception message.
            string result = "";
            try
            {
                // FileInfo supplies the length sent as ContentLength. A missing localFile makes
                // OpenRead throw, and that exception's message is returned.
                FileInfo fileInfo = new FileInfo(localFile);
                //设置参数
                ftpRequest = (FtpWebRequest)FtpWebRequest.Create(host + remoteFile);

                ftpRequest.Credentials = new NetworkCredential(user, pass);
                ftpRequest.UseBinary = true;
                // A null Proxy sends the request straight to the server instead of through any
                // configured proxy.
                ftpRequest.Proxy = null;
                ftpRequest.KeepAlive = true;
                ftpRequest.Method = WebRequestMethods.Ftp.UploadFile;
                ftpRequest.ContentLength = fileInfo.Length;
                //打开一个文件流 (System.IO.FileStream) 去读上传的文件
                using FileStream fs = fileInfo.OpenRead();
                //把上传的文件写入流
                ftpStream = ftpRequest.GetRequestStream();
                //缓冲    

                byte[] buffer = new byte[bufferSize];
                //写入文件
                int contentLen = fs.Read(buffer, 0, bufferSize);
                try
                {
                    // fs.Read returns 0 at end of file. An exception while writing stops the copy
                    // and becomes the result, and the close steps below still run.
                    while (contentLen != 0)
                    {
                        ftpStream.Write(buffer, 0, contentLen);
                        contentLen = fs.Read(buffer, 0, bufferSize);
                    }
                }
                catch(Exception except)
                {
                    Console.WriteLine(except.ToString());
                    result = except.Message;
                }

                //清理
                fs.Close();
                ftpStream.Close();
                ftpRequest = null;
            }
            catch (WebException ex)
            {
                // ex.Response is null when no reply was received, as with a refused connection, so
                // ?? falls back to the exception's own message.
                result = ((FtpWebResponse)ex.Response)?.StatusDescription ?? ex.Message;
            }
            catch (Exception e)
            {
                result = e.Message;
            }
            return result;
        }

        //方法，用于从FTP服务器删除文件
        public string delete(string deleteFile)
        {
            // Returns "" on success, else the server's status line, or the error message when no
            // server answered. The path is relative to host.
            string result = "";
            try
            {
                //设置参数
                ftpRequest = (FtpWebRequest)FtpWebRequest.Create(host + deleteFile);
                ftpRequest.Credentials = new NetworkCredential(user, pass);
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                ftpRequest.Method = WebRequestMethods.Ftp.DeleteFile;
                //获取FTP服务器的相应
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                //清理
                ftpResponse.Close();
                ftpRequest = null;
            }
            catch (WebException ex)
            {
                result = ((FtpWebResponse)ex.Response)?.StatusDescription ?? ex.Message;
            }
            return result;
        }

        //方法，用于从FTP服务器删除目录
        public string deleteDir(string deleteFile)
        {
            // Removes a server directory. Returns "" on success, otherwise the server's status
            // description, or the exception message when no reply came.
            string result = "";
            try
            {
                //设置参数
                ftpRequest = (FtpWebRequest)FtpWebRequest.Create(host + deleteFile);
                ftpRequest.Credentials = new NetworkCredential(user, pass);
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                ftpRequest.Method = WebRequestMethods.Ftp.RemoveDirectory;
                //获取FTP服务器的相应
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                //清理
                ftpResponse.Close();
                ftpRequest = null;
            }
            catch (WebException ex)
            {
                result = ((FtpWebResponse)ex.Response)?.StatusDescription ?? ex.Message;
            }
            return result;
        }

        //方法，用于从ftp服务器重命名文件
        public void rename(string currentFileNameAndPath, string newFileName)
        {
            // A WebException is swallowed, and the method returns nothing either way, so the
            // caller learns nothing about the outcome.
            try
            {
                ftpRequest = (FtpWebRequest)FtpWebRequest.Create(host + currentFileNameAndPath);
                ftpRequest.Credentials = new NetworkCredential(user, pass);
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                ftpRequest.Method = WebRequestMethods.Ftp.Rename;
                ftpRequest.RenameTo = newFileName;
                //获取Ftp服务器的响应
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                //清理
                ftpResponse.Close();
                ftpRequest = null;
            }
            catch (WebException)
            {
            }
        }

        //方法用来创建位于FTP服务器上的目录
        public string createDirectory(string newDirectory)
        {
            // "" means the server reported the directory created. Otherwise the result holds the
            // server's status text, or the exception message when no reply came.
            string result = "";
            try
            {
                ftpRequest = (FtpWebRequest)FtpWebRequest.Create(host + newDirectory);
                ftpRequest.Credentials = new NetworkCredential(user, pass);
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                ftpRequest.Method = WebRequestMethods.Ftp.MakeDirectory;
                //获取Ftp服务器的响应
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                //清理
                ftpResponse.Close();
                ftpRequest = null;
            }
            catch (WebException ex)
            {
                result = ((FtpWebResponse)ex.Response)?.StatusDescription ?? ex.Message;
            }
            return result;
        }

        //方法，用于获取指定文件的文件创建时间
        public string getFileCreatedDateTime(string fileName)
        {
            // Returns the server's timestamp of the file, or "" when the request failed.
            try
            {
                ftpRequest = (FtpWebRequest)FtpWebRequest.Create(host + fileName);
                ftpRequest.Credentials = new NetworkCredential(user, pass);
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                ftpRequest.Method = WebRequestMethods.Ftp.GetDateTimestamp;
                // GetDateTimestamp sends MDTM, and the time in the server's reply becomes
                // LastModified.
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                ftpStream = ftpResponse.GetResponseStream();
                StreamReader ftpReader = new StreamReader(ftpStream);
                string fileInfo = null;

                try
                {
                    // The server's answer is parsed into LastModified; the stream itself is empty.
                    fileInfo = ftpResponse.LastModified.ToString();
                }
                catch (Exception exp)
                {
                   Console.WriteLine(exp.ToString());
                }
                ftpReader.Close();
                ftpStream.Close();
                ftpResponse.Close();
                ftpRequest = null;
                // fileInfo is still null if reading LastModified threw, so callers can receive
                // null as well as "".
                return fileInfo;
            }
            catch (WebException)
            {
            }
            return "";
        }

        //方法，用于获取指定文件大小
        public string getFileSize(string fileName)
        {
            try
            {
                ftpRequest = (FtpWebRequest)FtpWebRequest.Create(host + fileName);
                ftpRequest.Credentials = new NetworkCredential(user, pass);
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                // GetFileSize sends SIZE. A server that refuses it, or a missing file, raises a
                // WebException, and the method then returns "".
                ftpRequest.Method = WebRequestMethods.Ftp.GetFileSize;
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                ftpStream = ftpResponse.GetResponseStream();
                StreamReader ftpReader = new StreamReader(ftpStream);
                // The size comes in the response's ContentLength. The stream is empty, so Peek is
                // -1 and the loop below leaves this value.
                string fileInfo = ftpResponse.ContentLength.ToString();
                try
                {
                    while (ftpReader.Peek() != -1)
                    {
                        fileInfo = ftpReader.ReadToEnd();
                    }

                }
                catch (Exception exp)
                {
                   Console.WriteLine(exp.ToString());
                }
                ftpReader.Close();
                ftpStream.Close();
                ftpResponse.Close();
                ftpRequest = null;
                return fileInfo;
            }
            catch (WebException)
            {
            }
            return "";
        }

        //方法，用于获取指定文件夹当目录及文件
        public string[] directoryListSimple(string directory)
        {
            try
            {
                ftpRequest = (FtpWebRequest)FtpWebRequest.Create(host + directory);
                ftpRequest.Credentials = new NetworkCredential(user, pass);
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                // ListDirectory sends NLST, which returns bare names, one per line.
                ftpRequest.Method = WebRequestMethods.Ftp.ListDirectory;
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                ftpStream = ftpResponse.GetResponseStream();
                StreamReader ftpReader = new StreamReader(ftpStream);
                string directoryRow = null;
                try
                {
                    while (ftpReader.Peek() != -1)
                    {
                        // Each line gets a "|" appended. Lines a and b build "a|b|", which splits
                        // into a, b and a trailing empty string.
                        directoryRow +=  ftpReader.ReadLine() + "|";
                    }
                }
                catch (Exception exp)
                {
                    directoryRow = null;
                }
                ftpReader.Close();
                ftpStream.Close();
                ftpResponse.Close();
                ftpRequest = null;
                try
                {
                    // For an empty listing nothing was appended, so directoryRow is still null.
                    // Split then throws, the exception is printed, and control falls through to
                    // the single-empty-entry result.
                    var directoryList = directoryRow.Split("|".ToCharArray());
                    return directoryList;
                }
                catch (Exception ex)
                {
                   Console.WriteLine(ex.ToString());
                }
            }
            catch (WebException)
            {
            }
            // A WebException also ends here, so one empty entry stands for an empty listing as
            // well as a failed one.
            return new string[] { "" };
        }

        //方法，用于获取指定文件夹当目录
        public string[] directoryListFile(string directory)
        {
            try
            {
                ftpRequest = (FtpWebRequest)FtpWebRequest.Create(host + directory);
                ftpRequest.Credentials = new NetworkCredential(user, pass);
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                ftpRequest.Method = WebRequestMethods.Ftp.ListDirectory;         //simple list.
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                ftpStream = ftpResponse.GetResponseStream();
                StreamReader ftpReader = new StreamReader(ftpStream);
                string directoryRow = null;
                try
                {
                    // ReadToEnd returns "" for an empty listing, so the split below gives zero
                    // entries rather than the fallback. The split breaks only at "\r\n" and drops
                    // empty pieces, so "a\r\nb\r\n" gives a and b.
                    directoryRow = ftpReader.ReadToEnd();
                }
                catch (Exception exp)
                {
                    directoryRow = null;
                }
                ftpReader.Close();
                ftpStream.Close();
                ftpResponse.Close();
                ftpRequest = null;
                //创建一个目录列表
                try
                {
                    //根据换行符为目录列表分割列表
                    string[] directoryList = directoryRow.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    return directoryList;
                }
                catch (Exception ex)
                {
                   Console.WriteLine(ex.ToString());
                }
            }
            catch (WebException)
            {
            }
            // Reached on a WebException, or when the split threw because directoryRow was left
            // null by a failed read.
            return new string[] { "" };
        }

        /// <summary>
        /// Works like directoryListSimple, but sends LIST, so each entry is one server-formatted
        /// detail line. The strings between the "|" marks are returned, and a trailing empty entry
        /// follows them.
        /// </summary>
        public string[] directoryListDetailed(string directory)
        {
            try
            {
                ftpRequest = (FtpWebRequest)FtpWebRequest.Create(host + directory);
                ftpRequest.Credentials = new NetworkCredential(user, pass);
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                ftpRequest.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                ftpStream = ftpResponse.GetResponseStream();
                StreamReader ftpReader = new StreamReader(ftpStream);
                string directoryRow = null;
                try
                {
                    while (ftpReader.Peek() != -1)
                    {
                        directoryRow += ftpReader.ReadLine() + "|";
                    }
                }
                catch (Exception exp)
                {
                   Console.WriteLine(exp.ToString());
                   directoryRow = null;
                }
                ftpReader.Close();
                ftpStream.Close();
                ftpResponse.Close();
                ftpRequest = null;
                try
                {
                    var directoryList = directoryRow.Split("|".ToCharArray());
                    return directoryList;
                }
                catch (Exception ex)
                {
                   Console.WriteLine(ex.ToString());
                }
            }
            catch (WebException)
            {
            }
            return new string[] { "" };
        }

    }
}
