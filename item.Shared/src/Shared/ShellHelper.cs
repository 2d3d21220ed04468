/*
 * Runs external commands and exchanges text with pipe files. Command and Bash are string extension
 * methods: each starts a process with "-c" and one quoted argument, redirects either standard
 * output or standard error, waits briefly, then reads that stream to the end. SendToLinuxPipeFile
 * writes one message. ReadFromLinuxPipeFile returns an unstarted thread that reads the file over
 * and over and passes each chunk to a callback. Both pipe methods report failures only through the
 * static LogMessage event.
 */
using item.Shared.Logger;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace item.Shared
{
    /// <summary>
    /// Shell Helpers
    /// </summary>
    public static class ShellHelper
    {

        /// <summary>
        /// Shell Execute
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="args"></param>
        /// <returns>StandardOut</returns>
        public static string Command(this string cmd, string args, bool ReturnStandardOut)
        {
            // escape
            var escapedCmd = cmd.Replace("\"", "\\\"");
            // Only double quotes are escaped, which keeps the arguments inside the single quoted
            // "-c" argument; other shell characters reach the program unchanged.
            var escapedArgs = args.Replace("\"", "\\\"");

            Process process;
            // Only the stream chosen by ReturnStandardOut is redirected; the other one is not
            // captured.
            if (ReturnStandardOut)
            {
                process = new Process()
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = escapedCmd,
                        Arguments = $"-c \"{escapedArgs}\"",
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                    }
                };
            }
            else
            {
                process = new Process()
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = escapedCmd,
                        Arguments = $"-c \"{escapedArgs}\"",
                        RedirectStandardError = true,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                    }
                };
            }
            
            using (process)
            {
                process.Start();
                // This wait is bounded, but ReadToEnd below still blocks until the process closes the
                // stream, so a long command makes the call last as long.
                process.WaitForExit(500);

                // wait for 100ms
                Thread.Sleep(100);

                if (ReturnStandardOut)
                {
                    return process.StandardOutput.ReadToEnd();
                }
                else
                {
                    return process.StandardError.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Shell Bash Execute
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns>StandardOut</returns>
        public static string Bash(this string cmd, bool ReturnStandardOut)
        {
            // escape
            var escapedArgs = cmd.Replace("\"", "\\\"");

            // Same flow as Command, with /bin/bash fixed as the program, so the whole string is
            // the script, as in "ls -l".Bash(true).
            Process process;
            if (ReturnStandardOut)
            {
                process = new Process()
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "/bin/bash",
                        Arguments = $"-c \"{escapedArgs}\"",
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                    }
                };
            }
            else
            {
                process = new Process()
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "/bin/bash",
                        Arguments = $"-c \"{escapedArgs}\"",
                        RedirectStandardError = true,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                    }
                };
            }
            
            using (process)
            {
                process.Start();
                process.WaitForExit(500);

                // wait for 100ms
                Thread.Sleep(100);

                if (ReturnStandardOut)
                {
                    return process.StandardOutput.ReadToEnd();
                }
                else
                {
                    return process.StandardError.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Static and shared by both pipe methods; with no subscriber, failures are dropped
        /// silently.
        /// </summary>
        public static event Action<LogMessageEventArgs> LogMessage;
        public static async Task SendToLinuxPipeFile(string file, string msg)
        {
            try
            {
                // A missing file returns without writing or logging, and FileMode.Open never
                // creates the file.
                if (!File.Exists(file)) return;
                // Characters outside ASCII are replaced during encoding.
                byte[] buffer = System.Text.ASCIIEncoding.ASCII.GetBytes(msg);                
                using (var fs = new FileStream(file, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 4096, true))
                {
                    await fs.WriteAsync(buffer, 0, buffer.Length);
                    fs.Flush();
                    return;
                }
            }
            catch (Exception ex)
            {
                LogMessage?.Invoke(new LogMessageEventArgs { EventType = LogType.Warn, Exception = ex, Message = ex.Message });
            }

            
        }
        public static Thread ReadFromLinuxPipeFile(string file, Action<string> EventHandler, CancellationToken token)
        {
            // The thread is returned unstarted; the caller must call Start, and cancel the token
            // to end the loop.
            return new Thread(() =>
            {
                byte[] buffer = new byte[2048];
                try
                {
                    // The token is checked only before each open, so cancellation does not
                    // interrupt a blocking Read.
                    while (!token.IsCancellationRequested)
                    {
                        // The thread ends without logging as soon as the file is gone.
                        if (!File.Exists(file)) return;
                        int read;
                        using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4096))
                        using (var ms = new MemoryStream())
                        {
                            // Each pass reopens the file and reads until the writer closes it, so a
                            // whole message reaches the handler in one call, on this thread.
                            fs.CopyTo(ms);
                            buffer = ms.ToArray();
                            read = buffer.Length;
                        }
                        if (read > 0)
                        {
                            string line = UTF8Encoding.UTF8.GetString(buffer, 0, read);
                            EventHandler?.Invoke(line);
                        }                                                 
                    }
                }
                catch (Exception ex)
                {
                    // Any exception ends the thread after one warning.
                    LogMessage?.Invoke(new LogMessageEventArgs { EventType = LogType.Warn, Exception = ex, Message = ex.Message });
                }                
            });
        }
    }
}
