namespace SymeZa
{
    /// <summary>
    /// The part a version belongs to (attribute Type in versionlist.xml); the window groups the versions by it.
    /// </summary>
    public enum VersionType
    {
        Software,
        Documentation,
        SDK,
        Updater
    }
}
