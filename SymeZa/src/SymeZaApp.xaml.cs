/*
 * Runs one update pass from a window whose DataContext is itself, so the bound Categories show
 * what ReadVersionList finds. Control runs from the constructor to Loaded to CheckForUpdatesAsync,
 * which sets Config and Source. InstallAsync, reached from the Install button or directly when
 * silent, needs both already set. GetStatus adds missing names to Config.Versions, and the config
 * file is rewritten once per install.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using item.Shared.Logger;

namespace SymeZa
{
    /// <summary>
    /// The updater: reads config/UpdaterConfig.xml, asks the primary source (then the other one) for
    /// versionlist.xml, lets the user tick the versions to install (silent: those the config wants),
    /// downloads their files into BaseDir and records them as installed. A new updater is downloaded
    /// into Updater/ and started with -Update, which copies it over this one.
    /// </summary>
    public partial class SymeZaApp : Window
    {
        public static string BaseDir = AppContext.BaseDirectory;
        /// <summary>
        /// Appended to every file path before it is handed to DownloadUpdatesAsync, so "bin/a.dll"
        /// is requested as "bin/a.dll.upd".
        /// </summary>
        public static string FakeFileEnding = ".upd";
        private static string ConfigFile => Path.Combine(BaseDir, "config", "UpdaterConfig.xml");

        public ObservableCollection<VersionCategory> Categories { get; } = new ObservableCollection<VersionCategory>();

        private readonly bool Silent;
        private UpdaterConfig Config;
        /// <summary>
        /// Null until a source returns a version list. InstallAsync dereferences it, so the silent
        /// path checks it first and the Install button stays disabled without it.
        /// </summary>
        private IUpdateSource Source;
        /// <summary>
        /// Maps each version name to its file list. A name listed twice keeps the later list, while
        /// both entries still appear in the categories and share one VersionStatus.
        /// </summary>
        private readonly Dictionary<string, List<string>> Files = new Dictionary<string, List<string>>();

        /// <summary>
        /// Log.Initialize runs before any LogEvent call. A silent window is minimized and kept off
        /// the taskbar but still shown, because the check only starts from the Loaded event.
        /// </summary>
        public SymeZaApp(bool silent)
        {
            InitializeComponent();
            Silent = silent;
            DataContext = this;
            Log.Initialize();
            if (Silent)
            {
                WindowState = WindowState.Minimized;
                ShowInTaskbar = false;
            }
            Loaded += async (s, e) => await CheckForUpdatesAsync();
        }

        public void LogEvent(string Message, bool ShowInWindow, LogType Type, Exception ex)
        {
            Log.LogEvent(Message, Type, ex);
            if (ShowInWindow)
            {
                Dispatcher.Invoke(() => Messages.Items.Add(Message));
            }
        }

        private async Task CheckForUpdatesAsync()
        {
            Config = UpdaterConfig.DeserializeFromXML(ConfigFile);
            // Update_URL_FTP may be "host" or "host:port". "host:2121" yields port 2121, a bare
            // host yields 21, and a non-numeric port makes int.Parse throw.
            string[] ftpHost = Config.Update_URL_FTP.Split(':');
            IUpdateSource web = new UpdateSource_WEB(this, Config.Update_URL_WEB + "/" + Config.Update_URL_FOLDER);
            IUpdateSource ftp = new UpdateSource_FTP(this, ftpHost[0], ftpHost.Length > 1 ? int.Parse(ftpHost[1]) : 21, Config.Update_Username_FTP, Config.Update_Password_FTP);

            XmlDocument doc = null;
            // Only the exact value "ftp" puts FTP first; any other value, null included, tries web
            // first. The first non-null document wins, and later sources are not asked.
            foreach (var source in Config.Update_Primary == "ftp" ? new[] { ftp, web } : new[] { web, ftp })
            {
                LogEvent("Asking " + source.Name + " source '" + source.UpdateURL + "' for versions.", true, LogType.Information, null);
                doc = await source.DownloadUpdateInfoAsync();
                if (doc != null)
                {
                    Source = source;
                    Source.DownloadProgress += p => Dispatcher.Invoke(() => Progress.Value = p.Percentage);
                    ReadVersionList(doc);
                    break;
                }
            }

            if (Silent)
            {
                if (Source != null)
                {
                    await InstallAsync();
                }
                Close();
            }
            else
            {
                InstallButton.IsEnabled = Source != null;
            }
        }

        /// <summary>
        /// versionlist.xml: &lt;VersionList&gt;&lt;Version Name="..." Type="Software|Documentation|SDK|Updater"&gt;&lt;File&gt;relative/path&lt;/File&gt;...
        /// </summary>
        private void ReadVersionList(XmlDocument doc)
        {
            foreach (XmlElement node in doc.SelectNodes("/VersionList/Version"))
            {
                // Enum.Parse is case-sensitive and throws for a missing or unknown Type attribute.
                var info = new VersionInfo { Name = node.GetAttribute("Name"), VersionType = Enum.Parse<VersionType>(node.GetAttribute("Type")) };
                // the updater follows UpdaterUpdatingEnabled; every other version is ticked by the user
                bool isUpdater = info.VersionType == VersionType.Updater;
                info.HasCheckbox = isUpdater ? Visibility.Collapsed : Visibility.Visible;
                // GetStatus creates a ShouldBeInstalled-false entry for a name not yet in the
                // config, so a newly listed version starts unticked.
                info.IsSelected = isUpdater ? Config.UpdaterUpdatingEnabled : GetStatus(info.Name).ShouldBeInstalled;
                Files[info.Name] = node.SelectNodes("File").Cast<XmlNode>().Select(x => x.InnerText).ToList();

                var category = Categories.FirstOrDefault(x => x.Name == info.VersionType);
                if (category == null)
                {
                    Categories.Add(category = new VersionCategory { Name = info.VersionType });
                }
                category.Versions.Add(info);
            }
        }

        /// <summary>
        /// Finds an entry in Config.Versions by exact name or creates one; created entries reach
        /// the file only when InstallAsync saves the config.
        /// </summary>
        private VersionStatus GetStatus(string name)
        {
            var status = Config.Versions.FirstOrDefault(x => x.Name == name);
            if (status == null)
            {
                Config.Versions.Add(status = new VersionStatus { Name = name });
            }
            return status;
        }

        /// <summary>
        /// Returns true when a new updater was installed and started.
        /// </summary>
        private async Task<bool> InstallAsync()
        {
            var versions = Categories.SelectMany(x => x.Versions).ToList();
            // Only versions with a visible checkbox copy their tick into ShouldBeInstalled; the
            // updater's stored entry is left untouched.
            foreach (var info in versions.Where(x => x.HasCheckbox == Visibility.Visible))
            {
                GetStatus(info.Name).ShouldBeInstalled = info.IsSelected;
            }

            bool newUpdater = false;
            // Installed versions are skipped even when ticked. Unticking one only clears
            // ShouldBeInstalled; no files are removed.
            foreach (var info in versions.Where(x => x.IsSelected && !GetStatus(x.Name).IsInstalled))
            {
                LogEvent("Installing '" + info.Name + "'.", true, LogType.Information, null);
                bool ok = await Source.DownloadUpdatesAsync(Files[info.Name].Select(x => x + FakeFileEnding).ToList());
                // A failed download leaves IsInstalled false, so the version is tried again on the
                // next install.
                GetStatus(info.Name).IsInstalled = ok;
                newUpdater |= ok && info.VersionType == VersionType.Updater;
            }
            Config.SerializeToXML(ConfigFile);
            LogEvent("Done.", true, LogType.Information, null);

            if (newUpdater)
            {
                // App: -Update copies Updater/ over BaseDir, then starts SymeZa -Delete there
                string dir = Path.Combine(BaseDir, "Updater");
                // App's update path later derives the install folder by cutting "\Updater" out of
                // this executable's location.
                Process.Start(new ProcessStartInfo(Path.Combine(dir, "SymeZa.exe"), "-Update") { WorkingDirectory = dir });
            }
            return newUpdater;
        }

        private async void Install_Click(object sender, RoutedEventArgs e)
        {
            // Disabled during the install so a second click cannot start another; re-enabled only
            // when no new updater took over.
            InstallButton.IsEnabled = false;
            if (await InstallAsync())
            {
                Close();
                return;
            }
            InstallButton.IsEnabled = true;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
