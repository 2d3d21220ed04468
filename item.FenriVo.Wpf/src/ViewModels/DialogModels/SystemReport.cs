/*
 * Builds a system report dialog from the service's report model, grouped into titled sections:
 * software and firmware versions, optional driver info, operating system, program directory and
 * contact details. CreateReport yields the sections lazily in the culture it is given and stores
 * that culture in _culture for Translate. The dialog shows the sections in the current UI culture.
 * The copy command rebuilds them in English as tab-indented plain text, and the link command opens
 * a link's target through the shell.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using item.FenriVo.Models;
using item.FenriVo.Models.FileWizard;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using Microsoft.Win32;

namespace item.FenriVo.Wpf.ViewModels.DialogModels
{
    public class SystemReport : DialogModel<Models.FileWizard.SystemReport>
    {
        private static readonly ICommand CopyReportCommand = GetResource<ICommand>("CopyReportCommand");
        private static readonly ICommand OpenUrlCommand = GetResource<ICommand>("OpenUrlCommand");

        public List<Section> Sections { get; private set; }

        private CultureInfo _culture;
        private IServiceInterface _service;

        public SystemReport(IServiceInterface service) : base(service.GetSystemReport())
        {
            Title = new TranslatedString("Title_SystemReport");
            _service = service;
            // ToList runs the iterator at once, so the section list is fixed in the culture that
            // is current at construction.
            Sections = CreateReport(TranslationEngine.Engine.CurrentCulture).ToList();

            CommandHandler.Register(CopyReportCommand, CopyToClipboard);
            CommandHandler.Register<string>(OpenUrlCommand, OpenUrl);
        }

        private IEnumerable<Section> CreateReport(CultureInfo culture)
        {
            // Because this is an iterator, the culture is set when enumeration begins; every
            // Translate call in the same pass uses it.
            _culture = culture;
            var applicationDirectory = GetApplicationDirectory();

            var softwareSection = new Section(Translate("Group_Report_SoftwareFirmware"))
                .AddLine(Translate("Text_Report_FenriVoVersion"), GetApplicationVersion());

            // The firmware version and serial number lines are added only for positive values, so
            // a zero reading leaves them out.
            if (Model.FirmwareVersion.Value > 0)
            {
                softwareSection.AddLine(Translate("Text_Report_FirmwareVersion"), GetFirmwareVersion());
            }

            if (Model.SerialNumber.Value > 0)
            {
                softwareSection.AddLine(Translate("Label_AxisSerial"), Model.SerialNumber.Value.ToString());
            }

            yield return softwareSection;
            var driverInfo = GetDriverInfo();

            // The driver section is left out when the service returns null or an empty string.
            if (!string.IsNullOrEmpty(driverInfo))
                yield return new Section(Translate("Group_Report_DriverInfo"))
                    .AddLine(driverInfo);

            yield return new Section(Translate("Group_Report_OperatingSystem"))
                .AddLine(Translate("Text_Report_OSName"), GetOSName())
                .AddLine(Translate("Text_Report_OSVersion"), GetOSVersion());

            yield return new Section(Translate("Group_Report_ProgramDirectory"))
                .AddLine(applicationDirectory)
                .AddLink(Translate("Text_Report_OpenDirectory"), applicationDirectory);

            yield return new Section(Translate("Group_Report_Contact"))
                .AddLine("Sample Engineering GmbH")
                .AddLine("Musterstraße 1")
                .AddLine("D-00000 Musterstadt")
                .AddLine("")
                .AddLine("Tel. +49 / 000 / 00 00 - 0")
                .AddLine("")
                .AddLink("https://www.vendor.example", "https://www.vendor.example")
                .AddLink("Email: support@vendor.example", "mailto:support@vendor.example");
        }

        private string GetApplicationVersion()
        {
            return Application.VersionInfo.VersionString + " " + Application.VersionInfo.BuildTimestampString;
        }

        private string GetFirmwareVersion()
        {
            var submajor = Model.FirmwareSubRevision.Value;
            var minor = Model.FirmwareRevision.Value;
            var major = Model.FirmwareVersion.Value;

            // Five dot-separated parts: the high and low 16 bits of the sub revision, the revision
            // as is, then the high and low 16 bits of the version. Sub revision 0x00010002,
            // revision 3 and version 0x00040005 give "1.2.3.4.5".
            return string.Join(".", (ushort)(submajor >> 16), (ushort)submajor, minor, (ushort)(major >> 16), (ushort)major);
        }

        private string GetOSVersion()
        {
            return Environment.OSVersion.Version + " " + Environment.OSVersion.ServicePack;
        }

        private string GetOSName()
        {
            const string path = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            var productName = HKLM_GetString(path, "ProductName");

            if (string.IsNullOrEmpty(productName))
                return "";

            // Adds a "Microsoft " prefix only when it is missing and appends the bitness, so
            // "Windows 10 Pro" on a 64-bit system becomes "Microsoft Windows 10 Pro 64-Bit".
            var prePrefix = productName.StartsWith("Microsoft") ? "" : "Microsoft ";

            var is64bit = Environment.Is64BitOperatingSystem;
            var postfix = is64bit ? " 64-Bit" : " 32-Bit";

            return prePrefix + productName + postfix;
        }

        private string GetDriverInfo()
        {
            return _service.GetDriverInfo();

        }

        /// <summary>
        /// Returns "" when the key is absent or any exception occurs, including a value that is not
        /// a string; an absent value yields null instead.
        /// </summary>
        private string HKLM_GetString(string path, string key)
        {
            try
            {
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(path))
                {
                    if (rk == null) return "";
                    return (string)rk.GetValue(key);
                }
            }
            catch { return ""; }
        }

        private string GetApplicationDirectory()
        {
            // Uses the process's current working directory, not the executable's location. A final
            // folder named bin, in any letter case, is replaced by its parent, so C:\App\bin gives
            // C:\App.
            var directory = new DirectoryInfo(Environment.CurrentDirectory);

            if (directory.Name.ToLower() == "bin")
                return directory.Parent.FullName;

            return directory.FullName;
        }

        private void CopyToClipboard()
        {
            var sections = CreateReport(CultureInfo.CreateSpecificCulture("en"));

            var builder = new StringBuilder();
            foreach (var section in sections)
            {
                builder.AppendLine(section.Title);
                // Only string entries are copied, so links added by AddLink, including the
                // open-directory and contact links, do not appear in the text.
                foreach (string line in section.OfType<string>())
                {
                    // In multiline mode, ^ matches at the start of every line, so each line of a
                    // multi-line entry gets its own tab and an empty entry becomes a single tab.
                    var padded = Regex.Replace(line, "^", "\t", RegexOptions.Multiline);
                    builder.AppendLine(padded);
                }
                builder.AppendLine();
            }

            Clipboard.SetText(builder.ToString());
        }

        private void OpenUrl(string uri)
        {
            // UseShellExecute lets the shell open a folder path, web address or mailto link with
            // its default handler.
            var info = new ProcessStartInfo
            {
                FileName = uri,
                UseShellExecute = true
            };
            Process.Start(info);
        }

        private string Translate(string key)
        {
            return TranslationEngine.Engine.TranslateString(key, _culture);
        }

        /// <summary>
        /// Entries are plain strings for text lines and SystemReportLink objects for links; each
        /// Add method returns the section so calls can be chained.
        /// </summary>
        public class Section : List<object>
        {
            public string Title { get; private set; }

            public Section(string title)
            {
                Title = title;
            }

            public Section AddLine(string text)
            {
                Add(text);
                return this;
            }

            public Section AddLine(string label, string value)
            {
                Add(label + ": " + value);
                return this;
            }

            public Section AddLink(string text, string uri)
            {
                Add(new SystemReportLink { Text = text, Uri = uri });
                return this;
            }
        }
    }

    public class SystemReportLink
    {
        public string Text { get; set; }
        public string Uri { get; set; }
    }
}
