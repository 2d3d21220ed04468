/*
 * Sets up log4net for the process through the static Log class and supplies ready-made XML
 * configuration text. Initialize configures the default repository in code: one pattern layout is
 * shared by a colored console appender and a size-rolling file appender on the root logger. It
 * then marks the repository configured, so IsInitialized turns true, and with the hostname flag it
 * afterwards renames each rolling file appender's file. addRootAppender and getRootLogger work on
 * that same root logger. LogMessageEventArgs carries one log entry (UTC time, code, level, text,
 * exception) and is what DHCPServer raises in its LogMessage event.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace item.Shared.Logger
{

    public class LogMessageEventArgs {
        /// <summary>
        /// Filled in when the instance is created, in UTC.
        /// </summary>
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
        public int ErrorCode { get; set; }
        public LogType EventType { get; set; }
        public string Message { get; set; }
        public Exception Exception { get; set; }
    }

    public static partial class Log
    {
        /// <summary>
        /// One logger named after the executing assembly's simple name, resolved once in the static
        /// initializer before Initialize runs; it still writes through appenders added to the root
        /// later, because log4net loggers inherit the root's appenders.
        /// </summary>
        static readonly ILog logger = LogManager.GetLogger(Assembly.GetExecutingAssembly().GetName().Name);

        /// <summary>
        /// True once Initialize has configured the log4net repository with its appenders.
        /// </summary>
        public static bool IsInitialized => LogManager.GetRepository().Configured;

        public static void Initialize(bool _SplitByHostname = false)
        {
            // A repeated call only warns and then continues with all the steps below.
            if (IsInitialized)
            {
                Warn("Logger is initialized already!");
            }

            // Registers the code-page encodings provider process-wide, so encodings beyond the
            // built-in ones can be resolved on .NET Core.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // The cast relies on the default repository being a log4net Hierarchy, which is
            // log4net's default repository type.
            log4net.Repository.Hierarchy.Hierarchy? hierarchy = (log4net.Repository.Hierarchy.Hierarchy)LogManager.GetRepository();

            log4net.Layout.PatternLayout pLayout = new log4net.Layout.PatternLayout
            {
                ConversionPattern = "%date{ISO8601} %-5level [%thread] %type->%method(l:%line): %message %newline %exception"
            };
            // log4net layouts and appenders read their properties only in ActivateOptions, so each
            // one must be activated after its properties are set and before it is attached.
            pLayout.ActivateOptions();

            // "ConsoleAppender": Ausgabe auf die Konsole im RootLogger
            ManagedColoredConsoleAppender cAppender = new ManagedColoredConsoleAppender
            {
                Layout = pLayout
            };
            cAppender.ActivateOptions();
            // Attached to the root so that every logger, including the static one above, writes to
            // both console and file.
            hierarchy.Root.AddAppender(cAppender);

            // "FileAppender": Ausgabe in Datei mit rollierendem Backup
            RollingFileAppender rfAppender = new RollingFileAppender
            {
                File = $@"logs/app.log",
                Encoding = Encoding.UTF8,
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaxSizeRollBackups = 5,
                MaximumFileSize = "5MB",
                StaticLogFileName = true,
                Layout = pLayout,
                PreserveLogFileNameExtension = true
            };
            // With size rolling, five backups and 5MB, the active file keeps its fixed name
            // logs/app.log, and at most six files of about 5 MB each exist. Backups keep the .log
            // extension at the end, as in app.1.log.
            rfAppender.ActivateOptions();
            hierarchy.Root.AddAppender(rfAppender);

            // Scope des neuen Appenders definieren
            hierarchy.Root.Level = Level.All;
            // Setting Configured is what makes IsInitialized report true.
            hierarchy.Configured = true;

            if (_SplitByHostname)
            {
                log4net.Repository.ILoggerRepository? lRepo = log4net.LogManager.GetRepository(Assembly.GetExecutingAssembly());
                // Configured is false while the file names are switched and is set back to true
                // afterwards.
                lRepo.Configured = false;
                // Only rolling file appenders are renamed; the console appender is left as it is.
                var appenders = lRepo.GetAppenders().OfType<RollingFileAppender>();
                string loggername = System.Net.Dns.GetHostName();

                foreach (RollingFileAppender x in appenders)
                {
                    // The Contains check keeps a repeated call from inserting the host name twice;
                    // on host pc1, logs/app.log becomes logs/app-pc1.log.
                    if (!x.File.Contains(loggername))
                    {
                        x.File = x.File.Replace(".log", "-" + loggername + ".log");
                        // ActivateOptions reopens the appender on the new file name; without it
                        // the appender keeps writing to the old file.
                        x.ActivateOptions();
                    }
                }
                lRepo.Configured = true;
            }
        }

        /// <summary>
        /// Adds an appender to the root of the default repository whether or not Initialize has
        /// run. It does not touch Configured, so IsInitialized is unaffected, and any
        /// ActivateOptions call on the appender is left to the caller.
        /// </summary>
        public static void addRootAppender(IAppender newRootAppender)
        {
            log4net.Repository.Hierarchy.Hierarchy? hierarchy = (log4net.Repository.Hierarchy.Hierarchy)LogManager.GetRepository();
            hierarchy.Root.AddAppender(newRootAppender);
        }

        /// <summary>
        /// Returns the root logger itself, so changes to its Level or appenders apply to every
        /// logger that inherits from it.
        /// </summary>
        public static log4net.Repository.Hierarchy.Logger getRootLogger()
        {
            log4net.Repository.Hierarchy.Hierarchy? hierarchy = (log4net.Repository.Hierarchy.Hierarchy)LogManager.GetRepository();
            return hierarchy.Root;
        }

        [Obsolete("Please use Fatal(), Error(), Warn(), Info() or Debug instead!")]
        public static void LogEvent(string _Message, LogType _EventType, Exception? ex = null)
        {
            try
            {
                // ThreadContext properties stay on the calling thread, so the type set here also
                // accompanies later entries from that thread until it is overwritten.
                log4net.ThreadContext.Properties["type"] = _EventType;
                switch (_EventType)
                {
                    // Critical maps to the fatal level; any type not listed falls back to info.
                    case LogType.Critical:
                        FatalE(_Message, ex);
                        break;
                    case LogType.Error:
                        ErrorE(_Message, ex);
                        break;
                    case LogType.Warn:
                        WarnE(_Message, ex);
                        break;
                    case LogType.Debug:
                        DebugE(_Message, ex);
                        break;
                    case LogType.Info:
                        InfoE(_Message, ex);
                        break;
                    default:
                        InfoE(_Message, ex);
                        break;
                }
            }
            catch
            {
                // A failure inside logging is swallowed here and only breaks into the debugger, so
                // callers never see the exception.
                System.Diagnostics.Debugger.Break();
            }
        }

        public static string GetBasicLogConfig(string appname)
        {
            // Returns a complete configuration document as text. appname replaces the placeholder
            // in the file appender's file value, so it serves as the log file path. Both appenders
            // use a layout with caller type, method and line but without the exception.
            string baseconf =
@"<?xml version=""1.0"" encoding=""utf-8"" ?>
<configuration>
  <configSections>
    <!-- log4net が使用するセクションを登録します -->
    <section name=""log4net"" type=""log4net.Config.Log4NetConfigurationSectionHandler,Log4net""/>
  </configSections>

  <!-- ロギング コンポーネントの設定を開始します -->
  <log4net>
    <!-- ""ConsoleAppender"": Ausgabe auf die Konsole im RootLogger -->
    <appender name=""ConsoleAppender"" type=""log4net.Appender.ConsoleAppender"">
      <layout type=""log4net.Layout.PatternLayout"">
        <conversionPattern value=""%date{ISO8601} %-5level [%thread] %type->%method(l:%line): %message %newline"" />   
      </layout>
    </appender>

    <!-- ""FileAppender"": Ausgabe in Datei mit rollierendem Backup -->
    <appender name=""RollingFileAppender"" type=""log4net.Appender.RollingFileAppender"">
      <file value=""%%LOGNAME%%""/>
      <appendToFile value=""true"" />
      <encoding value=""utf-8"" />
      <rollingStyle value=""Size"" />
      <maxSizeRollBackups value=""5"" />
      <maximumFileSize value=""5MB"" />
      <staticLogFileName value=""true"" />
      <layout type=""log4net.Layout.PatternLayout"">
        <conversionPattern value=""%date{ISO8601} %-5level [%thread] %type->%method(l:%line): %message %newline"" />  
      </layout>
    </appender>

    <!-- Scope des neuen Appenders definieren -->
    <root>
	  <appender-ref ref=""RollingFileAppender""/> 	
      <appender-ref ref=""ConsoleAppender"" /> 
	</root>
	<!-- Sonstige Einstellungen und Appender -->
	<logger name=""OrbitControl"">
		<level value=""ALL"" />
	</logger>
  </log4net>
</configuration>";
            return baseconf.Replace("%%LOGNAME%%", appname);
        }

        public static string GetBasicLogConfigAtPath(string logfilepath)
        {
            // Same document as GetBasicLogConfig, except that both layouts drop caller type,
            // method and line and keep only date, level, thread and message.
            string baseconf =
@"<?xml version=""1.0"" encoding=""utf-8"" ?>
<configuration>
  <configSections>
    <!-- log4net が使用するセクションを登録します -->
    <section name=""log4net"" type=""log4net.Config.Log4NetConfigurationSectionHandler,Log4net""/>
  </configSections>

  <!-- ロギング コンポーネントの設定を開始します -->
  <log4net>
    <!-- ""ConsoleAppender"": Ausgabe auf die Konsole im RootLogger -->
    <appender name=""ConsoleAppender"" type=""log4net.Appender.ConsoleAppender"">
      <layout type=""log4net.Layout.PatternLayout"">
        <conversionPattern value=""%date{ISO8601} %-5level [%thread] %message %newline"" />   
      </layout>
    </appender>

    <!-- ""FileAppender"": Ausgabe in Datei mit rollierendem Backup -->
    <appender name=""RollingFileAppender"" type=""log4net.Appender.RollingFileAppender"">
      <file value=""%%LOGNAME%%""/>
      <appendToFile value=""true"" />
      <encoding value=""utf-8"" />
      <rollingStyle value=""Size"" />
      <maxSizeRollBackups value=""5"" />
      <maximumFileSize value=""5MB"" />
      <staticLogFileName value=""true"" />
      <layout type=""log4net.Layout.PatternLayout"">
        <conversionPattern value=""%date{ISO8601} %-5level [%thread] %message %newline"" />  
      </layout>
    </appender>

    <!-- Scope des neuen Appenders definieren -->
    <root>
	  <appender-ref ref=""RollingFileAppender""/> 	
      <appender-ref ref=""ConsoleAppender"" /> 
	</root>
	<!-- Sonstige Einstellungen und Appender -->
	<logger name=""OrbitControl"">
		<level value=""ALL"" />
	</logger>
  </log4net>
</configuration>";
            return baseconf.Replace("%%LOGNAME%%", logfilepath);
        }

    }
}
