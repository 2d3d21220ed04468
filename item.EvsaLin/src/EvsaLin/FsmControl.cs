namespace item.EvsaLin
{
    /// <summary>
    /// Values are 1, 2 and 4, so they can be combined into one control value passed to
    /// FirmwareDownloadControl as an int.
    /// </summary>
    public enum FsmControl
    {
        None = 0,
        SAVE_MODULE = 1,     // "SO" command: store the module type number and module checksum into the FLASHTAG data structure	
        CYCLE_DIP_READ = 2,  // "UDC" command: force DIP read out by power off / power on cycle
        ALWAYS_READ_DIP = 4  // "AD" command: always read DIP switch on power up or restart
    }
}
