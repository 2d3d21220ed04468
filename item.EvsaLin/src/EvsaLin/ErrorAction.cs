/*
 * Names error reactions as distinct single-bit codes, with zero meaning none.
 */
namespace item.EvsaLin
{
    public enum ErrorAction
    {
        NoAction = 0,
        BufferEntry = 0x1,
        Warning = 0x4,
        DisableController = 0x10,
        StopMaximalCurrent = 0x40,
        DisablePowerStage = 0x80
    }
}
