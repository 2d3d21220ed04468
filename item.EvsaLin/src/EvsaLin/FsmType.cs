using System.Linq;

namespace item.EvsaLin
{
    /// <summary>
    /// Values are 16-bit codes, not bit flags, so compare them for equality rather than masking
    /// them.
    /// </summary>
    public enum FsmType
    {
        None = 0,
        STO = 0x4810, /*!< Hold Power - STO functionality */
        MOV = 0x4830, /*!< Power Hold - MOV functionality, means: Get the motor away from the current position */
        FBA = 0x48FF /*!< Implausibility Go - FBA functionality */
    }
}
