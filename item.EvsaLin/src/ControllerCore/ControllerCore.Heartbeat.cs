/*
 * Runs the controller's background polling loop and the connect and disconnect sequence around it.
 * Connect stores the target, starts the worker thread if needed, sets ComStatus to TRYCONNECTION
 * and polls until Heartbeat on that thread changes the status or 5 seconds pass. While connected,
 * Heartbeat interleaves subscribed-object reads, always-read objects, error and movement handling
 * and idle caching, each on its own jittered timer. OnStartConnection and OnStopConnection share
 * CurrentController, LastConnectedControllerSerial and ConnectionAttempts with that loop. The file
 * also holds script passthroughs, language selection, log filtering and reference-flag mapping.
 */
using item.Compression;
using item.ControllerCore.ScriptEngine;
using item.Logger;
using item.Shared;
using item.Translation;
using item.Tuning;
using itemProductsList;
using SimpleTcp;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace item.ControllerCore
{
  public sealed partial class ControllerCore : IControllerCore, IDisposable
  {
      #region Thread

      /// <summary>
      /// Worker-thread body, started by ReStartThread and ended when StopThread becomes true. Each
      /// pass sleeps 1 ms, so a pass with nothing due costs little. Connected passes run whichever
      /// timers are due. Disconnected passes only try to connect while ComStatus is TRYCONNECTION.
      /// Each due timer stores now plus a random delay as its last-run time, so runs spread out
      /// instead of meeting in the same pass.
      /// </summary>
      private void Heartbeat()
      {
          // One-time setup happens on the worker thread before the first pass, not in Connect.
          if (!InitCompleted)
              InitializeControllerCore();

          while (StopThread == false)
          {
              Thread.Sleep(1);

              // PauseUpdating sets this flag so the loop stays off the objects while
              // OnStopConnection resets them; 9 more ms of sleep makes such waits cost about 10 ms
              // a pass.
              if (IsUpdatingInhibited)
              {
                  Thread.Sleep(9);
                  continue;
              }

              if (IsConnected)
              {
                  // Stays true only if no timed job ran in this pass; idle caching is then
                  // allowed.
                  bool DoWork = true;

                  if ((((DateTime.UtcNow - LastSubscriptionUpdate).TotalMilliseconds >= SubscriptionInterval)))
                  {
                      // rand.Next(n) yields 0 to n-1. With SubscriptionInterval 100 the stored
                      // time is now plus 0 to 24 ms, so the next read falls 100 to 124 ms later.
                      LastSubscriptionUpdate = DateTime.UtcNow + TimeSpan.FromMilliseconds(rand.Next((int)(0.25 * SubscriptionInterval)));

                      // The queue is only read under SubscriptionLocker, and it is checked for
                      // entries before UpdateNextVolatileComObjectFromController indexes into it.
                      lock (SubscriptionLocker)
                      {
                          if (SubscribedComObjectQueue.Count > 0)
                          {
                              UpdateNextVolatileComObjectFromController();
                              // DoWork is cleared only when the queue had entries; an empty queue
                              // still lets idle work run.
                              DoWork = false;
                          }
                      }
                  }

                  if ((((DateTime.UtcNow - LastAlwaysReadUpdate).TotalMilliseconds >= AlwaysReadInterval)))
                  {
                      DoWork = false;
                      LastAlwaysReadUpdate = DateTime.UtcNow + TimeSpan.FromMilliseconds(rand.Next((int)(0.25 * AlwaysReadInterval)));
                      UpdateAlwaysReadObjects();

                      // Telegram data is read at the always-read pace, and only after the
                      // subscribed-to flag is set.
                      if (SubscribedToTelegram)
                          ReadTelegramData();
                  }

                  if ((((DateTime.UtcNow - LastUpdateMovement).TotalMilliseconds >= UpdateMovementInterval)))
                  {
                      DoWork = false;
                      // The jitter here is a fixed 0 to 5 ms, not a share of the interval.
                      LastUpdateMovement = DateTime.UtcNow + TimeSpan.FromMilliseconds(rand.Next((int)(6)));
                      GetAllErrors();

                      // Torque stepping runs only while a movement is active and more than 50 ms
                      // have passed since LastMovementSwitch; errors are read on every movement
                      // tick regardless.
                      if (MovementActive && (DateTime.UtcNow - LastMovementSwitch).TotalMilliseconds > 50)
                      {
                          if ((MovementMode == MovementMode.MoveForward) || (MovementMode == MovementMode.MoveBackwards))
                              DoAnfahrmomentCalculation();
                      }
                  }

                  if (DoWork)
                  {
                      if ((((DateTime.UtcNow - LastIdleWork).TotalMilliseconds >= IdleWorkInterval)))
                      {
                          LastIdleWork = DateTime.UtcNow + TimeSpan.FromMilliseconds(rand.Next((int)(0.25 * IdleWorkInterval)));
                          DoIdleWork();
                      }
                  }
              }
              else
              {
                  if (ComStatus == ComStatus.TRYCONNECTION)
                  {
                      double elapsedTime = (((TimeSpan)(DateTime.UtcNow - LastUpdateConnection)).TotalMilliseconds);

                      // A zero or negative UpdateConnectionInterval means no attempt is ever made,
                      // and the status stays TRYCONNECTION.
                      if (UpdateConnectionInterval > 0 && elapsedTime >= UpdateConnectionInterval)
                      {
                          LastUpdateConnection = DateTime.UtcNow;
                          ConnectionAttempts++;

                          try
                          {
                              ComDeviceType ConMethod = ComDeviceType.NONE;
                              // Connect reports which device type it reached, or NONE. The result
                              // is stored back so that a request for AUTO becomes the concrete
                              // type that answered.
                              if ((ConMethod = Connection.Connect(ConnectInfo.ConnectMethod)) != ComDeviceType.NONE)
                              {
                                  // A connection counts only if the product list has an entry for
                                  // this controller type that is not marked unsupported. Otherwise
                                  // the link is closed at once.
                                  if (itemProducts.ControllerList.Any(x => x.ArsType == ControllerType && x.IsNotSupported == false) == true)
                                  {
                                      ConnectInfo.ConnectMethod = ConMethod;
                                      LogEvent("Connection established", 0, LogType.Info);
                                      ComStatus = ComStatus.CONNECTED;
                                      OnStartConnection();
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
                                  LogEvent("Connection attempt #" + ConnectionAttempts.ToString() + " failed", 41, LogType.Warning);

                                  // After the third failed attempt, whether from a NONE result or
                                  // an exception, the core goes offline. ConnectionAttempts is
                                  // reset by Connect and by OnStopConnection.
                                  if (ConnectionAttempts >= 3)
                                  {
                                      ComStatus = ComStatus.OFFLINE;
                                      OnStopConnection(true);
                                      LogEvent("Maximum attempts reached, going offline", 42, LogType.Error);
                                  }
                              }
                          }
                          catch (Exception ex)
                          {
                              LogEvent("Connection attempt #" + ConnectionAttempts.ToString() + " failed", 41, LogType.Warning, ex);

                              if (ConnectionAttempts >= 3)
                              {
                                  ComStatus = ComStatus.OFFLINE;
                                  OnStopConnection(true);
                                  LogEvent("Maximum attempts reached, going offline", 42, LogType.Error, ex);
                              }
                          }
                      }
                  }
              }
          }
      }

      /// <summary>
      /// Called from Heartbeat when InitCompleted is false. It subscribes STATUSWORD at 250 ms
      /// without history.
      /// </summary>
      private void InitializeControllerCore()
      {
          CheckObjects();
          Subscribe(new SubscriptionRequest() { ComObject = ComObjectType.STATUSWORD, IntervalInMS = 250, SendHistory = false });
          InitCompleted = true;
      }

      /// <summary>
      /// StopThread is cleared first so that a thread still running keeps looping instead of
      /// exiting. A new thread is created only when there is none or the old one is stopped,
      /// aborted, or has a stop or abort pending.
      /// </summary>
      private void ReStartThread()
      {
          StopThread = false;

          if (ParametrierThread != null && ((ParametrierThread.ThreadState != System.Threading.ThreadState.Stopped) && (ParametrierThread.ThreadState != System.Threading.ThreadState.Aborted) && (ParametrierThread.ThreadState != System.Threading.ThreadState.AbortRequested) && (ParametrierThread.ThreadState != System.Threading.ThreadState.StopRequested)))
              return;

          ParametrierThread = new Thread(Heartbeat) { Name = "ParametrierController" };
          ParametrierThread.Start();
      }

      /// <summary>
      /// Runs on the worker thread once a supported controller answers. It reads the serial number
      /// first; a controller that differs from the last nonzero serial ends the connection. It then
      /// forces defaults, resolves CurrentController from the product list or a placeholder
      /// "Unknown" entry, loads or checks objects, and raises Connected and ControllerChanged.
      /// </summary>
      private void OnStartConnection(bool ForceDefaults = true)
      {
          //get serial number
          ReadComObjectFromController_Internal(ComObjectType.SERIALNUMBER);

          if (LastConnectedControllerSerial != 0 && LastConnectedControllerSerial != SerialNumber)
          {
              OnStopConnection(true); //radikal
              return;
          }

          CurrentController = new ControllerData();

          if (ForceDefaults)
          {
              ForceTranslationalMode();
              ForceDefaultBluetoothMode();

              // The single | evaluates both Force calls even when the first returns true. SaveData
              // is sent once if either call changed something.
              if (ForceNoPositioningWithoutReference() | ForceAngleEncoderLoadAndSaveMasks())
                  SendDeviceCommandToController(IlmuCmd.SaveData);
          }

          // For RS232 the connection is set to the baud rate the serial port is currently using.
          if (ConnectInfo.ConnectMethod == ComDeviceType.RS232)
              Connection.SetBaudrate(Connection.SerialConnection._serialPort.BaudRate);

          CurrentController = itemProducts.ControllerList.Find(x => x.ArsType == this.ControllerType);

          if (CurrentController != null)
          {
              CurrentController.SoftwareVersion = ControllerSoftwareVersion;
              CurrentController.HWConfig = ControllerHardware;
          }
          else
              CurrentController = new ControllerData() { SoftwareVersion = ControllerSoftwareVersion, Name = "Unknown", ArsType = ControllerType, HWConfig = ControllerHardware };

          InitializeComObjectsFromControllersProductNumbers();

          if (ServiceLoadAllComObjects)
              LoadAllComObjectsFromController(false);
          else
              CheckObjects();

          Connected?.Invoke(this);
          // The serial is recorded only after a successful start. OnStopConnection resets it to 0,
          // which turns the mismatch check off for the next controller.
          LastConnectedControllerSerial = SerialNumber;
          ControllerChanged?.Invoke(this, this.CurrentController);
      }

      /// <summary>
      /// Resets controller state and every object's flags and value while updating is paused, then
      /// resumes. With Permanently true it also disconnects, clears the connect method, sets
      /// OFFLINE and raises Disconnected. With false the link stays up.
      /// </summary>
      private void OnStopConnection(bool Permanently)
      {
          CurrentController = new ControllerData();
          LastConnectedControllerSerial = 0;
          ConnectionAttempts = 0;
          PauseUpdating();

          //Objects releasen
          foreach (var Object in this.ComObjects.Values)
          {
              Object.ClearFlag(ComStatusFlags.VALID);
              Object.ClearFlag(ComStatusFlags.HASVALUE);
              Object.ClearValue();
              RaiseComObjectChangedEvent(Object);
          }

          ClearPositionData();

          // ResumeUpdating also raises change events for every type queued in UpdateBacklog.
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
      /// Round-robin reader for subscriptions. It starts at NextUpdatedSubscribedComObject, wraps
      /// at the end, and reads the first entry whose IntervalInMS has passed. At most one object is
      /// read per call.
      /// </summary>
      private void UpdateNextVolatileComObjectFromController()
      {
          if (IsConnected)
          {
              int i = 0;
              ComObjectType type;
              SubscriptionRequest request;
              while (true)
              {
                  if (NextUpdatedSubscribedComObject >= SubscribedComObjectQueue.Count)
                      NextUpdatedSubscribedComObject = 0;

                  type = SubscribedComObjectQueue[NextUpdatedSubscribedComObject];
                  request = SubscribedComObjects[type];
                  NextUpdatedSubscribedComObject += 1;
                  i += 1;

                  if ((DateTime.UtcNow - request.LastUpdated).TotalMilliseconds > request.IntervalInMS)
                      break;

                  // i counts checked entries. With 3 queued entries and none due, checks run at i
                  // = 1, 2, 3 and 4, so the first entry is checked twice before the method returns
                  // without reading.
                  if (i > SubscribedComObjectQueue.Count)
                      return;
              }

              // The timestamp is set before the read, so a failed read still waits a full interval
              // before its next try.
              request.LastUpdated = DateTime.UtcNow;

              try
              {
                  // VALID is cleared before the read; a read that fails or throws leaves the
                  // object marked not valid.
                  request.ComObjectPtr.ClearFlag(ComStatusFlags.VALID);

                  if (ReadComObjectFromController_Internal(request.ComObjectPtr.ID) != null)
                  {
                      if (request.SendHistory)
                      {
                          // GetValue is given -1 as its argument. The history is trimmed to the
                          // newest 20 points, and the handler receives a new list copy, not the
                          // queue itself.
                          request.History.Enqueue(new SubscriptionDataPoint(){ ComObject = request.ComObject, Time = DateTime.UtcNow, Value = request.ComObjectPtr.GetValue<double>(-1) });
                          while (request.History.Count > 20) request.History.Dequeue();
                          DataHistoryChanged?.Invoke(this, request.History.ToList());
                      }
                  }
              }
              catch (Exception)
              { }
          }
      }

      /// <summary>
      /// Read on every AlwaysReadInterval tick of Heartbeat, in this fixed order.
      /// </summary>
      private void UpdateAlwaysReadObjects()
      {
          ReadComObjectFromController_Internal(ComObjectType.POSACTUAL);
          ReadComObjectFromController_Internal(ComObjectType.DIGITALINPUTS);
          ReadComObjectFromController_Internal(ComObjectType.DIGITALOUTPUTS);
      }

      /// <summary>
      /// Reads at most one position per call. The scan starts after the last cached index and looks
      /// only at positions last fully read at least half the cache validity ago; with
      /// CacheValidIntervalInMins 10 that means 5 minutes. A valid outdated position wins and stops
      /// the scan. Otherwise the first invalid one found is read. When neither exists, the index
      /// goes back to -1 and one RAM cache step runs.
      /// </summary>
      private void DoIdleWork()
      {
          //CACHE POSITIONS FIRST
          int InvalidPosition = -1;
          int OutdatedPosition = -1;

          for (int i = LastCachedPositionIndex + 1; i < MAXPOSITIONS; i++)
          {
              PositionInfo pos = GetCachedPosition(i);
              double elapsed = (DateTime.UtcNow - pos.LastReadCompletely).TotalMinutes;

              if (elapsed >= CacheValidIntervalInMins * 0.5)
              {
                  if (!IsPositionValid(i))
                  {
                      if (InvalidPosition == -1)
                          InvalidPosition = i;
                  }
                  else
                  {
                      OutdatedPosition = i;
                      break;
                  }
              }
          }

          if (OutdatedPosition >= 0)
          {
              // The read result is published through PositionChanged at once.
              var pos = GetPositionFromController(OutdatedPosition);
              PositionChanged?.Invoke(this, pos);

              if (CacheReads < MAXPOSITIONS)
              {
                  CacheReads++;
                  PositionCachePercentage = Math.Min(100, Math.Max(0, (int)(((double)CacheReads / 268d) * 100)));
              }

              // The next call resumes after this index, so positions are visited in ascending
              // order until the scan finds nothing and restarts from 0.
              LastCachedPositionIndex = OutdatedPosition;
              return;
          }

          if (InvalidPosition >= 0)
          {
              var pos = GetPositionFromController(InvalidPosition);
              PositionChanged?.Invoke(this, pos);

              if (CacheReads < MAXPOSITIONS)
              {
                  CacheReads++;
                  PositionCachePercentage = Math.Min(100, Math.Max(0, (int)(((double)CacheReads / 268d) * 100)));
              }

              LastCachedPositionIndex = InvalidPosition;
              return;
          }

          // -1 makes the next scan start at position 0.
          LastCachedPositionIndex = -1;

          //CACHE RAM IF NEW HARDWARE
          CacheRAMContent();
      }

      /// <summary>
      /// Caches one RAM word per call, and only for controllers whose Series is "BL". For other
      /// series the cache is marked complete with index 255 and 100 percent.
      /// </summary>
      private void CacheRAMContent()
      {
          if (this.CurrentController.Series != "BL")
          {
              LastCachedRAMIndex = 255;
              RAMCachePercentage = 100;
              return;
          }

          if (LastCachedRAMIndex < 255)
          {
              // The index is increased before the read, so an index of 127 reads entry 128 and
              // reports 128 / 256 = 50 percent.
              LastCachedRAMIndex += 1;

              RAMArea[LastCachedRAMIndex] = this.GetComObjectValue<uint>(ComObjectType.RAMIndex, LastCachedRAMIndex, ComObjectType.RAMRead);
              RAMCachePercentage = Math.Min(100, Math.Max(0, (int)(((double)LastCachedRAMIndex / (double)(256)) * 100)));
          }
      }

      /// <summary>
      /// Reads three main error words of 32 bits each. For every set bit it reads a sub-error word
      /// through an index object and builds codes as "MM-SS". For example, bit 4 of the second word
      /// with sub bit 2 gives main error 4 + 33 = 37 and the code "37-02". The list is translated
      /// and replaces CurrentErrorCodes only when a code is new or the count changed.
      /// </summary>
      private void GetAllErrors()
      {
          var mainErrors1 = GetComObjectValue<int>(ComObjectType.ERRORS_MAIN_1_32);
          var mainErrors2 = GetComObjectValue<int>(ComObjectType.ERRORS_MAIN_33_64);
          var mainErrors3 = GetComObjectValue<int>(ComObjectType.ERRORS_MAIN_65_96);

          bool hasNewError = false;
          List<string> errors = null;

          if (mainErrors1 != 0 || mainErrors2 != 0 || mainErrors3 != 0)
          {
              errors = new List<string>();

              // The three words are handled bit by bit in one loop, so the list order is by bit,
              // then by word: errors 01, 33, 65, then 02, 34, 66, and so on.
              for (int i = 0; i < 32; i++)
              {
                  if (Shared.Bit.IsSet(mainErrors1, i))
                  {
                      int subErrors = GetComObjectValue<int>(ComObjectType.ERRORS_SUB_ERROR_INDEX, i + 1, ComObjectType.ERRORS_SUB_ERROR_0_9);
                      if (subErrors > 0)
                      {
                          for (int e = 0; e < MaxReadErrors; e++)
                          {
                              if (Shared.Bit.IsSet(subErrors, e))
                              {
                                  string ErrorCode = (i + 1).ToString("00") + "-" + e.ToString("00");
                                  // The translation key is "Error_" plus the code, for example
                                  // "Error_37-02". The stored entry is the code followed by its
                                  // translated text.
                                  string ErrorCodeDesc = ErrorCode + " " + Translate("Error_" + ErrorCode);
                                  if (!CurrentErrorCodes.Contains(ErrorCodeDesc))
                                      hasNewError = true;
                                  errors.Add(ErrorCodeDesc);
                              }
                          }
                      }
                      else
                          return;
                  }

                  if (Shared.Bit.IsSet(mainErrors2, i))
                  {
                      int subErrors = GetComObjectValue<int>(ComObjectType.ERRORS_SUB_ERROR_INDEX, i + 33, ComObjectType.ERRORS_SUB_ERROR_0_9);
                      if (subErrors > 0)
                      {
                          for (int e = 0; e < MaxReadErrors; e++)
                          {
                              if (Shared.Bit.IsSet(subErrors, e))
                              {
                                  string ErrorCode = (i + 33).ToString("00") + "-" + e.ToString("00");
                                  string ErrorCodeDesc = ErrorCode + " " + Translate("Error_" + ErrorCode);
                                  if (!CurrentErrorCodes.Contains(ErrorCodeDesc))
                                      hasNewError = true;
                                  errors.Add(ErrorCodeDesc);
                              }
                          }
                      }
                      else
                          return;
                  }

                  if (Shared.Bit.IsSet(mainErrors3, i))
                  {
                      int subErrors = GetComObjectValue<int>(ComObjectType.ERRORS_SUB_ERROR_INDEX, i + 65, ComObjectType.ERRORS_SUB_ERROR_0_9);
                      if (subErrors > 0)
                      {
                          for (int e = 0; e < MaxReadErrors; e++)
                          {
                              if (Shared.Bit.IsSet(subErrors, e))
                              {
                                  string ErrorCode = (i + 65).ToString("00") + "-" + e.ToString("00");
                                  string ErrorCodeDesc = ErrorCode + " " + Translate("Error_" + ErrorCode);
                                  if (!CurrentErrorCodes.Contains(ErrorCodeDesc))
                                      hasNewError = true;
                                  errors.Add(ErrorCodeDesc);
                              }
                          }
                      }
                      else
                          return;
                  }
              }
          }
          else
          {
              // With all main words zero, the event fires only if errors were reported before. It
              // passes a fresh empty list.
              if (CurrentErrorCodes.Count > 0)
              {
                  CurrentErrorCodes = new List<string>();
                  ErrorsReported?.Invoke(this, CurrentErrorCodes);
              }
              return;
          }

          // A change of count alone also triggers the event, which covers codes that cleared while
          // the rest stayed the same.
          if (hasNewError || CurrentErrorCodes.Count != errors.Count)
          {
              CurrentErrorCodes = errors;
              ErrorsReported?.Invoke(this, CurrentErrorCodes);
          }
      }

      /// <summary>
      /// Runs on movement ticks for forward or backward moves only. It counts AnfahrmomentTimer
      /// down to zero, then steps Drehmoment by AnfahrmomentAccel each tick until the measured
      /// speed reaches 1 (forward) or -1 (backward). At that point the value is stored in
      /// Anfahrmoment and the move ends with NORMALEND. For example, starting at 0 with accel 5 and
      /// max 20, the value goes 5, 10, 15, 20 and then holds.
      /// </summary>
      private void DoAnfahrmomentCalculation()
      {
          uint statusWord = GetComObjectValue<uint>(ComObjectType.STATUSWORD);
          double speed = GetComObjectValue<double>(ComObjectType.SPEEDACTUAL);

          if (AnfahrmomentTimer > 0)
              AnfahrmomentTimer--;
          else
          {
              //Post Reset

              if ((statusWord & 4096u) == 0)
                  Movement_AnfahrenStop();

              // Bit 12 of the status word (mask 4096) being clear calls Movement_AnfahrenStop
              // before the mode is checked.
              if (MovementMode == MovementMode.MoveForward)
              {
                  // Stepping happens only while Anfahrmoment is 0, so once a value has been
                  // captured later ticks keep the current Drehmoment.
                  if (Anfahrmoment == 0)
                  {
                      if (speed >= 1) //anfahren okay
                      {
                          Anfahrmoment = Drehmoment;
                          SetMovementStatus(MovementStatus.NORMALEND);
                      }
                      else
                      {
                          if (Drehmoment < MaxAnfahrmoment)
                              Drehmoment += AnfahrmomentAccel;
                      }
                  }
              }
              else
              {
                  if (Anfahrmoment == 0)
                  {
                      if (speed <= -1) //anfahren okay
                      {
                          Anfahrmoment = Drehmoment;
                          SetMovementStatus(MovementStatus.NORMALEND);
                      }
                      else
                      {
                          if (Drehmoment > -MaxAnfahrmoment)
                              Drehmoment -= AnfahrmomentAccel;
                      }
                  }
              }
          }

          // Both objects are written on every call, including the ticks when the timer is still
          // counting down.
          WriteComObject(ComObjectType.DREHMOMENTSOLLWERT, Drehmoment);
          WriteComObject(ComObjectType.ANFAHRMOMENT, Drehmoment);
      }
      #endregion

      #region Script

      /// <summary>
      /// Update Script in Modul, return Linenumbers in case of errors
      /// </summary>
      public Dictionary<int, string> LoadScript(string rawScript)
      {
          // Forwards to the script engine, which returns a map from line number to error text.
          return ScriptEngine.LoadScript(rawScript);
      }

      /// <summary>
      /// Start running script on controller
      /// </summary>
      public bool StartScript()
      {
          return ScriptEngine.StartScript();
      }

      /// <summary>
      /// Request that the script should stop running gracefully
      /// </summary>
      public void StopScript()
      {
          ScriptEngine.StopScript();
      }

      /// <summary>
      /// Returns current script from controller
      /// </summary>
      public string GetScript()
      {
          return ScriptEngine.GetScript();
      }

      /// <summary>
      /// Passes the signal to the script engine unchanged.
      /// </summary>
      public void SendScriptSignal(ScriptSignal signal)
      {
          ScriptEngine.SendScriptSignal(signal);
      }

      /// <summary>
      /// Relays the engine's signal event to this core's ScriptSignal subscribers, with this core
      /// as sender.
      /// </summary>
      private void ScriptEngine_ScriptSignal(ScriptEngine.ScriptEngine sender, ScriptSignal e)
      {
          ScriptSignal?.Invoke(this, e);
      }

      /// <summary>
      /// Relays script log output to LogScriptOutput with this core as sender.
      /// </summary>
      private void ScriptEngine_LogMessage(ScriptEngine.ScriptEngine sender, LogMessageEventArgs e)
      {
          LogScriptOutput?.Invoke(this, e);
      }
      #endregion

      /// <summary>
      /// Error texts in GetAllErrors are looked up through this method.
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
      /// Picks a language in three steps: first the requested two-letter code, then the translation
      /// engine's current culture, then the entry whose culture name is "en". Exceptions from the
      /// first lookup are swallowed so the fallbacks still run. Only the last fallback calls
      /// SetSelectedLanguage directly here.
      /// </summary>
      private void InitializeSelectedLanguage(string SetLanguage)
      {
          //default
          LanguageModel language = null;
          try
          {
              language = Languages.FirstOrDefault(x => x.Culture.TwoLetterISOLanguageName == SetLanguage);
              if (language != null)
              {
                  SelectedLanguage = language;
                  return;
              }
          }
          catch (Exception)
          { }

          language = Languages.FirstOrDefault(x => x.Culture.TwoLetterISOLanguageName == TranslationEngine.Engine.CurrentCulture.TwoLetterISOLanguageName);
          if (language != null)
          {
              SelectedLanguage = language;
              return;
          }

          SelectedLanguage = Languages.FirstOrDefault(x => x.Culture.Name == "en");
          SetSelectedLanguage(SelectedLanguage);
      }

      /// <summary>
      /// STARTED marks a movement as active. Each listed end or failure status clears it, logs the
      /// switch and sets the mode to NormalStop. Any other status is only stored.
      /// </summary>
      private void SetMovementStatus(MovementStatus Status)
      {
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
                  LogEvent($"Switching Movement: {MovementMode.ToString()} -> {MovementMode.NormalStop.ToString()}", 0, LogType.Info);
                  MovementMode = MovementMode.NormalStop;
                  break;
          }
      }

      #region Logg

      /// <summary>
      /// Debug, Info, Success and Warning entries are dropped unless the matching
      /// ServiceLoggingMode flag is set. Any other type, such as Error, is always written to the
      /// log and raised through LogMessage.
      /// </summary>
      internal void LogEvent(string _Message, int _ErrorCode = 0, LogType _EventType = LogType.Info, Exception ex = null)
      {
          switch (_EventType)
          {
              case LogType.Debug:
                  if (ServiceLoggingMode.HasFlag(LoggingMode.Debug) == false)
                      return;
                  break;

              case LogType.Info:
                  if (ServiceLoggingMode.HasFlag(LoggingMode.Info) == false)
                      return;
                  break;

              case LogType.Success:
                  if (ServiceLoggingMode.HasFlag(LoggingMode.Success) == false)
                      return;
                  break;

              case LogType.Warning:
                  if (ServiceLoggingMode.HasFlag(LoggingMode.Warn) == false)
                      return;
                  break;
          }

        Log.LogEvent(_Message, _EventType, ex);
        LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = _Message, ErrorCode = _ErrorCode, EventType = _EventType, Exception = ex });
      }
      #endregion

      #region ComObjectStuff
      /// <summary>
      /// The register type is chosen by the numeric ID: above 0xFF0000 gives None, above 0x50000
      /// gives Profibus, above 0x10000 gives CAN, and anything else gives Controller. The limits
      /// are exclusive, so an ID of exactly 0x50000 is CAN. Dictionary.Add throws if the type is
      /// already registered.
      /// </summary>
      private void AddComObject(ComObjectType _ComObjectType, Type _InVariableType, Type _OutVariableType,
                              ComStatusFlags _Flags = 0, ComUnitType _OutUnitType = ComUnitType.NONE,
                              short _Index = 0, byte _SubIndex = 0, int _Value = 0,
                              XMLCategory _Category = XMLCategory.NOCATEGORY, ComObjectType _PointerID = 0)
      {
          if (((int)_ComObjectType) > 0xFF0000)
              ComObjects.Add(_ComObjectType, new ComObject(this, (int)_ComObjectType, RegisterType.None, _InVariableType, _OutVariableType, 
                                                            _OutUnitType, _Flags, _Index, _SubIndex, _Value, _Category, _PointerID));

          else if (((int)_ComObjectType) > 0x50000)
              ComObjects.Add(_ComObjectType, new ComObject(this, (int)_ComObjectType, RegisterType.Profibus, _InVariableType, _OutVariableType, 
                                                            _OutUnitType, _Flags, _Index, _SubIndex, _Value, _Category, _PointerID));

          else if (((int)_ComObjectType) > 0x10000)
              ComObjects.Add(_ComObjectType, new ComObject(this, (int)_ComObjectType, RegisterType.CAN, _InVariableType, _OutVariableType,
                                                            _OutUnitType, _Flags, _Index, _SubIndex, _Value, _Category, _PointerID));

          else
              ComObjects.Add(_ComObjectType, new ComObject(this, (int)_ComObjectType, RegisterType.Controller, _InVariableType, _OutVariableType,
                                                            _OutUnitType, _Flags, _Index, _SubIndex, _Value, _Category, _PointerID));
      }

      /// <summary>
      /// Maps flag bits to a method number. Bit 1 is checked first, then bit 2, bit 4 and bit 8,
      /// and the first set bit decides. For bits 1, 2 and 4, bit 64 and bit 32 choose among four
      /// results. For example, flags 33 (1 and 32) return -18, and flags 0 return 0.
      /// </summary>
      private int GetReferenzMethode(int ReferenzFlags)
      {
          //LinksDrehend
          if ((ReferenzFlags & 1) != 0 && (ReferenzFlags & 64) == 0)
          {
              if ((ReferenzFlags & 32) == 0)
                  return -17;
              else
                  return -18;
          }
          else if ((ReferenzFlags & 1) != 0 && (ReferenzFlags & 64) != 0)
          {
              if ((ReferenzFlags & 32) == 0)
                  return -1;
              else
                  return -2;
          }

          //RechtsDrehend
          else if ((ReferenzFlags & 2) != 0 && (ReferenzFlags & 64) == 0)
          {
              if ((ReferenzFlags & 32) == 0)
                  return 17;
              else
                  return 18;
          }
          else if ((ReferenzFlags & 2) != 0 && (ReferenzFlags & 64) != 0)
          {
              if ((ReferenzFlags & 32) == 0)
                  return 1;
              else
                  return 2;
          }

          //Grenzanschlag
          else if ((ReferenzFlags & 4) != 0 && (ReferenzFlags & 64) == 0)
          {
              if ((ReferenzFlags & 32) == 0)
                  return 27;
              else
                  return 23;
          }
          else if ((ReferenzFlags & 4) != 0 && (ReferenzFlags & 64) != 0)
          {
              if ((ReferenzFlags & 32) == 0)
                  return 11;
              else
                  return 7;
          }
          else if ((ReferenzFlags & 8) != 0)
              return 34;
          else
              return 0;
      }

      /// <summary>
      /// Builds flags from a method number. Bit 16 is added whenever bit 32 is not. For example,
      /// method 17 gives 2 | 16 = 18, and GetReferenzMethode(18) returns 17 again. Method -18 gives
      /// 1 | 32 = 33.
      /// </summary>
      private int GetReferenzFlags(int method)
      {
          int referenzMethod = 0;

          if (method == -17 ||
              method == -18 ||
              method == -1 ||
              method == -2)
              referenzMethod |= 1;

          if (method == 17 ||
              method == 18 ||
              method == 1 ||
              method == 2)
              referenzMethod |= 2;

          if (method == 23 ||
              method == 27 ||
              method == -23 ||
              method == -27 ||
              method == 7 ||
              method == 11 ||
              method == 8 ||
              method == MaxReadErrors ||
              method == 12 ||
              method == 14)
              referenzMethod |= 4;

          if (method == 34)
              referenzMethod |= 8;

          if (method == 2 ||
              method == 7 ||
              method == 18 ||
              method == 23 ||
              method == -23 ||
              method == 33 ||
              method == -2 ||
              method == -18)
              referenzMethod |= 32;
          else
              referenzMethod |= 16;

          if (method == -1 ||
              method == -2 ||
              method == 1 ||
              method == 2 ||
              method == 7 ||
              method == 11 ||
              method == 32 ||
              method == 33)
              referenzMethod |= 64;

          return referenzMethod;
      }
      #endregion

      /// <summary>
      /// Heartbeat skips all work while this flag is set.
      /// </summary>
      private void PauseUpdating()
      {
          IsUpdatingInhibited = true;
      }

      /// <summary>
      /// The backlog is replayed after the flag is cleared and then emptied.
      /// </summary>
      private void ResumeUpdating()
      {
          IsUpdatingInhibited = false;

          foreach (var type in UpdateBacklog)
              RaiseComObjectChangedEvent(type);

          UpdateBacklog.Clear();
      }

      /// <summary>
      /// Runs once; later calls do nothing. It stops the loop, disposes the port checker,
      /// disconnects and waits up to 500 ms for the worker thread before aborting it. Exceptions
      /// are swallowed, and IsDisposed is set even when a step fails.
      /// </summary>
      public void Dispose()
      {
          if (IsDisposed == false)
          {
              try
              {
                  StopThread = true;

                  PortChecker?.Dispose();
                  Connection?.Disconnect();
                  PortChecker = null;

                  if (ParametrierThread != null)
                  {
                      if (ParametrierThread.Join(500) == false)
                      {
                          ParametrierThread.Abort();
                      }
                      ParametrierThread = null;
                  }
              }
              catch (Exception)
              { }
              IsDisposed = true;
          }
      }

      /// <summary>
      /// Runs the blocking Connect(string) through TaskConverter.ToTaskAsync, so callers can await
      /// its wait of up to 5 seconds.
      /// </summary>
      public async Task<LogErrorCodes> ConnectAsync(string ConnectURL)
      {
          return await TaskConverter.ToTaskAsync(() =>
          {
              return Connect(ConnectURL);
          }).ConfigureAwait(false);
      }

      /// <summary>
      /// The URL decides the path: a NONE method returns ConnectionLastTryFailed, UDPRemote goes to
      /// ConnectRemote, and every other method goes to the parameter overload.
      /// </summary>
      public LogErrorCodes Connect(string ConnectURL)
      {
          ConnectionURL cu = ConnectionURL.Parse(ConnectURL);
          if (cu.ConnectMethod == ComDeviceType.NONE)
              return LogErrorCodes.ConnectionLastTryFailed;

          if (cu.ConnectMethod == ComDeviceType.UDPRemote)
              return ConnectRemote(cu.IP, cu.Port, cu.AxisID, cu.UserName, cu.UserPass, cu.Token);
          else
              return Connect(cu.ConnectMethod, cu.IP, cu.Port, cu.COMPort, cu.USBIndex);
      }

      /// <summary>
      /// The async form of the parameter overload, with the same defaults.
      /// </summary>
      public async Task<LogErrorCodes> ConnectAsync(ComDeviceType ConnectMethod = ComDeviceType.AUTO,
                                                    string UDP_IPAddress = "192.168.0.82",
                                                    int UDP_Port = 8802,
                                                    string COMPort = "AUTO",
                                                    int USBIndex = 0)
      {
          return await TaskConverter.ToTaskAsync(() =>
          {
              return Connect(ConnectMethod, UDP_IPAddress, UDP_Port, COMPort, USBIndex);
          }).ConfigureAwait(false);
      }

      /// <summary>
      /// Fails at once when the core is disposed or connected remotely. Otherwise it restarts the
      /// worker, drops an existing link if the target changed, stores the new target, and sets
      /// TRYCONNECTION so that Heartbeat makes the attempts. It then waits for the result: OK when
      /// connected, CommandTimeout when still trying after 5 seconds, and ConnectionAttemptFailed
      /// otherwise.
      /// </summary>
      public LogErrorCodes Connect(ComDeviceType ConnectMethod = ComDeviceType.AUTO,
                                    string UDP_IPAddress = "192.168.0.82",
                                    int UDP_Port = 8802,
                                    string COMPort = "AUTO",
                                    int USBIndex = 0)
      {
          if (IsDisposed)
              return LogErrorCodes.CommandFailed;

          if (ConnectInfo.ConnectMethod == ComDeviceType.UDPRemote)
              return LogErrorCodes.CommandFailed;

          //--------------------------
          //Reset common
          ReStartThread();

          //Check if new
          if ((ComStatus == ComStatus.CONNECTED && ConnectInfo.ConnectMethod != ConnectMethod) ||
                ConnectInfo.ConnectMethod == ComDeviceType.NONE ||
                (ConnectInfo.ConnectMethod == ComDeviceType.UDP && (ConnectInfo.IP != UDP_IPAddress || ConnectInfo.Port != UDP_Port)) ||
                (ConnectInfo.ConnectMethod == ComDeviceType.RS232 && ConnectInfo.COMPort != COMPort) ||
                (ConnectInfo.ConnectMethod == ComDeviceType.USB && ConnectInfo.USBIndex != USBIndex) ||
                (ConnectInfo.ConnectMethod == ComDeviceType.AUTO && ((ConnectInfo.IP != UDP_IPAddress || ConnectInfo.Port != UDP_Port) ||
                                                                      ConnectInfo.USBIndex != USBIndex || ConnectInfo.COMPort != COMPort)))
          {
              ComStatus = ComStatus.OFFLINE;
              Connection.Disconnect();
          }

          // Passing NONE reuses the last device type tried with the stored parameters. If nothing
          // was tried before, the check below returns ConnectionAttemptFailed.
          if (ConnectMethod != ComDeviceType.NONE)
          {
              LastTriedDevice = ConnectMethod;
              ConnectInfo.ConnectMethod = ConnectMethod;
              ConnectInfo.IP = UDP_IPAddress;
              ConnectInfo.Port = UDP_Port;
              ConnectInfo.COMPort = COMPort;
              ConnectInfo.USBIndex = USBIndex;
          }
          else
              ConnectInfo.ConnectMethod = LastTriedDevice;
          //--------------------------

          if (ConnectInfo.ConnectMethod == ComDeviceType.NONE)
              return LogErrorCodes.ConnectionAttemptFailed;

          // All three transports get the passed values, whichever method is used, so AUTO can try
          // each of them.
          Connection.SetRS232Port(COMPort);
          Connection.SetUDPIPAddress(UDP_IPAddress, UDP_Port);
          Connection.SetUSBIndex(USBIndex);

          ConnectionAttempts = 0;

          // An already connected core keeps its status, and the wait below then returns OK at
          // once.
          if (ComStatus == ComStatus.OFFLINE)
              ComStatus = ComStatus.TRYCONNECTION;

          String connectionTypeDescription = "";
          switch (ConnectInfo.ConnectMethod)
          {
              case ComDeviceType.AUTO:
                  connectionTypeDescription = $"USB: {USBIndex}|Serial: {COMPort}|UDP: {UDP_IPAddress}:{UDP_Port}";
                  break;
              case ComDeviceType.RS232:
                  connectionTypeDescription = $"Serial: {COMPort}";
                  break;
              case ComDeviceType.UDP:
                  connectionTypeDescription = $"UDP: {UDP_IPAddress}:{UDP_Port}";
                  break;
              case ComDeviceType.USB:
                  connectionTypeDescription = $"USB: {USBIndex}";
                  break;
          }


          LogEvent($"Connecting to ILMU via: {connectionTypeDescription}", 40, LogType.Info);

          DateTime dt = DateTime.UtcNow;

          // Polls every 50 ms while the worker thread attempts connections. The attempt pace is
          // set by UpdateConnectionInterval, so fewer than 3 attempts may fit in the 5 seconds.
          while (ComStatus == ComStatus.TRYCONNECTION && (DateTime.UtcNow - dt).TotalMilliseconds < 5000)
              Thread.Sleep(50);

          if (ComStatus == ComStatus.CONNECTED)
              return LogErrorCodes.OK;

          if (ComStatus == ComStatus.TRYCONNECTION)
              return LogErrorCodes.CommandTimeout;

          return LogErrorCodes.ConnectionAttemptFailed;
      }
  }
}
