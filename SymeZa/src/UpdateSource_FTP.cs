using System;
using System.Collections.Generic;
using item.Shared.Logger;
using System.IO;
using System.Xml;
using FluentFTP;
using item.Shared;
using item.Shared.OS;
using System.Threading.Tasks;

namespace SymeZa
{
    public class UpdateSource_FTP : IUpdateSource
    {
        public event Action<UpdateProgress> DownloadProgress;

        private string FTP_Server_IP = null;
        private int FTP_Server_Port = 0;
        private string FTP_Server_User = null;
        private string FTP_Server_Password = null;
        /// <summary>
        /// Static, so every instance of this class shares one value.
        /// </summary>
        private static DateTime FreshestTime;
        private SymeZaApp Log;

        public string UpdateURL { get { return "ftp://" + FTP_Server_IP + ":" + FTP_Server_Port.ToString(); } }
        public string Name { get; private set; } = "FTP";

        public UpdateSource_FTP(SymeZaApp _Log, string IP, int Port, string _User, string _Password)
        {
            FTP_Server_IP = IP;
            FTP_Server_Port = Port;
            FTP_Server_User = _User;
            FTP_Server_Password = _Password;
            Log = _Log;

            // The match is exact and case-sensitive, so "LocalHost" is passed to FtpClient
            // unchanged.
            if (FTP_Server_IP == "localhost")
            {
                FTP_Server_IP = "127.0.0.1";
            }
        }

        public async Task<bool> DownloadUpdatesAsync(List<string> UpdateList)
        {
            return await TaskConverter.ToTaskAsync(() => DownloadUpdates(UpdateList));
        }

        public async Task<XmlDocument> DownloadUpdateInfoAsync()
        {
            return await TaskConverter.ToTaskAsync(() => DownloadUpdateInfo());
        }

        private XmlDocument DownloadUpdateInfo()
        {
            FtpClient client = null;
            try
            {
                // define FTP connection
                try
                {
                    client = new FtpClient(FTP_Server_IP, FTP_Server_Port, FTP_Server_User, FTP_Server_Password);
                    // Binary mode keeps the encrypted payload byte-for-byte, with no ASCII-mode
                    // line-ending conversion.
                    client.DownloadDataType = FtpDataType.Binary;
                    // A failed connect is logged and yields null; the finally block then skips
                    // Disconnect because IsConnected is false.
                    client.Connect();
                }
                catch (Exception ex) { Log.LogEvent("FTP failure. Exception: " + ex.Message, true, LogType.Error, ex); return null; }

                // Update Changelog first
                try
                {
                    FreshestTime = DateTime.MinValue;
                    string dirname = SymeZaApp.BaseDir + "\\News";
                    // Existing local files are skipped. A failure here is only logged, so the
                    // version list is still fetched.
                    client.DownloadDirectory(dirname, "News", FtpFolderSyncMode.Update, FtpLocalExists.Skip);
                    if (FreshestTime > DateTime.MinValue)
                    {
                        Log.LogEvent("News update '" + FreshestTime.ToUniversalTime().ToString("dd.MM.yyyy HH.mmZ") + "' downloaded.", true, LogType.Information, null);
                    }
                }
                catch (Exception ex) { Log.LogEvent("FTP failure. Exception: " + ex.Message, true, LogType.Error, ex); }

                // Right state, let's download the listing
                using (MemoryStream ms = new MemoryStream(2000000))
                {
                    // Unlike the News sync, a failure to fetch the version list ends the call with
                    // null.
                    try { client.Download(ms, "versionlist.xml"); }
                    catch (Exception ex) { Log.LogEvent("FTP failure. Exception: " + ex.Message, true, LogType.Error, ex); return null; }
                    // Download leaves the position at the end, so it must be rewound before
                    // XmlDocument.Load reads the stream.
                    ms.Position = 0;

                    // parse the version list
                    XmlDocument doc = new XmlDocument();
                    // Malformed XML throws into the outer catch, which logs it and also returns
                    // null.
                    doc.Load(ms);
                    return doc;
                }
            }
            catch (Exception ex)
            {
                Log.LogEvent("Unable to get remote filelist: " + ex.Message, true, LogType.Error, ex);
            }
            finally { if (client != null && client.IsConnected) client.Disconnect(); }
            return null;
        }

        //------------------------------------------------------------------------------------------

        private bool DownloadUpdates(List<string> UpdateList)
        {
            FtpClient client = null;
            int countErrors = 0;
            try
            {
                // define FTP connection
                try
                {
                    client = new FtpClient(FTP_Server_IP, FTP_Server_Port, FTP_Server_User, FTP_Server_Password);
                    client.DownloadDataType = FtpDataType.Binary;
                    client.Connect();
                }
                catch (Exception ex) { Log.LogEvent("FTP failure. Exception: " + ex.Message, true, LogType.Error, ex); return false; }

                // get all files!
                int i = 0;
                // Total is taken before the loop. With an empty list the loop never runs and no
                // division by zero happens, so the method returns true.
                int Total = UpdateList.Count;
                using (MemoryStream ms = new MemoryStream(20000000))
                {
                    // Successful entries are collected here and removed only after the loop,
                    // because removing from UpdateList while enumerating it would throw.
                    List<string> DownloadedUpdates = new List<string>();

                    foreach (string str in UpdateList)
                    {
                        try
                        {
                            // Both the remote name and the local name without FakeFileEnding must
                            // resolve inside the base directory, since the file is written under
                            // the stripped name.
                            if (!IsInsideBaseDir(str) || !IsInsideBaseDir(str.Replace(SymeZaApp.FakeFileEnding, "")))
                            {
                                throw new InvalidDataException("Invalid file path '" + str + "'.");
                            }

                            // One buffer is reused for every file. Truncating it stops a shorter
                            // file from keeping trailing bytes of the previous one.
                            ms.SetLength(0);
                            client.Download(ms, str);
                            ms.Position = 0;

                            i++;
                            // Fired after the download but before decoding and writing, so Count
                            // counts fetched files. For example, with Total 4 the second file
                            // reports Percentage 0.5.
                            DownloadProgress?.Invoke(new UpdateProgress { Percentage = (double)i / (double)Total, Count = i, Total = Total });

                            string dirname = Path.GetDirectoryName(str);
                            if (!Directory.Exists(SymeZaApp.BaseDir + dirname))
                            {
                                // Errors are swallowed here. If the folder is still missing, the
                                // FileStream below throws and the file is counted as failed.
                                try { Directory.CreateDirectory(SymeZaApp.BaseDir + dirname); }
                                catch (Exception) { }
                            }

                            string filename = str.Replace(SymeZaApp.FakeFileEnding, "");

                            // write decompressed, decrypted stream to file and clean up afterwards
                            byte[] objFileIV = new byte[7];
                            // The first 7 bytes of the payload are the IV passed to the decoder.
                            ms.Read(objFileIV, 0, objFileIV.Length);
                            using (FileStream fileStream = new FileStream(SymeZaApp.BaseDir + filename, FileMode.Create, FileAccess.Write))
                            {
                                // For a 100-byte download, the 7 IV bytes are already consumed and
                                // 85 bytes (offsets 7 to 91) are read, so the last 8 bytes are
                                // never passed on. A payload under 15 bytes gives a negative size,
                                // which throws and is counted as an error.
                                byte[] objFileData = new byte[ms.Length - 15];
                                int DataLength = ms.Read(objFileData, 0, objFileData.Length);
                                var decrdata = Encryptor.DeobfuscateDataStream(objFileData, objFileIV);
                                fileStream.Write(decrdata, 0, decrdata.Length);
                            }

                            Log.LogEvent(i.ToString().PadRight(3) + ". '" + filename + "' updated.", true, LogType.Information, null);
                            DownloadedUpdates.Add(str);
                        }
                        catch (Exception ex)
                        {
                            Log.LogEvent("Could not download '" + str + "'. " + ex.Message, true, LogType.Error, ex);
                            // A failed file stays in UpdateList and makes the method return false,
                            // but the remaining files are still tried.
                            countErrors++;
                        }
                    }

                    foreach (string str in DownloadedUpdates)
                    {
                        // The caller's list is changed in place, leaving only the entries that
                        // failed, so it can be passed again for a retry.
                        UpdateList.Remove(str);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogEvent("Failed updating. " + ex.Message, true, LogType.Error, ex);
                return false;
            }
            finally { if (client != null && client.IsConnected) client.Disconnect(); }

            if (countErrors > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resolves BaseDir plus the relative path to a full path and accepts it only if it starts
        /// with the base path plus a separator. With BaseDir "C:\App", "\..\x" resolves to "C:\x"
        /// and is rejected.
        /// </summary>
        private static bool IsInsideBaseDir(string relativePath)
        {
            string baseDir = string.IsNullOrEmpty(SymeZaApp.BaseDir) ? "." : SymeZaApp.BaseDir;
            // The trailing separator keeps a sibling such as "C:\AppOther" from matching the
            // prefix "C:\App". An empty BaseDir falls back to the current directory.
            string basePath = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(SymeZaApp.BaseDir + relativePath);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
