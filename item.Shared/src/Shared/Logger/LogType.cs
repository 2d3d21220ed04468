/*
 * Severity levels where a higher number means more severe; each obsolete name, and each name of
 * an older logger that callers still use, shares the numeric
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
        fatal = 50,
        FATAL_ERROR = 50,
        Error = 40,
        ERROR = 40,
        Exception = 40,
        EXCEPTION = 40,
        UNSPECIFIED_ERROR = 40,
        Warn = 30,
        Warning = 30,
        WARN = 30,
        FAILS_ONLY = 30,
        Information_TxCmdFailure = 30,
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
        info = 20,
        INFO = 20,
        Information = 20,
        Information_TxCmdSend = 20,
        NORMAL = 20,
        Status = 20,
        ReportMessage = 20,
        PROCESS_ENDED = 20,
        PROCESS_DISCONNECTED = 20,
        Debug = 10,
        DEBUG = 10,
        TRACE = 10,
        DIAGNOSTICS = 10,
        SENDRECEIVE = 10,
        COMMUNICATION = 10,
        Unset = 0

    }
}
