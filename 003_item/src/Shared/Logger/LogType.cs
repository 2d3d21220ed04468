/*
 * Severity levels where a higher number means more severe; each obsolete name shares the numeric
 * value of its replacement.
 */
using System;
namespace item.Shared.Logger
{
    public enum LogType
    {
        /// <summary>
        /// Since Fatal and Critical are both 50, they compare equal, and ToString on that value may
        /// return either name.
        /// </summary>
        [Obsolete("Please use level 'Critical' instead!")]
        Fatal = 50,
        Critical = 50,
        Error = 40,
        Warn = 30,
        [Obsolete("Please use level 'Info' instead!")]
        Success = 20,
        [Obsolete("Please use level 'Info' instead!")]
        Important = 20,
        [Obsolete("Please use level 'Info' instead!")]
        General = 20,
        [Obsolete("Please use level 'Info' instead!")]
        Urgent = 20,
        [Obsolete("Please use level 'Info' instead!")]
        Formatting = 20,
        Info = 20,
        Debug = 10,
        Unset = 0

    }
}
