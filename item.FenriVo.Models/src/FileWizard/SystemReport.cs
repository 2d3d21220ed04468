/*
 * Bundles the firmware version, revision and sub-revision with the serial number, each as an
 * unsigned 32 bit value.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.FileWizard;

public class SystemReport
{
    public UIntData FirmwareVersion { get; set; }
    public UIntData FirmwareRevision { get; set; }
    public UIntData FirmwareSubRevision { get; set; }
    public UIntData SerialNumber { get; set; }
}
