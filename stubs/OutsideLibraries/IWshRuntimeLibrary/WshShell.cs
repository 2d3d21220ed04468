// Stand-in for the Windows Script Host object model (COM type library IWshRuntimeLibrary, wshom.ocx):
// only WshShell.CreateShortcut and the IWshShortcut members SymeZa calls. Save writes a small text
// placeholder (target, working directory, icon, description) at the shortcut path, not a real .lnk.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Description { get; set; }
        string IconLocation { get; set; }
        string WorkingDirectory { get; set; }
        string TargetPath { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string PathLink) => new Shortcut { FullName = PathLink };

        private class Shortcut : IWshShortcut
        {
            public string FullName;
            public string Description { get; set; }
            public string IconLocation { get; set; }
            public string WorkingDirectory { get; set; }
            public string TargetPath { get; set; }

            public void Save() => File.WriteAllLines(FullName, new[] { "Target=" + TargetPath, "WorkingDirectory=" + WorkingDirectory, "Icon=" + IconLocation, "Description=" + Description });
        }
    }
}
