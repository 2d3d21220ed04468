/*
 * Fetches update metadata and update files over HTTP(S) with WebClient, relative to RootWebURL. It
 * mirrors the FTP source: the async wrappers go through TaskConverter, DownloadUpdateInfo returns
 * versionlist.xml parsed or null, and DownloadUpdates validates, downloads, decodes and writes
 * each listed file while raising DownloadProgress. Unlike the FTP source, it has no News sync
 * step. Each file arrives as one byte array, which is sliced with Buffer.BlockCopy instead of
 * being read from a stream.
 */
using System;
using System.Collections.Generic;
using System.Net;
using item.Shared.Logger;
using System.IO;
using System.Xml;
using item.Shared;
using item.Shared.OS;
using System.Threading.Tasks;

namespace SymeZa
{
    public class UpdateSource_WEB : IUpdateSource
    {
        public event Action<UpdateProgress> DownloadProgress;

        private string RootWebURL = null;
        private SymeZaApp Log;

        public string UpdateURL { get { return RootWebURL; } }
        public string Name { get; private set; } = "WEB";

        public UpdateSource_WEB(SymeZaApp _Log, string URL)
        {
            RootWebURL = URL;
            Log = _Log;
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
            try
            {
                // A new WebClient is created per call and disposed at the end, so nothing is
                // shared between calls.
                using (WebClient client = new WebClient())
                {
                    using (MemoryStream ms = new MemoryStream(2000000))
                    {
                        // get filelist
                        try { var data = client.DownloadData(RootWebURL + "/versionlist.xml"); ms.Write(data, 0, data.Length); }
                        catch (Exception ex) { Log.LogEvent("WEB failure. Exception: " + ex.Message, true, LogType.Error, ex); return null; }
                        // The write leaves the stream at its end; rewinding lets XmlDocument.Load
                        // parse from the start.
                        ms.Position = 0;

                        // parse the version list
                        XmlDocument doc = new XmlDocument();
                        // Malformed XML lands in the outer catch, which logs it and returns null.
                        doc.Load(ms);
                        return doc;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogEvent("Unable to get remote filelist: " + ex.Message, true, LogType.Error, ex);
            }
            return null;
        }

        //------------------------------------------------------------------------------------------

        private bool DownloadUpdates(List<string> UpdateList)
        {
            int countErrors = 0;
            try
            {
                using (WebClient client = new WebClient())
                {
                    // get all files!
                    int i = 0;
                    int Total = UpdateList.Count;
                    // The IV buffer is allocated once and overwritten for each file. objFileData
                    // gets a new array per file.
                    byte[] objFileIV = new byte[7], objFileData;
                    List<string> DownloadedUpdates = new List<string>();

                    foreach (string str in UpdateList)
                    {
                        try
                        {
                            // Both the raw path and the local path without FakeFileEnding must
                            // resolve inside BaseDir.
                            if (!IsInsideBaseDir(str) || !IsInsideBaseDir(str.Replace(SymeZaApp.FakeFileEnding, "")))
                            {
                                throw new InvalidDataException("Invalid file path '" + str + "'.");
                            }

                            var data = client.DownloadData(RootWebURL + "/" + str);

                            // Fewer than 7 bytes makes BlockCopy throw, which is logged and
                            // counted as a failure for this file only.
                            Buffer.BlockCopy(data, 0, objFileIV, 0, 7);
                            // A 100-byte response gives 85 data bytes copied from offset 7,
                            // leaving its final 8 bytes unused. Under 15 bytes, the negative size
                            // throws.
                            objFileData = new byte[data.Length - 15];
                            Buffer.BlockCopy(data, 7, objFileData, 0, objFileData.Length);

                            i++;
                            // Raised before writing, so a file that later fails to write has
                            // already been counted. Three of six gives 0.5.
                            DownloadProgress?.Invoke(new UpdateProgress { Percentage = (double)i / (double)Total, Count = i, Total = Total });

                            string dirname = Path.GetDirectoryName(str);
                            if (!Directory.Exists(SymeZaApp.BaseDir + dirname))
                            {
                                // Failures are ignored; a still-missing folder makes the
                                // FileStream throw, and that file is counted as an error.
                                try { Directory.CreateDirectory(SymeZaApp.BaseDir + dirname); }
                                catch (Exception) { }
                            }

                            string filename = str.Replace(SymeZaApp.FakeFileEnding, "");

                            // write decompressed, decrypted stream to file and clean up afterwards
                            using (FileStream fileStream = new FileStream(SymeZaApp.BaseDir + filename, FileMode.Create, FileAccess.Write))
                            {
                                var decrdata = Encryptor.DeobfuscateDataStream(objFileData, objFileIV);
                                fileStream.Write(decrdata, 0, decrdata.Length);
                            }

                            Log.LogEvent(i.ToString().PadRight(3) + ". '" + filename + "' updated.", true, LogType.Information, null);
                            DownloadedUpdates.Add(str);
                        }
                        catch (Exception ex)
                        {
                            Log.LogEvent("Could not download '" + str + "'. " + ex.Message, true, LogType.Error, ex);
                            // The loop continues after a failure, and the failed name stays in
                            // UpdateList.
                            countErrors++;
                        }
                    }

                    foreach (string str in DownloadedUpdates)
                    {
                        // Removal happens after enumeration ends, leaving the caller only the
                        // names to retry.
                        UpdateList.Remove(str);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogEvent("Failed updating. " + ex.Message, true, LogType.Error, ex);
                return false;
            }
            // Any single per-file failure makes the whole call report false.
            if (countErrors > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts a path only if BaseDir plus the path resolves under the full base path with a
        /// trailing separator, compared case-insensitively. An empty BaseDir means the current
        /// directory.
        /// </summary>
        private static bool IsInsideBaseDir(string relativePath)
        {
            string baseDir = string.IsNullOrEmpty(SymeZaApp.BaseDir) ? "." : SymeZaApp.BaseDir;
            string basePath = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(SymeZaApp.BaseDir + relativePath);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
