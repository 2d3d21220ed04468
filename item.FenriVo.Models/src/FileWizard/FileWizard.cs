/*
 * Holds the valid-data flag and the status word for the file wizard.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.FileWizard;

public class FileWizard
{
    public BoolData HasValidData { get; set; }
    public UIntData StatusWord { get; set; }
}
