// Test double of the updater window (008 SymeZaApp is a WPF window): the members UpdateSource_WEB uses.
namespace SymeZa
{
    public class SymeZaApp
    {
        public static string BaseDir;
        public static string FakeFileEnding = ".upd";
        public void LogEvent(string Message, bool ShowInWindow, item.Shared.Logger.LogType Type, Exception ex) { }
    }
}
