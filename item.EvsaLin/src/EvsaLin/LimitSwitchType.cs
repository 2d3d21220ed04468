namespace item.EvsaLin
{
    /// <summary>
    /// Closer is 0, the default value of this enum; an uninitialised field therefore reads as
    /// Closer, not None.
    /// </summary>
    public enum LimitSwitchType
    {
        Closer = 0,
        Opener = 1,		//< Opener switch types
        /// <summary>
        /// None is -1 so it cannot collide with the valid switch codes 0 and 1.
        /// </summary>
        None = -1       //< No switch type (e.g. for unknown switch types)
    }
}
