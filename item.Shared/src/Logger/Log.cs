/*
 * Wraps one log4net logger in a static facade. Initialize must run first: it loads an XML
 * configuration into the entry assembly's repository, stores the logger, and can rename rolling
 * log files per machine. LogEvent then maps each LogType onto a log4net level through the private
 * level helpers and tags the thread with the type. GetBasicLogConfig and GetBasicLogConfigAtPath
 * only build configuration text; nothing here applies it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository;
using log4net.Util;

namespace item.Logger
{
    public static class Log
    {
        /// <summary>
        /// Shared by every call and null until Initialize assigns it; IsInitialized simply tests
        /// that. A LogEvent call made before then fails inside a level helper and ends in
        /// LogEvent's catch.
        /// </summary>
        private static ILog logger;

        public static bool IsInitialized {
            get
            {
                return logger != null;
            }
        }

        public static void Initialize(string _ConfigFile, bool _SplitByHostname = false) {

            // Only the first call takes effect: a later call with another file or split flag
            // returns here and leaves the first configuration in place.
            if (IsInitialized)
            {
                return;
            }

            // Makes the legacy code-page encodings available to Encoding lookups; it runs before
            // the configuration is read because an appender may name such an encoding.
            Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

            //default config file
            string logConfigFile = "config/itemApplicationLog.config";

            //overwrite default config file using given filename
            if (!string.IsNullOrWhiteSpace(_ConfigFile))
            {
                // Null, empty or whitespace-only arguments keep the relative default path, which
                // FileInfo, like any relative argument, resolves against the current working
                // directory.
                logConfigFile = _ConfigFile;
            }

            //retrieve the currently running asm or the last one, since we're calling this dll from the executing asm
            Assembly entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
            // GetEntryAssembly can return null; the fallback takes the assembly of the method in
            // the outermost stack frame.
            if (entryAssembly == null)
            {
                entryAssembly = new StackTrace().GetFrames().Last().GetMethod().Module.Assembly;
            }


            // The logger's name comes from the runtime type of the Assembly object, not from a
            // type defined by the application.
            logger = LogManager.GetLogger(entryAssembly.GetType());
          
            
			
            //load log config
            ILoggerRepository loggerRepository = LogManager.GetRepository(entryAssembly);
			
            // Loads appenders, levels and layouts into the entry assembly's repository; the
            // hostname step below needs these appenders to exist already.
            XmlConfigurator.Configure(loggerRepository, new FileInfo(logConfigFile));


            // With splitting on, each rolling file appender whose path lacks the machine name gets
            // -hostname inserted before .log, e.g. logs/app.log on host srv1 becomes
            // logs/app-srv1.log, and ActivateOptions makes it use the new path. The Contains test
            // keeps the hostname from being added twice; a path without .log is left unchanged.
            if(_SplitByHostname)
            {
				loggerRepository.Configured = false;
	
				var _RollingFileAppenders = LogManager.GetRepository(entryAssembly).GetAppenders().OfType<RollingFileAppender>();
				string hostname = Dns.GetHostName();

				foreach(var rfa in _RollingFileAppenders)
				{
					if(!rfa.File.Contains(hostname))
					{
						rfa.File = rfa.File.Replace(".log", "-"+ hostname + ".log" );
						rfa.ActivateOptions();
					}	
				}

				loggerRepository.Configured = true;
			}
           


        }

        /// <summary>
        /// Stores the event type as the thread-context property type so layouts can print it, then
        /// logs at the matching level, attaching the exception when one is given. The property
        /// stays on this thread until the next call overwrites it. Any exception, including a call
        /// before Initialize, is caught and the message is dropped.
        /// </summary>
        public static void LogEvent(string _Message, LogType _EventType, Exception ex = null)
        {

            try
            {
                ThreadContext.Properties["type"] = _EventType;

                switch (_EventType)
                {
                    case LogType.Debug:
                        Debug(_Message, ex);
                        break;
                    // Six types share the Info level; in the output they differ only through the
                    // type property.
                    case LogType.Formatting:
                    case LogType.Info:
                    case LogType.Success:
                    case LogType.General:
                    case LogType.Important:
                    case LogType.Urgent:
                        Info(_Message, ex);
                        break;
                    case LogType.Warn:
                        Warn(_Message, ex);
                        break;
                    case LogType.Error:
                        Error(_Message, ex);
                        break;
                    case LogType.Fatal:
                        Fatal(_Message, ex);
                        break;
                    // An unlisted LogType value logs nothing, though the type property has already
                    // been set.
                    default:
                        break;
                }

            }
            catch
            {
                Debugger.Break();
            }

        }

        /// <summary>
        /// Errors print red and warnings yellow on the console; the file appender writes
        /// logs/&lt;appname&gt;.log, rolls at 5MB, keeps five backups, and the root logs every
        /// level. For appname svc the file is logs/svc.log. The name is inserted verbatim, so it
        /// must not contain XML-special characters such as quotes or ampersands.
        /// </summary>
        public static string GetBasicLogConfig(string appname)
        {



            string defaultLogConfig =
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<configuration>" +
                "<configSections>" +
                "<section name=\"log4net\" type=\"log4net.Data.Config.Log4NetConfigurationSectionHandler,Log4net\"/>" +
                "</configSections>" +
                "<log4net>" +
                "<appender name=\"ColoredConsoleAppender\" type=\"log4net.Appender.ManagedColoredConsoleAppender\">" +
                "<mapping><level value=\"ERROR\"/><foreColor value=\"Red\"/></mapping>" +
                "<mapping><level value=\"WARN\"/><foreColor value=\"Yellow\"/></mapping>" +
                "<layout type=\"log4net.Layout.PatternLayout\"><conversionPattern value=\"%date %-5level %message %n %exception\"/></layout>" +
                "</appender>" +
                "<appender name=\"LogAppender\" type=\"log4net.Appender.RollingFileAppender\">" +
                "<file value=\"logs/%%LOGNAME%%.log\"/>" +
                "<encoding value=\"utf-8\"/>" +
                "<appendToFile value=\"true\"/>" +
                "<!--<rollingStyle value=\"Date\" />-->" +
                "<rollingStyle value=\"Size\"/>" +
                "<maxSizeRollBackups value=\"5\"/>" +
                "<maximumFileSize value=\"5MB\"/>" +
                "<staticLogFileName value=\"true\"/>" +
                "<layout type=\"log4net.Layout.PatternLayout\"><conversionPattern value=\"%date %-5level %message %n %exception\"/></layout>" +
                "</appender>" +
                "<root>" +
                "<level value=\"All\"/>" +
                "<appender-ref ref=\"ColoredConsoleAppender\"/>" +
                "<appender-ref ref=\"LogAppender\"/>" +
                "</root>" +
                "</log4net>" +
                "</configuration>";

            return defaultLogConfig.Replace("%%LOGNAME%%", appname);
        }


        /// <summary>
        /// Same text as GetBasicLogConfig, except that the file value is the given path exactly as
        /// passed, with no logs folder or .log suffix added.
        /// </summary>
        public static string GetBasicLogConfigAtPath(string logfilepath)
        {
            string defaultLogConfig =
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<configuration>" +
                "<configSections>" +
                "<section name=\"log4net\" type=\"log4net.Data.Config.Log4NetConfigurationSectionHandler,Log4net\"/>" +
                "</configSections>" +
                "<log4net>" +
                "<appender name=\"ColoredConsoleAppender\" type=\"log4net.Appender.ManagedColoredConsoleAppender\">" +
                "<mapping><level value=\"ERROR\"/><foreColor value=\"Red\"/></mapping>" +
                "<mapping><level value=\"WARN\"/><foreColor value=\"Yellow\"/></mapping>" +
                "<layout type=\"log4net.Layout.PatternLayout\"><conversionPattern value=\"%date %-5level %message %n %exception\"/></layout>" +
                "</appender>" +
                "<appender name=\"LogAppender\" type=\"log4net.Appender.RollingFileAppender\">" +
                "<file value=\"%%LOGNAME%%\"/>" +
                "<encoding value=\"utf-8\"/>" +
                "<appendToFile value=\"true\"/>" +
                "<!--<rollingStyle value=\"Date\" />-->" +
                "<rollingStyle value=\"Size\"/>" +
                "<maxSizeRollBackups value=\"5\"/>" +
                "<maximumFileSize value=\"5MB\"/>" +
                "<staticLogFileName value=\"true\"/>" +
                "<layout type=\"log4net.Layout.PatternLayout\"><conversionPattern value=\"%date %-5level %message %n %exception\"/></layout>" +
                "</appender>" +
                "<root>" +
                "<level value=\"All\"/>" +
                "<appender-ref ref=\"ColoredConsoleAppender\"/>" +
                "<appender-ref ref=\"LogAppender\"/>" +
                "</root>" +
                "</log4net>" +
                "</configuration>";

            return defaultLogConfig.Replace("%%LOGNAME%%", logfilepath);
        }

        #region PrivateFunction

        /// <summary>
        /// Each level helper uses the overload without an exception when none is given, and reads
        /// the static logger directly.
        /// </summary>
        static void Fatal(object message, Exception exception)
        {
            if (exception == null)
                logger.Fatal(message);
            else
                logger.Fatal(message, exception);
        }

        static void Error(object message, Exception exception)
        {
            if (exception == null)
                logger.Error(message);
            else
                logger.Error(message, exception);
        }

        static void Warn(object message, Exception exception)
        {
            if (exception == null)
                logger.Warn(message);
            else
                logger.Warn(message, exception);
        }

        static void Info(object message, Exception exception)
        {
            if (exception == null)
                logger.Info(message);
            else
                logger.Info(message, exception);
        }

        static void Debug(object message, Exception exception)
        {
            if (exception == null)
                logger.Debug(message);
            else
                logger.Debug(message, exception);
        }

        #endregion
    }
}
