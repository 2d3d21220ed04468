using System;
using System.Linq;

namespace item.EvsaLin
{
    /// <summary>
    /// Flags enum: a status value is a 32-bit mask, so several encoder conditions can be set at
    /// once and must be tested with HasFlag or a bitwise AND, never with equality.
    /// </summary>
    [Flags]
    public enum EncoderStatus
    {
        VALID = (1 << 0),

        Bit1 = (1 << 1),
        Bit2 = (1 << 2),
        Bit3 = (1 << 3),
        Bit4 = (1 << 4),
        Bit5 = (1 << 5),
        Bit6 = (1 << 6),
        Bit7 = (1 << 7),
        Bit8 = (1 << 8),
        Bit9 = (1 << 9),
        Bit10 = (1 << 10),
        Bit11 = (1 << 11),
        Bit12 = (1 << 12),
        Bit13 = (1 << 13),
        Bit14 = (1 << 14),
        Bit15 = (1 << 15),

        /// <summary>
        /// Summary bits kept in 16 and 17; the detailed conditions from bit 18 upward come after
        /// them, so the members are not listed in numeric order.
        /// </summary>
        SOME_ERROR = (1 << 16), /*!< ORed error bit */
        SOME_WARNING = (1 << 17), /*!< ORed warning bit */

        /// <summary>
        /// Bits 28 to 30 describe what was found in the EEPROM; the member comments mark the
        /// old-parameter case as not an error.
        /// </summary>
        NO_PARAMETERS_FOUND = (1 << 28), /*!< not a single encoder parameter found in the EEPROM */
        OLD_PARAMETERS_FOUND = (1 << 29), /*!< parameters from an older encoder found, but all fine */
        ALIEN_PARAMETERS_FOUND = (1 << 30), /*!< parameters from a third-party encoder found, please verify if they are correct */

        SERIAL_ERRORS = (1 << 18),
        ENCODER_NOT_SUPPORTED = (1 << 19),
        NOT_ALL_PARAMETERS_SAVED = (1 << 20),
        NO_VALID_CHECKSUM = (1 << 21),
        PARAMETERS_INCONSISTENT = (1 << 22),
        EEPROM_NOT_WRITABLE = (1 << 23),
        EEPROM_TOO_SMALL = (1 << 24),
        INTERNAL_ERROR = (1 << 25),
        PARAMETERS_UNKNOWN_VERSION = (1 << 26),
        RUNTIME_ENCODER_ERROR = (1 << 27),

        /// <summary>
        /// 1 &lt;&lt; 31 on an int gives int.MinValue, so casting this status to a signed integer
        /// makes it negative whenever this bit is set.
        /// </summary>
        Bit31 = (1 << 31)
    }
}
