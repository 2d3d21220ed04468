using item.EvsaLin;
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models;

/// <summary>
/// The controller's error buffer as read at one time, with the controller's system time.
/// </summary>
public class ErrorBufferModel
{
    public UIntData SystemTime { get; set; }
    public List<ErrorDescription> Errors { get; set; } = new();
    public List<WarningDescription> Warnings { get; set; } = new();
}
