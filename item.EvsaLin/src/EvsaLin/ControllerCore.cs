/*
 * Holds the controller core's shared state: communication and movement status, counters with their
 * limits, timestamps of the last periodic updates, transmission and connect timeouts, and the
 * logging and settings file paths built from the application folder and the running assembly name.
 * The flags marked volatile are guaranteed to show the latest write when read from another thread.
 */
using SimpleTcp;
using System;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using item.Shared.Network.DHCP;

namespace item.EvsaLin
{
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        #region Fields

        /// <summary>
        /// Volatile, so a status change made on one thread is visible to readers on other threads.
        /// </summary>
        private volatile ComStatus _ComStatus;
        private MovementStatus _MovementStatus;
        private MovementMode _MovementMode;
        private string _Name;
        private int _PositionCachePercentage;
        private int _RAMCachePercentage;
        
        internal const int TRANSMISSION_TIMEOUT = 500;
        internal const int CONNECT_TIMEOUT = 5000;

        private ControllerCoreMode ServiceMode;
        private readonly bool ServiceLoadAllComObjects;
        private readonly LoggingMode ServiceLoggingMode;
        internal const int MAXPOSITIONS = 268; // Maximale Anzahl für alle Positionen
        internal const int MAXRAMCACHE = 256; // Maximale Anzahl für RAM Cache
        private volatile MessfahrtStep MessfahrtState = MessfahrtStep.None;
        private volatile bool AbortMessfahrt;
        internal string ProjectName;
        internal string ProjectComment;
        private Thread ParametrierThread;
        private volatile bool StopThread;
        private bool InitCompleted;
        /// <summary>
        /// These timestamps start at zero ticks, the earliest DateTime value, so the time since the
        /// last update is as large as possible at startup.
        /// </summary>
        private DateTime LastUpdateConnection = new(0);
        private DateTime LastUpdateMovement = new(0);
        private DateTime LastSubscriptionUpdate = new(0);
        private DateTime LastAlwaysReadUpdate = new(0);
        private DateTime LastIdleWork = new(0);
        /// <summary>
        /// This counter is paired with MaxConnectionAttempts below, and ReadErrors with
        /// MaxReadErrors.
        /// </summary>
        private int ConnectionAttempts;
        private const int MaxConnectionAttempts = 3;
        private int ReadErrors = 0;
        private const int MaxReadErrors = 10;
        private volatile bool IsUpdatingInhibited;
        private readonly ParametrierConnection Connection;
        private uint BackupControllerSerial;
        private uint LastConnectedControllerSerial;
        private int NextUpdatedSubscribedComObject;
        private bool SubscribedToTelegram;
        private Products.itemProductData itemProducts;
        private int DownloadLineCnt;
        private bool DownloadCancelled;
        private bool MovementActive = false;
        private double Drehmoment;
        private double Anfahrmoment;
        private double MessfahrtSpeed;
        private int AnfahrmomentTimer;
        /// <summary>
        /// Unlike the other timestamps, this one starts at the current time rather than zero ticks.
        /// </summary>
        private DateTime LastMovementSwitch = DateTime.Now;
        private uint LastInputs;
        private double SollDrehmoment = 0;
        private bool DisableBusSystemsAfterReset = true;
        private int CacheReads;
        private UdpClient PortChecker;
        private volatile bool UDPServerRunning;
        private DHCPServer DHCPServer;
        private readonly ScriptEngine.ScriptEngine ScriptEngine;

        /// <summary>
        /// Static initializers in one file run in textual order, so ASSEMBLY_NAME is set before
        /// LOG_CONFIG and APP_CONFIG use it.
        /// </summary>
        internal static string ASSEMBLY_NAME = ParametrierConnection.GetRunningAssemblyName;
        /// <summary>
        /// A trailing separator is trimmed so the "\\" prefix below does not double it, e.g.
        /// "C:\app\" becomes "C:\app", giving "C:\app\Logging.X.config".
        /// </summary>
        internal static string AppFolder => AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');

        internal static string LOG_CONFIG = AppFolder + "\\Logging." + ASSEMBLY_NAME + ".config";
        internal static string APP_CONFIG = AppFolder + "\\" + ASSEMBLY_NAME + ".settings";

        #endregion

        #region Destructor

        private bool IsDisposed;

        #endregion
    }
}
