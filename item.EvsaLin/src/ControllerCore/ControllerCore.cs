/*
 * Holds the per-instance state that the other parts of the partial ControllerCore class share:
 * connection and movement status, timestamps with attempt and error limits, Messfahrt flags, cache
 * limits, the parametrier connection, UDP and DHCP helpers and the script engine. Several flags
 * are volatile, so a read always sees the latest value written by any thread.
 */
using item.ControllerCore.Common;
using item.ControllerCore.Common.ControllerCoreEvents;
using item.ControllerCore.Common.ControllerCoreInformation;
using item.ControllerCore.EventReports;
using item.ControllerCore.MessageLog;
using item.ControllerCore.ScriptEngine;
using item.ControllerCore.SubscribedControllerParameter;
using item.ControllerCore.SubscribedControllerParameter.SubscriptionObjects;
using item.Shared.DHCP;
using item.Shared.Resources.ControllerVersion;
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using tly.Protocols.HBM.Kollmorgen;

//! \addtogroup controllerCore
//! @{

//! [controllerCore_impl: addHeader]
namespace item.ControllerCore
{
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        /// <summary>
        /// Volatile, so a status change written on one thread is seen at once by readers on other
        /// threads.
        /// </summary>
        private volatile ComStatus _ComStatus;
        private MovementStatus _MovementStatus;
        private MovementMode _MovementMode;
        private string _Name;
        private int _PositionCachePercentage;
        private int _RAMCachePercentage;

        // TELEGRAM TIMEOUT
        internal const int TRANSMISSION_TIMEOUT = 200;
        internal const int CONNECT_TIMEOUT = 5000;

        /// <summary>
        /// Starts as DEVELOP and is not readonly, unlike the two settings after it, which can only
        /// be assigned in a constructor or field initializer.
        /// </summary>
        private ControllerCoreMode ServiceMode = ControllerCoreMode.DEVELOP;
        private readonly bool ServiceLoadAllComObjects;
        private readonly LoggingMode ServiceLoggingMode;

        internal const int MAXPOSITIONS = 268;
        internal const int MAXRAMCACHE = 256;
        /// <summary>
        /// Volatile, like AbortMessfahrt and StopThread, so a value set from another thread is seen
        /// without taking a lock.
        /// </summary>
        private volatile MessfahrtStep MessfahrtState = MessfahrtStep.NOT_RUNNING;
        private volatile bool AbortMessfahrt = false;
        internal string ProjectName;
        internal string ProjectComment;
        private Thread? ParametrierThread;
        private volatile bool StopThread = false;
        private bool InitCompleted = false;

        /// <summary>
        /// All five timestamps start at construction time, so the first interval measured from any
        /// of them counts from when the instance was created.
        /// </summary>
        private DateTime LastUpdateConnection = DateTime.Now;
        private DateTime LastUpdateMovement = DateTime.Now;
        private DateTime LastSubscriptionUpdate = DateTime.Now;
        private DateTime LastAlwaysReadUpdate = DateTime.Now;
        private DateTime LastIdleWork = DateTime.Now;
        private int ConnectionAttempts = 0;
        /// <summary>
        /// Upper bound for ConnectionAttempts; MaxReadErrors plays the same role for ReadErrors.
        /// </summary>
        private const int MaxConnectionAttempts = 3;
        private int ReadErrors = 0;
        private const int MaxReadErrors = 10;

        private volatile bool IsUpdatingInhibited = false;

        /// <summary>
        /// Readonly, so the connection object is created once per instance and the reference is
        /// never replaced.
        /// </summary>
        private readonly ParametrierConnection Connection = new();
        private uint BackupControllerSerial;
        private uint LastConnectedControllerSerial;
        private int NextUpdatedSubscribedComObject = 0;

        private bool SubscribedToTelegram = false;

        private itemProductsList.itemProductData itemProducts;

        private int DownloadLineCnt;
        private bool DownloadCancelled;


        // MESSFAHRT VARIABLES
        private bool MovementActive = false;

        private double Drehmoment;
        private double Anfahrmoment;
        private double MessfahrtSpeed;
        private int AnfahrmomentTimer = 0;
        private DateTime LastMovementSwitch = DateTime.Now;
        private uint LastInputs;
        private double SollDrehmoment;
        private bool DisableBusSystemsAfterReset = false;
        private int CacheReads = 0;

        // INITIAL LOGIN 
        private UdpClient PortChecker;
        private volatile bool UDPServerRunning = false;

        // DHCP Server
        private DHCPServer DHCPServer;

        private readonly ScriptEngine ScriptEngine;

        // Ablageort für die Program Config and Log Datein
        internal static string ASSEMBLY_NAME = "controllerCore";
        internal static string LOG_CONFIG = "LogConfiguration.json";
        internal static string APP_CONFIG = "ControllerCoreConfiguration.json";
        private bool IsDisposed;

    }
}
//! [controllerCore_impl: addHeader]
//! @}
