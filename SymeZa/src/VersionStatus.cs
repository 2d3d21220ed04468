namespace SymeZa
{
    /// <summary>
    /// One entry of UpdaterConfig.Versions: whether the version of this name is wanted and whether it is installed.
    /// </summary>
    public class VersionStatus
    {
        public string Name { get; set; }
        public bool ShouldBeInstalled { get; set; }
        public bool IsInstalled { get; set; }
    }
}
