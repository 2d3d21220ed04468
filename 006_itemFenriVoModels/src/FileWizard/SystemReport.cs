using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.FileWizard;

public class SystemReport
{
    public IntData FirmwareVersion { get; set; }
    public IntData FirmwareRevision { get; set; }
    public IntData FirmwareSubRevision { get; set; }
    public IntData SerialNumber { get; set; }
}
