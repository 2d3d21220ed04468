using item.EvsaLin;

namespace item.FenriVo.Models.Parameters.Interop;

/// <summary>
/// One fieldbus telegram as the Profibus page shows it: its data slots and its raw data.
/// </summary>
public class Telegram
{
    public IEnumerable<TelegramDataSlot> Slots { get; set; }
    public string Data { get; set; }
}

public class TelegramEventArgs : EventArgs
{
    public Telegram ReadTelegram { get; set; }
    public Telegram SendTelegram { get; set; }
}
