/*
 * Runs a background worker loop that drives every exchange with the connected controller and keeps
 * shared state (communication objects, position and RAM caches, error list, movement status)
 * current. Heartbeat starts on the thread created by ReStartThread and stops when StopThread is
 * set, as Dispose does. While connected it schedules subscribed reads, fixed reads, error polling
 * with start-torque stepping, and idle cache refreshes on separate jittered timers. While status
 * is TRYCONNECTION it retries the connection and goes offline after three failures.
 * OnStartConnection and OnStopConnection set up and tear down the controller state, and
 * PauseUpdating/ResumeUpdating bracket bulk value changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Sockets;


using item.Shared.Logger;
using item.Shared;
using item.Shared.Science;
using item.Translation;
using item.Products;

using item.EvsaLin.ScriptEngine;


namespace item.EvsaLin
{
    /// <summary>
    /// Summary description for ControllerCore. Hier werden die Daten vom
    /// Adapter gehalten für den ausgewählten Controller
    /// </summary>
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        /// <summary>
        /// Main loop of the worker thread. Initialization runs here first, so it happens on this
        /// thread before any polling. Each pass sleeps 1 ms, or 10 ms in total while updating is
        /// paused. Each job has its own "last run" timestamp and runs once that timestamp is at
        /// least its interval in the past. Idle work runs only when no other job did anything in
        /// the same pass, so cache refreshing never delays subscriptions, fixed reads or error
        /// polling.
        /// </summary>
        private void Heartbeat()
        {
            // InitCompleted is set at the end of InitializeControllerCore, so a restarted thread
            // does not subscribe the status word a second time.
            if (!InitCompleted)
                InitializeControllerCore();
            while (!StopThread)
            {
                Thread.Sleep(1);
                if (IsUpdatingInhibited)
                {
                    Thread.Sleep(9);
                }
                else if (IsConnected)
                {
                    bool DoIdle = true;
                    if ((DateTime.UtcNow - LastSubscriptionUpdate).TotalMilliseconds >= SubscriptionInterval)
                    {
                        // The timestamp is set up to a quarter of the interval into the future,
                        // which spreads the next run out. With SubscriptionInterval at 100,
                        // rand.Next(25) adds 0 to 24 ms, so the next run comes 100 to 124 ms
                        // later.
                        LastSubscriptionUpdate = DateTime.UtcNow + TimeSpan.FromMilliseconds(rand.Next((int)(0.25 * SubscriptionInterval)));
                        // SubscriptionLocker keeps the queue from changing while the round-robin
                        // index walks it. The Count check matters because
                        // UpdateNextVolatileComObjectFromController assumes the queue has at least
                        // one entry.
                        lock (SubscriptionLocker)
                        {
                            if (SubscribedComObjectQueue.Count > 0)
                            {
                                UpdateNextVolatileComObjectFromController();
                                DoIdle = false;
                            }
                        }
                    }
                    // Position and digital I/O are read on their own timer, whether or not
                    // anything is subscribed. Telegram data is read in the same step only when
                    // SubscribedToTelegram is set.
                    if ((DateTime.UtcNow - LastAlwaysReadUpdate).TotalMilliseconds >= AlwaysReadInterval)
                    {
                        DoIdle = false;
                        LastAlwaysReadUpdate = DateTime.UtcNow + TimeSpan.FromMilliseconds(rand.Next((int)(0.25 * AlwaysReadInterval)));
                        UpdateAlwaysReadObjects();
                        if (SubscribedToTelegram)
                            ReadTelegramData();
                    }
                    if ((DateTime.UtcNow - LastUpdateMovement).TotalMilliseconds >= UpdateMovementInterval)
                    {
                        DoIdle = false;
                        // This timer gets only 0 to 5 ms of jitter, because error polling and the
                        // start-torque stepping below should keep a steady pace.
                        LastUpdateMovement = DateTime.UtcNow + TimeSpan.FromMilliseconds(rand.Next(6));
                        GetAllErrors();
                        if (MovementActive)
                        {
                            // The torque search starts only 50 ms after the last movement switch,
                            // and only for the two jog modes.
                            if ((DateTime.UtcNow - LastMovementSwitch).TotalMilliseconds > 50)
                            {
                                if (MovementMode == MovementMode.MoveBackwards || MovementMode == MovementMode.MoveForward)
                                {
                                    DoAnfahrmomentCalculation();
                                }
                            }
                        }
                    }
                    if (DoIdle)
                    {
                        // Idle work has its own interval on top of the DoIdle gate. In a quiet
                        // pass it still waits for IdleWorkInterval before running.
                        if ((DateTime.UtcNow - LastIdleWork).TotalMilliseconds >= IdleWorkInterval)
                        {
                            LastIdleWork = DateTime.UtcNow + TimeSpan.FromMilliseconds(rand.Next((int)(0.25 * IdleWorkInterval)));
                            DoIdleWork();
                        }
                    }
                }
                else if (ComStatus == ComStatus.TRYCONNECTION)
                {
                    // Connection retries are throttled by UpdateConnectionInterval. A value of 0
                    // or less turns retries off completely, and the status stays TRYCONNECTION.
                    double ConnIntervalDuration = (DateTime.UtcNow - LastUpdateConnection).TotalMilliseconds;
                    if ((UpdateConnectionInterval > 0) && (ConnIntervalDuration >= UpdateConnectionInterval))
                    {
                        LastUpdateConnection = DateTime.UtcNow;
                        // ConnectionAttempts counts both failed returns and exceptions.
                        // OnStopConnection resets it to 0, so each new try-connection phase gets
                        // three attempts again.
                        ConnectionAttempts++;
                        try
                        {
                            ComDeviceType NewMethod;
                            // Connect returns the device type it actually reached. NONE means the
                            // attempt failed. Any other value is stored as the connect method only
                            // after the controller type is confirmed as supported.
                            if ((NewMethod = Connection.Connect(ConnectInfo.ConnectMethod)) != ComDeviceType.NONE)
                            {
                                // The link is accepted only if the product list has an entry with
                                // the same controller type that is not flagged as unsupported.
                                // Otherwise subscribers are told, and the connection is closed
                                // permanently.
                                if (itemProducts.ControllerList.Any(x => (x.ArsType == ControllerType) && (!x.IsNotSupported)))
                                {
                                    ConnectInfo.ConnectMethod = NewMethod;
                                    LogEvent("Connection established", 0, LogType.Info);
                                    ComStatus = ComStatus.CONNECTED;
                                    OnStartConnection(true);
                                }
                                else
                                {
                                    ControllerNotSupported?.Invoke(this);
                                    ComStatus = ComStatus.OFFLINE;
                                    OnStopConnection(true);
                                    LogEvent("Unsupported controller detected, going offline", 42, LogType.Error);
                                }
                            }
                            else
                            {
                                LogEvent("Connection attempt #" + ConnectionAttempts.ToString() + " failed", 41, LogType.Warn);
                                // On the third failed attempt the status becomes OFFLINE, so this
                                // branch is not entered again until something sets TRYCONNECTION
                                // once more.
                                if (ConnectionAttempts >= 3)
                                {
                                    ComStatus = ComStatus.OFFLINE;
                                    OnStopConnection(true);
                                    LogEvent("Maximum attempts reached, going offline", 42, LogType.Error);
                                }
                            }
                        }
                        catch (Exception cx)
                        {
                            // An exception counts the same as a failed attempt. It is logged with
                            // the exception attached and goes through the same three-attempt
                            // limit.
                            LogEvent("Connection attempt #" + ConnectionAttempts.ToString() + " failed", 41, LogType.Warn, cx);
                            if (ConnectionAttempts >= 3)
                            {
                                ComStatus = ComStatus.OFFLINE;
                                OnStopConnection(true);
                                LogEvent("Maximum attempts reached, going offline", 42, LogType.Error, cx);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs once on the worker thread before the loop. It checks the objects and subscribes the
        /// status word at 250 ms without history, so the status is polled from the first connected
        /// pass on.
        /// </summary>
        private void InitializeControllerCore()
        {
            CheckObjects();
            Subscribe(new SubscriptionRequest() { ComObject = ComObjectType.STATUSWORD, IntervalInMS = 250.0, SendHistory = false });
            InitCompleted = true;
        }

        /// <summary>
        /// Starts the worker thread when none exists, or when the old one is in one of the four
        /// listed stop or abort states. In any other state the current thread is left alone.
        /// StopThread is cleared first, so a new thread does not leave the loop at once.
        /// </summary>
        private void ReStartThread() // bei einer neuen Initialisierung des Adapter soll diese wieder gestartet werden
        {
            StopThread = false;
            if (ParametrierThread != null)
            {
                switch (ParametrierThread.ThreadState)
                {
                    case System.Threading.ThreadState.AbortRequested:
                    case System.Threading.ThreadState.Aborted:
                    case System.Threading.ThreadState.Stopped:
                    case System.Threading.ThreadState.StopRequested:
                        ParametrierThread = new Thread(Heartbeat) { Name = "ParametrierController" };
                        ParametrierThread.Start();
                        break;
                }
            }
            else
            {
                ParametrierThread = new Thread(Heartbeat) { Name = "ParametrierController" };
                ParametrierThread.Start();
            }
        }

        private void OnStartConnection(bool ForceDefaults = true)
        {
            // The serial number is read first so a different device on the same link can be
            // spotted before any state is built. For example, if 1234 was the last serial number
            // and 5678 is read, the connection is closed permanently. The check is skipped while
            // LastConnectedControllerSerial is 0, which is its value after every stop.
            _ = ReadComObjectFromController_Internal(ComObjectType.SERIALNUMBER);
            if ((LastConnectedControllerSerial != 0) && (LastConnectedControllerSerial != SerialNumber))
            {
                OnStopConnection(true);
                return;
            }
            CurrentController = new ControllerData();

            if (ForceDefaults)
            {
                ForceTranslationalMode();
                ForceDefaultBluetoothMode();
                // Both Force calls must run because each one may change settings. The save command
                // is sent once if either of them reports a change.
                if (ForceNoPositioningWithoutReference() | ForceAngleEncoderLoadAndSaveMasks()) // "|" hat hier eine Funktion, da beide Operanden ausgewertet werden müssen!
                {
                    SendDeviceCommandToController(IlmuCmd.SaveData);
                }
            }
            // Over RS232 the baud rate in use on the serial port is passed back to the connection.
            if (ConnectInfo.ConnectMethod == ComDeviceType.RS232)
                Connection.SetBaudrate(Connection.SerialConnection._serialPort.BaudRate);
            // The controller record comes from the product list when its type is known, with the
            // live software version and hardware config filled in. Otherwise a record named
            // "Unknown" is built from the same live values.
            CurrentController = itemProducts.ControllerList.Find(x => x.ArsType == ControllerType);
            if (CurrentController != null)
            {
                CurrentController.SoftwareVersion = ControllerSoftwareVersion;
                CurrentController.HWConfig = ControllerHardware;
            }
            else
            {
                CurrentController = new ControllerData()
                {
                    SoftwareVersion = ControllerSoftwareVersion,
                    Name = "Unknown",
                    ArsType = ControllerType,
                    HWConfig = ControllerHardware
                };
            }
            InitializeComObjectsFromControllersProductNumbers();
            // ServiceLoadAllComObjects chooses between a full read of all objects and only
            // checking them. The Connected event fires after this, so handlers see values that are
            // already loaded.
            if (ServiceLoadAllComObjects)
            {
                LoadAllComObjectsFromController(false);
            }
            else
            {
                CheckObjects();
            }
            Connected?.Invoke(this);
            // The serial number is stored after Connected has fired. The next OnStartConnection
            // compares against it.
            LastConnectedControllerSerial = SerialNumber;
            ControllerChanged?.Invoke(this, CurrentController);
        }
        /// <summary>
        /// Resets controller data, serial memory and attempt count, then marks every object as
        /// neither valid nor holding a value and raises a change event for each. Updating is paused
        /// during this, and ResumeUpdating then raises events for everything collected in
        /// UpdateBacklog. With Permanently false the link stays open and the status is not changed.
        /// With true the connection is dropped, the connect method is set to NONE, the status goes
        /// OFFLINE and Disconnected fires.
        /// </summary>
        private void OnStopConnection(bool Permanently)
        {
            CurrentController = new ControllerData();
            LastConnectedControllerSerial = 0;
            ConnectionAttempts = 0;
            PauseUpdating();
            foreach (ComObject ComObject in ComObjects.Values)
            {
                ComObject.ClearFlag(ComStatusFlags.VALID);
                ComObject.ClearFlag(ComStatusFlags.HASVALUE);
                ComObject.ClearValue();
                RaiseComObjectChangedEvent(ComObject);
            }
            ClearPositionData();
            ResumeUpdating();
            if (Permanently)
            {
                Connection.Disconnect();
                ConnectInfo.ConnectMethod = ComDeviceType.NONE;
                ComStatus = ComStatus.OFFLINE;
                LogEvent("Connection closed", 0, LogType.Info);
                Disconnected?.Invoke(this);
            }
        }
        /// <summary>
        /// Round-robin over the subscription queue. It reads the first object whose own
        /// IntervalInMS has elapsed since its LastUpdated, starting where the last call stopped.
        /// The caller holds SubscriptionLocker and has made sure the queue is not empty.
        /// </summary>
        private void UpdateNextVolatileComObjectFromController()
        {
            if (IsConnected)
            {
                ComObjectType ComObject;
                int count = 0;
                SubscriptionRequest Request;
                while (true) // Es sollte immer wenigstens eine ComObject geben, dass überprüft werden muss, da die prüfung vorher sonst nicht aufgerufen worden wäre.
                {
                    if (NextUpdatedSubscribedComObject >= SubscribedComObjectQueue.Count)
                        NextUpdatedSubscribedComObject = 0;
                    ComObject = SubscribedComObjectQueue[NextUpdatedSubscribedComObject];
                    Request = SubscribedComObjects[ComObject];
                    NextUpdatedSubscribedComObject++;
                    count++;
                    // When the current entry is still fresh the walk moves on. With three fresh
                    // entries, count goes 1, 2, 3 and the loop continues, and at 4, after coming
                    // back to the first entry, it returns without reading anything. So one call
                    // does at most one read.
                    if ((DateTime.UtcNow - Request.LastUpdated).TotalMilliseconds <= Request.IntervalInMS)
                    {
                        if (count <= SubscribedComObjectQueue.Count)
                            continue;//Das Objekt auf der aktuellen Index steht ist noch nicht abgelaufen, also direkt auf den nächsten Index gehen
                        return; // Wir sind einmal durch die Liste durchgegangen und alle Aktualisierungszeiten sind noch nicht verstrichen.
                    }
                    break;
                }
                // LastUpdated is set before the read. An object whose read fails or throws still
                // waits its full interval before it is tried again.
                Request.LastUpdated = DateTime.UtcNow;
                try
                {
                    // VALID is cleared before the read, so the flag reflects only the outcome of
                    // this read.
                    Request.ComObjectPtr.ClearFlag(ComStatusFlags.VALID);
                    if (ReadComObjectFromController_Internal(Request.ComObjectPtr.ID) != null)
                    {
                        if (Request.SendHistory)
                        {
                            // History keeps only the newest 20 points and is sent as a copied
                            // list. A handler therefore cannot change the queue.
                            Request.History.Enqueue(new SubscriptionDataPoint() { ComObject = Request.ComObject, Time = DateTime.UtcNow, Value = Request.ComObjectPtr.GetValue<double>() });
                            while (Request.History.Count > 20)
                                Request.History.Dequeue();
                            DataHistoryChanged?.Invoke(this, Request.History.ToList());
                        }
                    }
                }
                catch (Exception cx)
                {
                }
            }
        }
        /// <summary>
        /// Position, digital inputs and digital outputs are read every time this runs. The results
        /// are not checked here.
        /// </summary>
        private void UpdateAlwaysReadObjects()
        {
            ReadComObjectFromController_Internal(ComObjectType.POSACTUAL);
            ReadComObjectFromController_Internal(ComObjectType.DIGITALINPUTS);
            ReadComObjectFromController_Internal(ComObjectType.DIGITALOUTPUTS);
        }

        /// <summary>
        /// Keeps the position cache fresh, one controller read per call. Scanning starts after the
        /// last index that was refreshed, and only entries older than half of
        /// CacheValidIntervalInMins are considered. With 10 minutes, that means entries last read 5
        /// or more minutes ago. The first stale valid position is refreshed. If there is none, the
        /// first stale invalid one is refreshed. If nothing is stale, the scan starts over from
        /// index 0 next time and one RAM word is cached.
        /// </summary>
        private void DoIdleWork()
        {
            int ReUpdateIndex = -1;
            int LastInvalidIndex = -1;
            PositionInfo p;
            for (int i = LastCachedPositionIndex + 1; i < MAXPOSITIONS; i++)
            {
                p = GetCachedPosition(i);
                if ((DateTime.UtcNow - p.LastReadCompletely).TotalMinutes >= (CacheValidIntervalInMins * 0.5))
                {
                    if (!IsPositionValid(i))
                    {
                        if (LastInvalidIndex == -1)
                            LastInvalidIndex = i;
                    }
                    else
                    {
                        ReUpdateIndex = i;
                        break;
                    }
                }
            }
            if (ReUpdateIndex >= 0)
            {// Wird hier aufgerufen um die position im cache aktuell zu halten (wichtig bei der anzeige des winkels)
                p = GetPositionFromController(ReUpdateIndex);
                PositionChanged?.Invoke(this, p);
                // CacheReads stops at MAXPOSITIONS, so the percentage only grows and is clamped to
                // 0..100. For example, 50 reads out of 200 positions give 25.
                if (CacheReads < MAXPOSITIONS)
                {
                    CacheReads++;
                    PositionCachePercentage = Math.Min(100, Math.Max(0, (int)(CacheReads / (double)MAXPOSITIONS * 100)));
                }
                // Storing the index makes the next call go on after it, so entries are refreshed
                // in turn rather than the same low index every time.
                LastCachedPositionIndex = ReUpdateIndex;
            }
            else
            {
                if (LastInvalidIndex >= 0)
                {
                    // in diesem Fall ist die position im Cache ungültig, da die Position mehr als
                    // die mindestcachinterval nicht mehr aktualisiert wurde.
                    p = GetPositionFromController(LastInvalidIndex);
                    PositionChanged?.Invoke(this, p);
                    if (CacheReads < MAXPOSITIONS)
                    {
                        CacheReads++;
                        PositionCachePercentage = Math.Min(100, Math.Max(0, (int)(CacheReads / (double)MAXPOSITIONS * 100)));
                    }
                    LastCachedPositionIndex = LastInvalidIndex;
                }
                else
                {
                    //in diesem Fall sind alle Positionen im cache aktuell und valide
                    LastCachedPositionIndex = -1; // nachdem man alle indexe vergleichen wurde starte wieder beim ersten index.
                    CacheRAMContent();
                }
            }
        }
        /// <summary>
        /// Caches one RAM word per call, and only on the "BL" series. Any other series is marked
        /// complete at once, with index 255 and 100 percent. The index is raised before it is read,
        /// so index 255 is the last word read, and after that the method does nothing.
        /// </summary>
        private void CacheRAMContent()
        {
            if (CurrentController.Series != "BL")
            {
                LastCachedRAMIndex = 255;
                RAMCachePercentage = 100;
                return;
            }
            if (LastCachedRAMIndex < 255)
            {
                LastCachedRAMIndex++;
                // The value is read by first writing the index to the RAMIndex object and then
                // reading RAMRead, going by the order of the arguments to GetComObjectValue.
                RAMArea[LastCachedRAMIndex] = GetComObjectValue<uint>(ComObjectType.RAMIndex, LastCachedRAMIndex, ComObjectType.RAMRead);
                RAMCachePercentage = Math.Min(100, Math.Max(0, (int)(LastCachedRAMIndex / (double)MAXRAMCACHE * 100)));
            }
        }

        /// <summary>
        /// Builds the list of active errors from three 32-bit main words covering error groups
        /// 1–96. For each set bit it reads that group's sub-error bits, and each set sub-bit j
        /// becomes a code such as "05-03" plus its translated text. The list is replaced and
        /// ErrorsReported fires only when a code is new or the count changed. If all three words
        /// are zero, a non-empty list is cleared and reported.
        /// </summary>
        private void GetAllErrors()
        {

            int ErrorBits_1_32 = GetComObjectValue<int>(ComObjectType.ERRORS_MAIN_1_32);
            int ErrorBits_33_64 = GetComObjectValue<int>(ComObjectType.ERRORS_MAIN_33_64);
            int ErrorBits_65_96 = GetComObjectValue<int>(ComObjectType.ERRORS_MAIN_65_96);
            bool NewError = false;
            List<string> NewErrors = null;
            // The != 0 tests also count a word with bit 31 set, which is negative as an int, as
            // an error.
            if ((ErrorBits_1_32 != 0) || (ErrorBits_33_64 != 0) || (ErrorBits_65_96 != 0))
            {
                NewErrors = new List<string>();
                for (int i = 0; i < 32; i++)
                {
                    if (Bit.IsSet(ErrorBits_1_32, i))
                    {
                        // Bit i of the first word stands for group i+1, the second word for i+33
                        // and the third for i+65. The group number is written to the index object
                        // before the sub-error word is read.
                        int ErrorBits = GetComObjectValue<int>(ComObjectType.ERRORS_SUB_ERROR_INDEX, i + 1, ComObjectType.ERRORS_SUB_ERROR_0_9);
                        // A sub-error word of zero or less returns at once. CurrentErrorCodes is
                        // then left as it was and nothing is reported in this pass.
                        if (ErrorBits > 0)
                        {
                            for (int j = 0; j < MaxReadErrors; j++)
                            {
                                if (Bit.IsSet(ErrorBits, j))
                                {
                                    // The "00" format pads to two digits. Group 7 with sub-bit 3
                                    // gives "07-03", and its text is looked up under the key
                                    // "Error_07-03".
                                    string ErrorCode = (i + 1).ToString("00") + "-" + j.ToString("00");
                                    string ErrorItem = ErrorCode + " " + Translate("Error_" + ErrorCode);
                                    // A code that is not in the current list marks the result as
                                    // changed. The count comparison further down covers codes that
                                    // went away.
                                    if (!CurrentErrorCodes.Contains(ErrorItem))
                                        NewError = true;
                                    NewErrors.Add(ErrorItem);
                                }
                            }
                        }
                        else
                            return;//diese Schleife braucht wärend der Kommunikation mit dem Controller nicht mehr durchlaufen werden
                    }
                    if (Bit.IsSet(ErrorBits_33_64, i))
                    {
                        int ErrorBits = GetComObjectValue<int>(ComObjectType.ERRORS_SUB_ERROR_INDEX, i + 33, ComObjectType.ERRORS_SUB_ERROR_0_9);
                        if (ErrorBits > 0)
                        {
                            for (int j = 0; j < MaxReadErrors; j++)
                            {
                                if (Bit.IsSet(ErrorBits, j))
                                {
                                    string ErrorCode = (i + 33).ToString("00") + "-" + j.ToString("00");
                                    string ErrorItem = ErrorCode + " " + Translate("Error_" + ErrorCode);
                                    if (!CurrentErrorCodes.Contains(ErrorItem))
                                        NewError = true;
                                    NewErrors.Add(ErrorItem);
                                }
                            }
                        }
                        else
                            return;//diese Schleife braucht wärend der Kommunikation mit dem Controller nicht mehr durchlaufen werden
                    }
                    if (Bit.IsSet(ErrorBits_65_96, i))
                    {
                        int ErrorBits = GetComObjectValue<int>(ComObjectType.ERRORS_SUB_ERROR_INDEX, i + 65, ComObjectType.ERRORS_SUB_ERROR_0_9);
                        if (ErrorBits > 0)
                        {
                            for (int j = 0; j < MaxReadErrors; j++)
                            {
                                if (Bit.IsSet(ErrorBits, j))
                                {
                                    string ErrorCode = (i + 65).ToString("00") + "-" + j.ToString("00");
                                    string ErrorItem = ErrorCode + " " + Translate("Error_" + ErrorCode);
                                    if (!CurrentErrorCodes.Contains(ErrorItem))
                                        NewError = true;
                                    NewErrors.Add(ErrorItem);
                                }
                            }
                        }
                        else
                            return;//diese Schleife braucht wärend der Kommunikation mit dem Controller nicht mehr durchlaufen werden
                    }
                }
            }
            else
            {
                if (CurrentErrorCodes.Count > 0)
                {
                    CurrentErrorCodes = new List<string>();
                    ErrorsReported?.Invoke(this, CurrentErrorCodes);
                }
                return;//diese Schleife braucht wärend der Kommunikation mit dem Controller nicht mehr durchlaufen werden
            }
            //sobald ich alle Endschrittfehler geprüft habe, muss ich prüfen ob sich
            //Änderungen in der Fehlerliste ergeben haben
            if (NewError || CurrentErrorCodes.Count != NewErrors.Count)
            {
                CurrentErrorCodes = NewErrors;
                ErrorsReported?.Invoke(this, CurrentErrorCodes);
            }
        }

        /// <summary>
        /// Steps the torque setpoint during a forward or backward jog until the axis starts moving.
        /// The torque found is kept as Anfahrmoment. While AnfahrmomentTimer is above zero it only
        /// counts down. Whatever branch is taken, the current Drehmoment is written to both the
        /// torque setpoint and the start-torque object on every call.
        /// </summary>
        private void DoAnfahrmomentCalculation()
        {
            uint Statusword = GetComObjectValue<uint>(ComObjectType.STATUSWORD);
            double ActualSpeed = GetComObjectValue<double>(ComObjectType.SPEEDACTUAL);
            if (AnfahrmomentTimer > 0)
            {
                AnfahrmomentTimer--;
            }
            else
            {
                // Bit 12 of the status word being clear triggers Movement_AnfahrenStop. The search
                // below still runs in the same call.
                if ((Statusword & (1u << 12)) == 0)
                {
                    Movement_AnfahrenStop();
                }
                if (MovementMode == MovementMode.MoveForward)
                {
                    if (Anfahrmoment == 0) // Der Anfahrmoment wurde noch nicht gefunden
                    {
                        // A speed of at least 1 (at most -1 when going backwards) counts as
                        // movement. The torque applied at that moment becomes Anfahrmoment and the
                        // movement ends normally. SetMovementStatus then clears MovementActive, so
                        // Heartbeat stops calling this method.
                        if (ActualSpeed >= 1) // haben wir jetzt eine bewegung, dann übernehmen wir den Sollwert
                        {
                            Anfahrmoment = Drehmoment;
                            SetMovementStatus(MovementStatus.NORMALEND);
                        }
                        else
                        {
                            // The limit is checked before the step is added, so the torque can go
                            // past MaxAnfahrmoment by up to one step. With Max 20 and step 6 the
                            // values are 0, 6, 12, 18, 24, then no more.
                            if (Drehmoment < MaxAnfahrmoment)
                            {
                                Drehmoment += AnfahrmomentAccel;
                            }
                        }
                    }
                }
                else
                {
                    // The backward case mirrors the forward one: the torque goes negative and is
                    // limited at -MaxAnfahrmoment.
                    if (Anfahrmoment == 0) // Der Anfahrmoment wurde noch nicht gefunden
                    {
                        if (ActualSpeed <= -1) // haben wir jetzt eine bewegung, dann übernehmen wir den Sollwert
                        {
                            Anfahrmoment = Drehmoment;
                            SetMovementStatus(MovementStatus.NORMALEND);
                        }
                        else
                        {
                            if (Drehmoment > -MaxAnfahrmoment)
                            {
                                Drehmoment -= AnfahrmomentAccel;
                            }
                        }
                    }
                }
            }
            _ = WriteComObject(ComObjectType.DREHMOMENTSOLLWERT, Drehmoment);
            _ = WriteComObject(ComObjectType.ANFAHRMOMENT, Drehmoment);
        }

        #region Script Engine Calls
        /// <summary>
        /// These members pass straight through to ScriptEngine and return its results unchanged.
        /// </summary>
        public Dictionary<int, string> LoadScript(string rawScript)
        {
            return ScriptEngine.LoadScript(rawScript);
        }
        public bool StartScript()
        {
            return ScriptEngine.StartScript();
        }
        public void StopScript()
        {
            ScriptEngine.StopScript();
        }
        public string GetScript()
        {
            return ScriptEngine.GetScript();
        }
        public void SendScriptSignal(ScriptSignal signal)
        {
            ScriptEngine.SendScriptSignal(signal);
        }
        /// <summary>
        /// Forwards script signals to this core's ScriptSignal subscribers, with this core as the
        /// sender.
        /// </summary>
        private void ScriptEngine_ScriptSignal(ScriptEngine.ScriptEngine sender, ScriptSignal e)
        {
            ScriptSignal?.Invoke(this, e);
        }
        /// <summary>
        /// Forwards script log output to LogScriptOutput subscribers, with this core as the sender.
        /// </summary>
        private void ScriptEngine_LogMessage(ScriptEngine.ScriptEngine sender, LogMessageEventArgs e)
        {
            LogScriptOutput?.Invoke(this, e);
        }
        #endregion

        /// <summary>
        /// Translates through the shared TranslationEngine instance, using its current culture.
        /// </summary>
        private string Translate(string text)
        {
            return TranslationEngine.Engine.TranslateString(text);
        }
        private void SetSelectedLanguage(LanguageModel language)
        {
            TranslationEngine.Engine.SetCulture(language.Culture);
        }
        /// <summary>
        /// Picks the language in three steps. First the requested two-letter code, then the
        /// engine's current culture, then the language whose culture name is "en". Only the last
        /// step calls SetSelectedLanguage here. The first two only assign SelectedLanguage. An
        /// exception during the first lookup is ignored, and the method goes on to the culture
        /// fallback.
        /// </summary>
        private void InitializeSelectedLanguage(string SetLanguage)
        {
            LanguageModel langLanguage = null;
            try
            {
                langLanguage = Languages.FirstOrDefault(x => x.Culture.TwoLetterISOLanguageName == SetLanguage);
                if (langLanguage != null)
                {
                    SelectedLanguage = langLanguage;
                    return;
                }
            }
            catch (Exception cx)
            {
                // do nothing, do not crash the controller _core
            }
            langLanguage = Languages.FirstOrDefault(x => x.Culture.TwoLetterISOLanguageName == TranslationEngine.Engine.CurrentCulture.TwoLetterISOLanguageName);
            if (langLanguage != null)
            {
                SelectedLanguage = langLanguage;
                return;
            }
            SelectedLanguage = Languages.FirstOrDefault(x => x.Culture.Name == "en");
            SetSelectedLanguage(SelectedLanguage);
        }

        //Private Member functions
        private void SetMovementStatus(MovementStatus Status)
        {
            // STARTED turns MovementActive on. Each listed end state turns it off, logs the switch
            // and sets the mode to NormalStop. Any status that is not listed is only stored and
            // leaves MovementActive and the mode as they were.
            MovementStatus = Status;
            switch (Status)
            {
                case MovementStatus.STARTED:
                    MovementActive = true;
                    break;
                case MovementStatus.IDLE:
                case MovementStatus.NORMALEND:
                case MovementStatus.STOPPED:
                case MovementStatus.ERROR:
                case MovementStatus.OFFLINE:
                case MovementStatus.NOREFERENCE:
                case MovementStatus.NOENABLE:
                case MovementStatus.NOSWITCH:
                case MovementStatus.EXCEPTION:
                    MovementActive = false;
                    LogEvent("Switching Movement: " + MovementMode.ToString() + " -> " + MovementMode.NormalStop.ToString(), 0, LogType.Info);
                    MovementMode = MovementMode.NormalStop;
                    break;
            }
        }
        /// <summary>
        /// Filters by ServiceLoggingMode and then both writes the message to Log and raises
        /// LogMessage. Debug and Warn each need their own flag. Info needs both the Info and the
        /// Success flag. Error, Fatal and any other type are never filtered. A type outside the
        /// five known ones is written with a warning through the generic Log.LogEvent.
        /// </summary>
        internal void LogEvent(string _Message, int _ErrorCode = 0, LogType _EventType = LogType.Info, Exception ex = null)
        {
            switch (_EventType)
            {
                case LogType.Debug:
                    if (!ServiceLoggingMode.HasFlag(LoggingMode.Debug))
                        return;
                    break;
                case LogType.Info:
                    if (!ServiceLoggingMode.HasFlag(LoggingMode.Info) || !ServiceLoggingMode.HasFlag(LoggingMode.Success))
                        return;
                    break;
                case LogType.Warn:
                    if (!ServiceLoggingMode.HasFlag(LoggingMode.Warn))
                        return;
                    break;
            }


            switch (_EventType)
            {
                case LogType.Debug:
                    Log.DebugE(_Message, ex);
                    break;
                case LogType.Info:
                    Log.InfoE(_Message, ex);
                    break;
                case LogType.Warn:
                    Log.WarnE(_Message, ex);
                    break;
                case LogType.Error:
                    Log.ErrorE(_Message, ex);
                    break;
                case LogType.Fatal:
                    Log.FatalE(_Message, ex);
                    break;
                default:
                    Log.Warn("Unknown logtype used!");
                    Log.LogEvent(_Message, _EventType, ex);
                    break;
            }

            LogMessage?.Invoke(this, new LogMessageEventArgs()
            {
                Message = _Message,
                ErrorCode = _ErrorCode,
                EventType = _EventType,
                Exception = ex
            });
        }

        /// <summary>
        /// Creates a communication object and files it under its type. The register type is picked
        /// from the numeric range of the ID, checked from the top down with strict greater-than.
        /// 0xFF0001 and above is None, above 0x050000 Profibus, above 0x010000 CAN, everything else
        /// Controller. For example, 0x050000 itself gets CAN, and 0x010000 gets Controller.
        /// </summary>
        private void AddComObject(ComObjectType _ComObjectType, Type _InVariableType, Type _OutVariableType,
                 ComStatusFlags _Flags = 0, ComUnitType _OutUnitType = ComUnitType.NONE,
                 short _Index = 0, byte _SubIndex = 0, int _Value = 0, XMLCategory _Category = XMLCategory.NOCATEGORY, ComObjectType _PointerID = 0)
        {
            if ((int)_ComObjectType > 0xFF0000) // CC exklusive Objekten
                ComObjects.Add(_ComObjectType, new ComObject(this, (int)_ComObjectType, RegisterType.None, _InVariableType, _OutVariableType, _OutUnitType, _Flags, _Index, _SubIndex, _Value, _Category, _PointerID));
            else if ((int)_ComObjectType > 0x050000) // ProfiBus COB Objekten (ControlCenter + ProfiBus)
                ComObjects.Add(_ComObjectType, new ComObject(this, (int)_ComObjectType, RegisterType.Profibus, _InVariableType, _OutVariableType, _OutUnitType, _Flags, _Index, _SubIndex, _Value, _Category, _PointerID));
            else if ((int)_ComObjectType > 0x010000)
                ComObjects.Add(_ComObjectType, new ComObject(this, (int)_ComObjectType, RegisterType.CAN, _InVariableType, _OutVariableType, _OutUnitType, _Flags, _Index, _SubIndex, _Value, _Category, _PointerID));
            else // Controller exclusive objekte
                ComObjects.Add(_ComObjectType, new ComObject(this, (int)_ComObjectType, RegisterType.Controller, _InVariableType, _OutVariableType, _OutUnitType, _Flags, _Index, _SubIndex, _Value, _Category, _PointerID));
        }

        /// <summary>
        /// Turns reference flag bits into a reference method number, using the first matching
        /// group. 0x0001, 0x0002 and 0x0004 pick the group, 0x0040 chooses between its two
        /// variants, and 0x0020 selects the second value in each pair. For example, 0x0041 gives -1
        /// and 0x0061 gives -2. 0x0008 counts only when none of the first three bits is set. 0x0010
        /// is never tested, and no matching bit gives 0.
        /// </summary>
        private int GetReferenzMethode(int ReferenzFlags)
        {
            if (((ReferenzFlags & 0x0001) != 0) && ((ReferenzFlags & 0x0040) == 0)) // CW endschalter - ohne indeximpulsauswertung
            {

                if ((ReferenzFlags & 0x0020) == 0)    // mit fake positionsanzeige
                    return -17;
                else            // ohne fake positionsanzeige
                    return -18;
            }
            if (((ReferenzFlags & 0x0001) != 0) && ((ReferenzFlags & 0x0040) != 0)) // CW Endschalter - mit Indexpulsauswertung
            {

                if ((ReferenzFlags & 0x0020) == 0)   // mit fake positionsanzeige
                    return -1;
                else            // ohne fake positionsanzeige
                    return -2;
            }
            if (((ReferenzFlags & 0x0002) != 0) && ((ReferenzFlags & 0x0040) == 0)) // CCW Endschalter - ohne Indexpulsauswertung
            {

                if ((ReferenzFlags & 0x0020) == 0)   // mit fake positionsanzeige
                    return 17;
                else            // ohne fake positionsanzeige
                    return 18;
            }
            if (((ReferenzFlags & 0x0002) != 0) && ((ReferenzFlags & 0x0040) != 0)) // CCW Endschlater - mit Indexpulsauswertung
            {

                if ((ReferenzFlags & 0x0020) == 0)   // mit fake positionsanzeige
                    return 1;
                else            // ohne fake positionsanzeige
                    return 2;
            }
            if (((ReferenzFlags & 0x0004) != 0) && ((ReferenzFlags & 0x0040) == 0)) // Ref-Fahrt mit neg. Flanke
            {

                if ((ReferenzFlags & 0x0020) == 0)    // mit fake positionsanzeige
                    return 27;
                else            // ohne fake positionsanzeige
                    return 23;
            }
            if (((ReferenzFlags & 0x0004) != 0) && ((ReferenzFlags & 0x0040) != 0)) // Ref-Fahrt mit positiver Flanke
            {

                if ((ReferenzFlags & 0x0020) == 0)    // mit fake positionsanzeige
                    return 11;
                else            // ohne fake positionsanzeige
                    return 7;
            }
            if ((ReferenzFlags & 0x0008) != 0)    // Referenzfahrt ohne Endschalteranschluss an der BL(nur möglich, wenn der Indexpuls verwendet wird) 
                return 34;
            return 0;
        }

        /// <summary>
        /// Reverse of GetReferenzMethode. Every method gets either 0x0020 or 0x0010, so the result
        /// is never 0. For example, -1 gives 0x0001+0x0010+0x0040 = 0x0051, which
        /// GetReferenzMethode maps back to -1. 7 gives 0x0004+0x0020+0x0040 = 0x0064, which maps
        /// back to 7. Some values listed here, such as 8, 10, 12, 32 and 33, get flags that
        /// GetReferenzMethode maps to a different number.
        /// </summary>
        private int GetReferenzFlags(int method)
        {
            int ReferenceFlags = 0;

            if (method == -17 || method == -18 || method == -1 || method == -2)
                ReferenceFlags += 0x0001;
            if (method == +17 || method == +18 || method == +1 || method == +2)
                ReferenceFlags += 0x0002;
            if (method == 23 || method == 27 || method == -23 || method == -27 || method == 7 || method == 11 || method == 8 || method == 10 || method == 12 || method == 14)
                ReferenceFlags += 0x0004;
            if (method == 34)
                ReferenceFlags += 0x0008;
            if (method == 2 || method == 7 || method == 18 || method == 23 || method == -23 || method == 33 || method == -2 || method == -18)
                ReferenceFlags += 0x0020; //ohne fake position 
            else
                ReferenceFlags += 0x0010; // mit fake position
            if (method == -1 || method == -2 || method == 1 || method == 2 || method == 7 || method == 11 || method == 32 || method == 33)
                ReferenceFlags += 0x0040;
            return ReferenceFlags;

        }

        #region Private methods
        /// <summary>
        /// While this flag is set, the worker loop skips all polling and connecting, and only
        /// sleeps.
        /// </summary>
        private void PauseUpdating()
        {
            IsUpdatingInhibited = true;
        }
        /// <summary>
        /// Clears the flag first, then raises one change event for each object type collected in
        /// UpdateBacklog, and empties the backlog.
        /// </summary>
        private void ResumeUpdating()
        {
            IsUpdatingInhibited = false;
            foreach (ComObjectType ComObjectID in UpdateBacklog)
            {
                RaiseComObjectChangedEvent(ComObjectID);
            }
            UpdateBacklog.Clear();
        }


        /// <summary>
        /// Sets StopThread so the loop ends, disposes the port checker and disconnects. It then
        /// waits up to TRANSMISSION_TIMEOUT for the worker thread and calls Abort if the thread has
        /// not finished. Exceptions on the way are ignored, and IsDisposed is set anyway, so later
        /// calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (!IsDisposed)
            {
                try
                {
                    StopThread = true;
                    PortChecker?.Dispose();
                    Connection?.Disconnect();
                    PortChecker = null;
                    if (ParametrierThread != null)
                    {
                        if (!ParametrierThread.Join(TRANSMISSION_TIMEOUT))
                            ParametrierThread.Abort();
                        ParametrierThread = null;
                    }
                }
                catch (Exception cx)
                {
                }
                IsDisposed = true;
            }
        }

#nullable enable
        /// <summary>
        /// Runs the synchronous URL-based Connect through TaskConverter and returns its result
        /// code. ConfigureAwait(false) keeps the caller's context out of the continuation.
        /// </summary>
        public async Task<LogErrorCodes> ConnectAsync(String ConnectURL)
        {
          return await item.Shared.OS.TaskConverter.ToTaskAsync<LogErrorCodes>(() => { return Connect(ConnectURL); }).ConfigureAwait(false);
        }
        /// <summary>
        /// Parses the connection URL and routes by method. NONE returns ConnectionLastTryFailed
        /// without trying to connect. UDPRemote goes to ConnectRemote with the address, axis and
        /// credentials. Every other method goes to the parameter overload of Connect.
        /// </summary>
        public LogErrorCodes Connect(String ConnectURL)
        {
          ConnectionURL URL = ConnectionURL.Parse(ConnectURL);
          if (URL.ConnectMethod == ComDeviceType.NONE)
            return LogErrorCodes.ConnectionLastTryFailed;
          if (URL.ConnectMethod == ComDeviceType.UDPRemote)
            return ConnectRemote(URL.IP, URL.Port, URL.AxisID, URL.UserName, URL.UserPass, URL.Token);
          return Connect(URL.ConnectMethod, URL.IP, URL.Port, URL.COMPort, URL.USBIndex);
        }
        /// <summary>
        /// Same async wrapper around the parameter overload of Connect. The defaults ask for
        /// automatic device and COM port selection, and USB index 0.
        /// </summary>
        public async Task<LogErrorCodes> ConnectAsync(ComDeviceType ConnectMethod = ComDeviceType.AUTO, string UDP_IPAddress = "192.168.0.82", int UDP_Port = 8802, string COMPort = "AUTO", int USBIndex = 0)
        {
          return await item.Shared.OS.TaskConverter.ToTaskAsync<LogErrorCodes>(() => { return Connect(ConnectMethod, UDP_IPAddress, UDP_Port, COMPort, USBIndex); }).ConfigureAwait(false);
        }
#nullable restore
        #endregion

    }
}
