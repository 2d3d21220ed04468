/*
 * Chooses one of three startup paths from the command line and the entry assembly's file name.
 * Update mode stops other same-named processes, copies the folder it runs from over the install
 * folder and launches the install folder's SymeZa.exe with -Delete. That -Delete run removes the
 * Updater and update folders and then opens the SymeZaApp window. A plain run first clears out
 * old-layout files, then opens the window, minimized when a silent switch is given. Every helper
 * derives the install folder from UpdaterStartupDir and logs to UpdateLog.txt there.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.IO;
using item.Translation;
using System.Reflection;
using System.Threading;

namespace SymeZa
{
    public partial class App : Application
    {
        /// <summary>
        /// Folder of the running executable, set first in OnStartup. Each helper calls Replace on
        /// it, so none of them may run before it is set.
        /// </summary>
        private string UpdaterStartupDir;
        /// <summary>
        /// File name only, without folder. Matching it against the updater's file name lets a copy
        /// started under that name take the update path without the -Update switch.
        /// </summary>
        private string CallingExe;

        /// <summary>
        /// False when Application.Current is an App, and true otherwise, including when Current is
        /// null, because the is test is false for null.
        /// </summary>
        public static bool InDesignMode()
        {
            return !(Current is App);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                base.OnStartup(e);

                UpdaterStartupDir = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                CallingExe = Path.GetFileName(Assembly.GetEntryAssembly().Location);

                // The inner catch discards failures of the three steps, and the finally still
                // launches the updated SymeZa.exe. Other instances are stopped before any file is
                // copied.
                if (e.Args.Contains("-Update") || CallingExe.Contains("item.FenriVo.Updater.exe"))
                {
                    try
                    {
                        try
                        {
                            KillAllOtherUpdateProcesses();
                            CopyNewUpdaterOverOldOne();
                            DeleteOldDirectories();
                        }
                        catch (Exception) { }
                    }
                    finally { StartUpdatedUpdater(); }
                }
                else if (e.Args.Contains("-Delete"))
                {
                    try
                    {
                        KillAllOtherUpdateProcesses();
                        DeleteUpdaterDirectory();
                    }
                    catch (Exception) { }

                    // start symeZa dialog
                    var win = new SymeZaApp(false);
                    win.ShowDialog();
                }
                else
                {
                    // Runs on every normal start but does nothing unless one of the files checked
                    // in DeleteOldDirectories exists.
                    try
                    {
                        DeleteOldDirectories();
                    }
                    catch (Exception) { }

                    // Each switch must match a whole argument exactly, case included, so "-s" and
                    // "/Silent" match but "-SILENT" or "--silent" do not.
                    if (e.Args.Contains("-Silent") || e.Args.Contains("-S") || e.Args.Contains("/Silent") || e.Args.Contains("/S") || e.Args.Contains("-silent") || e.Args.Contains("-s") || e.Args.Contains("/silent") || e.Args.Contains("/s"))
                    {
                        // start symeZa dialog silently
                        var win = new SymeZaApp(true);
                        win.ShowDialog();
                    }
                    else
                    {
                        // start symeZa dialog
                        var win = new SymeZaApp(false);
                        win.ShowDialog();
                    }
                }
                Shutdown();
            }
            catch (Exception exc)
            {
                TranslationEngine.Initialize();
                MessageBox.Show(TranslationEngine.Engine.TranslateString("Text_LoaderCrashedMsg") + "\r\n\r\nException: " + exc.Message + " Stack: " + exc.Source + "\r\n" + exc.StackTrace + "\r\n\r\n" + (exc.InnerException != null ? "InnerException: " + exc.InnerException.Message : ""), TranslationEngine.Engine.TranslateString("Text_LoaderCrashed"), MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
            }
        }

        /// <summary>
        /// Lists the processes that share this process's name. With only this one running nothing
        /// happens; otherwise every other one is killed and the method waits one second.
        /// </summary>
        private static void KillAllOtherUpdateProcesses()
        {
            Process[] processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
            if (processes.Length > 1)
            {
                // stop other processes with same name, but where the process id differs
                foreach (var p in processes)
                {
                    if (p.Id != Process.GetCurrentProcess().Id)
                    {
                        p.Kill();
                    }
                }
                // Process.Kill does not wait for the process to end, so the pause gives the killed
                // instances time to exit before files are copied or deleted.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Truncates UpdateLog.txt, copies the running folder over the install folder, deletes the
        /// install folder's bin directory and recreates the desktop shortcut. The last log line
        /// only announces the start; the launch itself is StartUpdatedUpdater, called from
        /// OnStartup's finally.
        /// </summary>
        private void CopyNewUpdaterOverOldOne()
        {
            string iTM2Dir = UpdaterStartupDir.Replace("\\Updater", "").Replace("\\update", "");

            using (StreamWriter writer = new StreamWriter(iTM2Dir + "\\UpdateLog.txt", false))
            {
                writer.WriteLine("---------------- Replacing files in '" + iTM2Dir + "' with the files from '" + UpdaterStartupDir + " ----------------");

                // now copy all the new files over the old ones
                int count = 0;

                // count is passed by ref so files are numbered 1, 2, 3 across all recursion levels
                // rather than per folder.
                RecursivelyCopyDir(UpdaterStartupDir, writer, ref count);

                // delete old bin directory
                var olddir = iTM2Dir + "\\bin";
                writer.WriteLine("Deleting directory '" + olddir + "'");
                RecursivelyDeleteDir(olddir, writer);

                writer.WriteLine("Update complete.");

                // create new desktop icon
                CreateShortcutOnDesktop(writer);

                writer.WriteLine("Starting '" + iTM2Dir + "\\SymeZa.exe'");
            }
        }

        /// <summary>
        /// Creates or replaces a desktop link to SymeZa.exe in the install folder, with that folder
        /// as working directory. Any failure is only logged, so the update goes on without a
        /// shortcut.
        /// </summary>
        private void CreateShortcutOnDesktop(StreamWriter fs)
        {
            try
            {
                fs.WriteLine("---------------- Creating shortcut on desktop ----------------");

                string iTM2Dir = UpdaterStartupDir.Replace("\\Updater", "").Replace("\\update", "");

                string pathDesktop = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory); // Path to Desktop
                string pathToTarget = iTM2Dir + "\\SymeZa.exe"; // Path to Target File
                string pathToShortcutFile = pathDesktop + "\\item FenriVo Updater.lnk"; // Path to LNK File

                IWshRuntimeLibrary.WshShell wsh = new IWshRuntimeLibrary.WshShell();
                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(pathToShortcutFile); // Create a new Shortcut
                shortcut.Description = "item FenriVo Updater"; // Set the Description
                shortcut.IconLocation = pathToTarget.Replace('\\', '/'); // Set the Path of the Icon for the Shortcut
                shortcut.WorkingDirectory = iTM2Dir;
                shortcut.TargetPath = pathToTarget; // Set Target file for Shortcut
                shortcut.Save(); // Save shortcut

                fs.WriteLine("Linked: '" + pathToShortcutFile + "' to '" + pathToTarget + "'");
            }
            catch (Exception ex) { fs.WriteLine("CreateShortcutOnDesktop Exception: " + ex.Message); }
        }

        private static void RecursivelyCopyDir(string NewUpdaterDir, StreamWriter fs, ref int count)
        {
            try
            {
                foreach (string dirstring in Directory.GetDirectories(NewUpdaterDir))
                {
                    // recursive call
                    RecursivelyCopyDir(dirstring, fs, ref count);
                }

                // now copy all the new files over the old ones
                foreach (string filestring in Directory.GetFiles(NewUpdaterDir))
                {
                    count++;
                    try
                    {
                        string toPath = filestring.Replace("\\Updater", "").Replace("\\update", "");
                        // does target path exist?
                        if (!Directory.Exists(Path.GetDirectoryName(toPath)))
                        {
                            // A failed CreateDirectory is ignored here; the File.Copy below then
                            // fails, and that failure is logged.
                            try { Directory.CreateDirectory(Path.GetDirectoryName(toPath)); }
                            catch (Exception) { }
                        }

                        fs.WriteLine(count.ToString() + ". Updating '" + toPath + "'");
                        File.Copy(filestring, toPath, true);
                    }
                    catch (Exception ex) { fs.WriteLine("Exception copying file '" + filestring + "': " + ex.Message); }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Deletes children before parents: subfolders recursively, then files through DeleteFile,
        /// then the folder itself. For a missing folder GetDirectories throws, and the outer catch
        /// swallows that without logging, so an absent directory is a silent no-op.
        /// </summary>
        private static void RecursivelyDeleteDir(string DirPath, StreamWriter fs)
        {
            try
            {
                // walk the directory's children
                string[] childdirs = Directory.GetDirectories(DirPath);
                bool attemptRemoval = true;
                foreach (string childdir in childdirs)
                {
                    // recursively call this method to delete files and other directories
                    RecursivelyDeleteDir(childdir, fs);
                }

                // delete all files
                string[] files = Directory.GetFiles(DirPath);
                foreach (string file in files)
                {
                    // Skip files in use
                    if (!file.Contains("\\bin\\Interop.USBIOCOMLib.dll"))
                    {
                        DeleteFile(file, fs);
                    }
                    else
                    {
                        // A path containing "\bin\Interop.USBIOCOMLib.dll" is not deleted, and it
                        // stops the recursive removal of this folder.
                        attemptRemoval = false;
                    }
                }

                // delete the directory itself
                try
                {
                    // With nothing skipped, the recursive delete removes whatever is left. After a
                    // skip, the non-recursive delete fails on the non-empty folder and only the
                    // log records it. The flag covers only this level, so a parent still runs the
                    // recursive delete over a child that kept the file.
                    Directory.Delete(DirPath, attemptRemoval);
                }
                catch (Exception ex) { fs.WriteLine("Exception deleting directory '" + DirPath + "': " + ex.Message); }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Renames the file to name + ".del" and then deletes the renamed file, so "bin\a.dll"
        /// becomes "bin\a.dll.del" before removal. If the delete fails, the ".del" file stays, and
        /// DeleteOldDirectories looks for such leftovers on a later start.
        /// </summary>
        private static void DeleteFile(string FilePath, StreamWriter fs)
        {
            try
            {
                if (!FilePath.EndsWith(".del") && File.Exists(FilePath))
                {
                    File.Move(FilePath, FilePath + ".del");
                }
                // The delete always targets a ".del" name. So when the plain file is gone but its
                // leftover exists, passing the plain name still removes the leftover. File.Delete
                // does not throw for a missing file in an existing folder.
                File.Delete(FilePath.EndsWith(".del") ? FilePath : FilePath + ".del");
            }
            catch (Exception ex) { fs.WriteLine("Exception deleting file '" + FilePath + "': " + ex.Message); }
        }

        /// <summary>
        /// Runs in -Delete mode from the install folder, where neither substring occurs, so
        /// UpdaterStartupDir is the install folder itself. Appends to the log.
        /// </summary>
        private void DeleteUpdaterDirectory()
        {
            string iTM2Dir = UpdaterStartupDir.Replace("\\Updater", "").Replace("\\update", "");

            using (StreamWriter writer = new StreamWriter(iTM2Dir + "\\UpdateLog.txt", true))
            {
                // clean up everything
                writer.WriteLine("---------------- Starting to clean up updater directories and files ----------------");
                var dirname = iTM2Dir + "\\Updater"; writer.WriteLine("Deleting directory '" + dirname + "'");
                RecursivelyDeleteDir(dirname, writer);
                dirname = iTM2Dir + "\\update"; writer.WriteLine("Deleting directory '" + dirname + "'");
                RecursivelyDeleteDir(dirname, writer);
                writer.WriteLine("Cleanup complete.");
            }
        }

        /// <summary>
        /// Acts only if at least one of twelve old-layout files, or its ".del" leftover, exists. It
        /// then appends to the log, removes the update, bin, backup and dpinst folders and deletes
        /// four root files and one bin file. Once these are gone, later starts skip the cleanup.
        /// </summary>
        private void DeleteOldDirectories()
        {
            // is the software already updated,... if yes, the old directories and files can be deleted
            string iTM2Dir = UpdaterStartupDir.Replace("\\Updater", "").Replace("\\update", "");

            // check existence of v1.X files
            if (File.Exists(iTM2Dir + "\\bin\\LanriRen.AFW.Shared.dll") ||
                File.Exists(iTM2Dir + "\\bin\\LanriRen.AFW.Shared.dll.del") ||
                File.Exists(iTM2Dir + "\\bin\\item.FenriVo.exe") ||
                File.Exists(iTM2Dir + "\\bin\\item.FenriVo.exe.del") ||
                File.Exists(iTM2Dir + "\\Ionic.Zip.Reduced.dll") ||
                File.Exists(iTM2Dir + "\\item.FenriVo.Updater.exe") ||
                File.Exists(iTM2Dir + "\\item.FenriVo.Loader.exe") ||
                File.Exists(iTM2Dir + "\\item.FenriVo.Loader.exe.config") ||
                File.Exists(iTM2Dir + "\\Ionic.Zip.Reduced.dll.del") ||
                File.Exists(iTM2Dir + "\\item.FenriVo.Updater.exe.del") ||
                File.Exists(iTM2Dir + "\\item.FenriVo.Loader.exe.del") ||
                File.Exists(iTM2Dir + "\\item.FenriVo.Loader.exe.config.del"))
            {
                using (StreamWriter writer = new StreamWriter(iTM2Dir + "\\UpdateLog.txt", true))
                {
                    // clean up everything
                    writer.WriteLine("---------------- Starting to clean up old updater directories and files ----------------");
                    var dirname = iTM2Dir + "\\update"; writer.WriteLine("Deleting directory '" + dirname + "'");
                    RecursivelyDeleteDir(dirname, writer);

                    dirname = iTM2Dir + "\\bin"; writer.WriteLine("Deleting directory '" + dirname + "'");
                    RecursivelyDeleteDir(dirname, writer);

                    dirname = iTM2Dir + "\\backup"; writer.WriteLine("Deleting directory '" + dirname + "'");
                    RecursivelyDeleteDir(dirname, writer);

                    dirname = iTM2Dir + "\\dpinst"; writer.WriteLine("Deleting directory '" + dirname + "'");
                    RecursivelyDeleteDir(dirname, writer);

                    // remove unnecessary files
                    var filename = iTM2Dir + "\\item.FenriVo.Loader.exe"; writer.WriteLine("Deleting file '" + filename + "'");
                    DeleteFile(filename, writer);
                    filename = iTM2Dir + "\\item.FenriVo.Loader.exe.config"; writer.WriteLine("Deleting file '" + filename + "'");
                    DeleteFile(filename, writer);
                    filename = iTM2Dir + "\\Ionic.Zip.Reduced.dll"; writer.WriteLine("Deleting file '" + filename + "'");
                    DeleteFile(filename, writer);
                    filename = iTM2Dir + "\\item.FenriVo.Updater.exe"; writer.WriteLine("Deleting file '" + filename + "'");
                    DeleteFile(filename, writer);
                    filename = iTM2Dir + "\\bin\\item.FenriVo.exe"; writer.WriteLine("Deleting file '" + filename + "'");
                    DeleteFile(filename, writer);
                    writer.WriteLine("Cleanup complete.");
                }
            }
        }

        /// <summary>
        /// Starts SymeZa.exe from the install folder with -Delete, then requests shutdown. If the
        /// file is missing or Start throws, nothing is launched and the Shutdown at the end of
        /// OnStartup ends the process. The new instance first kills processes of its own name,
        /// which includes this one when both share a file name and this one is still running.
        /// </summary>
        private void StartUpdatedUpdater()
        {
            string iTM2Dir = UpdaterStartupDir.Replace("\\Updater", "").Replace("\\update", "");
            string newSymeZaPath = iTM2Dir + "\\SymeZa.exe";

            if (File.Exists(newSymeZaPath))
            {
                // Start the updated updater which in case will delete the old source and finally delete itself.
                var startupUpdater = new Process();

                // Start the updater itself
                startupUpdater.StartInfo.FileName = newSymeZaPath;
                startupUpdater.StartInfo.Arguments = "-Delete";
                startupUpdater.StartInfo.CreateNoWindow = false;
                startupUpdater.StartInfo.UseShellExecute = false;
                startupUpdater.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                startupUpdater.StartInfo.WorkingDirectory = iTM2Dir;
                try
                {
                    startupUpdater.Start();
                    Shutdown();
                }
                catch (Exception) { }
            }
        }
    }
}
