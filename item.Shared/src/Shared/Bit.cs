using System;

namespace item.Shared.Science
{
    public static class Bit
    {
        /// <summary>
        /// Is bit set.
        /// </summary>
        /// <returns><c>true</c> if bit set, otherwise <c>false</c>.</returns>
        /// <param name="value">Value.</param>
        /// <param name="bit">Bit.</param>
        public static bool IsSet(int value, int bit)
        {
            if (bit < 0 || bit > 31)
                return false;

            return (value & (1 << bit)) != 0;
        }

        /// <summary>
        /// Set the specified value and bit.
        /// </summary>
        /// <returns>The set.</returns>
        /// <param name="value">V.</param>
        /// <param name="bit">Bit.</param>
        public static int Set(int value, int bit)
        {
            if (bit < 0 || bit > 31)
                return value;

            return value | (1 << bit);
        }

        /// <summary>
        /// Unset the specified value and bit.
        /// </summary>
        /// <returns>The set.</returns>
        /// <param name="value">V.</param>
        /// <param name="bit">Bit.</param>
        public static int Unset(int value, int bit)
        {
            if (bit < 0 || bit > 31)
                return value;

            return value & ~(1 << bit);
        }


        /// <summary>
        /// Is bit set.
        /// </summary>
        /// <returns><c>true</c> if bit set, otherwise <c>false</c>.</returns>
        /// <param name="value">Value.</param>
        /// <param name="bit">Bit.</param>
        public static bool IsSet(uint value, int bit)
        {
            if (bit < 0 || bit > 31)
                return false;

            return (value & (1 << bit)) != 0;
        }

        /// <summary>
        /// Set the specified value and bit.
        /// </summary>
        /// <returns>The set.</returns>
        /// <param name="value">V.</param>
        /// <param name="bit">Bit.</param>
        public static uint Set(this uint value, int bit)
        {
            if (bit < 0 || bit > 31)
                return value;

            return value | ((uint)1 << bit);
        }

        /// <summary>
        /// Unset the specified value and bit.
        /// </summary>
        /// <returns>The set.</returns>
        /// <param name="value">V.</param>
        /// <param name="bit">Bit.</param>
        public static uint Unset(this uint value, int bit)
        {
            if (bit < 0 || bit > 31)
                return value;

            return value & ~((uint)1 << bit);
        }

        /// <summary>
        /// get set bit from int
        /// </summary>
        public static int WhichBitIsSet(uint value)
        {
            if (value == 0)
            {
                return -1;
            }
            return (int)System.Math.Log(value, 2);
        }
        
        
        public static int WhichBitIsSet(int value)
        {
            if (value == 0)
            {
                return -1;
            }
            return (int)System.Math.Log((uint)value, 2);
        }


    }

}
