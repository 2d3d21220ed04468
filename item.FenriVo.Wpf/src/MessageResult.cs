namespace item.FenriVo.Wpf
{
    /// <summary>
    /// The answer to a message. Cancel comes first, so a message closed by its window button
    /// answers Cancel. The names are stored in the settings for messages the user disabled.
    /// </summary>
    public enum MessageResult
    {
        Cancel,
        Accept,
        Decline,
        Retry
    }

    public enum MessageButton
    {
        OK,
        OKCancel,
        YesNo
    }

    public enum MessageIcon
    {
        None,
        Warning
    }
}
