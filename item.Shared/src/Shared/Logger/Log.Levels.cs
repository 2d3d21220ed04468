/*
 * Each static method passes its message, and for the E variants its exception too, to the
 * same-level method of the shared logger field, so callers log without holding a logger instance.
 */
using System;

namespace item.Shared.Logger
{
    public static partial class Log
    {
        /// <summary>
        /// No check is done here; the message reaches the logger as given.
        /// </summary>
        public static void Debug(string _Message) => logger.Debug(_Message);
        public static void Info(string _Message) => logger.Info(_Message);
        public static void Warn(string _Message) => logger.Warn(_Message);

        public static void DebugE(string _Message, Exception ex) => logger.Debug(_Message, ex);
        public static void InfoE(string _Message, Exception ex) => logger.Info(_Message, ex);
        public static void WarnE(string _Message, Exception ex) => logger.Warn(_Message, ex);
        public static void ErrorE(string _Message, Exception ex) => logger.Error(_Message, ex);
        public static void FatalE(string _Message, Exception ex) => logger.Fatal(_Message, ex);
    }
}
