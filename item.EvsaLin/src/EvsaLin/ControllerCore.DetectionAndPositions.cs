/*
 * Loads a saved project into the connected controller, finds controllers over UDP broadcast,
 * AutoIP multicast, serial ports and USB, and reads and writes per-position motion data. The
 * detection and search methods share one Connection and the RespondingUDPEndpoints list. A receive
 * task or event handler fills the list during a fixed wait. Each endpoint is then connected in
 * turn, queried through GetConnectionInfo and disconnected. Position reads and writes that reach
 * the controller first write POSITIONPOINTER and then use the POSITION* objects, holding
 * PointerAccessLocker so the pointer cannot move between those steps. PositionData caches each
 * position, and its timestamps decide when a new controller read is due.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using item.Products;
using item.Shared.Logger;

namespace item.EvsaLin
{
  public sealed partial class ControllerCore : IControllerCore, IDisposable
  {
    #region Project Files

    /// <summary>
    /// Loads a version 2 project file into the connected controller. Each flag selects a section;
    /// all three false only updates the project name and comment and then clears errors and saves.
    /// Updating is paused for the whole run and resumed even if a step throws, because every
    /// exception is caught and logged; the caller then gets IMD_IMS_Read_BadFormat.
    /// </summary>
    private LogErrorCodes ProcessIMDv2Data(IMDFile_V2 Data, bool ProductInfo = true, bool ControllerSettings = true, bool Positions = true)
    {
      // Stays OK unless something reaches the outer catch. Parse or write failures on single
      // ComObjects are logged inside the loops and leave it unchanged.
      LogErrorCodes ret = LogErrorCodes.OK;
      PauseUpdating();

      // An exception in any step jumps straight to the catch, so every later step is skipped,
      // including SaveData and the final reset. Only the per-object try blocks in the two
      // ComObject loops let the load go on past a bad entry.
      try
      {
        //Called with all flags false for DetectAll
        //Ignore pos project and comment in that case

        if (ProductInfo)
        {
          //Intitial reset, not on comments and so on
          //Reset all factory values (CoM-Stuff etc)
          SendDeviceCommandToController(IlmuCmd.DeviceSetFactoryValuesAndReset);
        }

        //Try to Copy in any available project information
        if (!string.IsNullOrWhiteSpace(Data.Project.name))
        {
          // Both branches assign ProjectName, so a value from an earlier project never survives a
          // load whose name is null, empty or whitespace.
          ProjectName = Data.Project.name;
        }
        else
        {
          ProjectName = "FenriVo Project";
        }

        if (!string.IsNullOrWhiteSpace(Data.Project.comment))
        {
          ProjectComment = Data.Project.comment;
        }
        else
        {
          // Cleared rather than left alone, so a comment from the previous project does not stay
          // attached to this one.
          ProjectComment = "";
        }

        // Runs after the factory reset above. Per the note below, the reset plus these product
        // numbers is what sets the dependent CoM values.
        if (ProductInfo)
        {
          //Set Productnumbers...
          //Note: By just having the Productnumbers set, CoMs for ILMU & Co are set accordingly after ResetFactoryValues!
          SetBasicComponentSetup(Data.Shared.ApplicationParameters.ProductNumber_Gearbox, Data.Shared.ApplicationParameters.ProductNumber_LinearUnit, Data.Shared.ApplicationParameters.ProductNumber_Motor, Data.Shared.ApplicationParameters.ProductNumber_TempSensor, Data.Shared.ApplicationParameters.ProductNumber_LimitSwitch, true, true, true);
        }

        // Entries come from the file's ComObjects list. Each one is matched to a local ComObject
        // by numeric ID before anything is written.
        if (ControllerSettings)
        {
          //Set all present Com Objects...
          foreach (ComObjectInfo x in Data.iMS.ComObjects)
          {
            // An ID with no local ComObject gives null, and that entry is skipped without a log
            // entry.
            ComObject o = Get((ComObjectType)x.ID);
            if (o != null)
            {
              // This test comes before the ISARRAY/NOTSAVEDTOIMS filter, so the PROFINET device
              // name is written through its pointer/data pair whatever its flags say.
              if (o.ID == ComObjectType.PROFINETDEVICENAME)
                WriteProfinetDevicename(ComObjectType.PROFINETNAMEPOINTER, ComObjectType.PROFINETNAMEDATA, x.Value);
              else if (!o.HasFlag(ComStatusFlags.ISARRAY) && (!o.HasFlag(ComStatusFlags.NOTSAVEDTOIMS))) //ComObject valid?
              {
                // Objects with Index 0 are never written from the file.
                if (o.Index != 0)
                {
                  //Com-Stuff has been dealt with above...
                  //Skip 1511, 1512, 1513
                  if (o.ID >= ComObjectType.ILMUNAME1 && o.ID <= ComObjectType.ILMUNAME3)
                  {
                    //Skipping
                    if (o.ID == ComObjectType.ILMUNAME1)
                    {
                      // Of the three ILMUNAME entries, only ILMUNAME1 triggers a write, and its
                      // value is passed whole to WriteILMUIdentification. ILMUNAME2 and ILMUNAME3
                      // from the file are ignored.
                      WriteILMUIdentification(x.Value);
                    }
                  }
                  else
                  {
                    // Here the value is first set on the local object with the second argument
                    // false and then written through the object overload, instead of the
                    // ID-and-value overload used for the other objects.
                    if (o.ID == ComObjectType.SCALEAOUT0 || o.ID == ComObjectType.SCALEAOUT1)
                    {
                      //Datatype is right, this is only to prevent triggering a scale reset thereby overwriting a potentially correct restoration from a file save
                      o.SetValue(int.Parse(x.Value), false);
                      WriteComObject(o);
                    }
                    else
                    {
                      try
                      {
                        // The string is parsed to the object's OutVariableType. Doubles use the
                        // invariant culture, so "1.5" reads as 1.5 even where the system uses a
                        // comma decimal separator. Any other type is written as the raw string. A
                        // parse failure lands in the catch below, and the loop moves on to the
                        // next entry.
                        if (o.OutVariableType == typeof(int))
                          WriteComObject(o.ID, int.Parse(x.Value));
                        else if (o.OutVariableType == typeof(uint))
                          WriteComObject(o.ID, uint.Parse(x.Value));
                        else if (o.OutVariableType == typeof(double))
                          WriteComObject(o.ID, double.Parse(x.Value, System.Globalization.CultureInfo.InvariantCulture));
                        else
                          WriteComObject(o.ID, x.Value);
                      }
                      catch (Exception Ex)
                      {
                        // Logged as a fatal error but not returned. The caller still gets OK if
                        // nothing else fails.
                        LogEvent("Exception while reading file on ComObject: " + x.Name + " with value: " + x.Value, 9, LogType.FATAL_ERROR, Ex);
                      }
                    }
                  }
                }
              }
            }
          }

          // Each array entry writes one element. IndexID names the object that selects the element
          // and Index is the element number. The value is typed by the OutVariableType of the
          // object named by ID.
          foreach (ComObjectArrayInfo x in Data.iMS.ComObjectArrays)
          {
            try
            {
              // An ID with no local ComObject leaves o null. The dereference on the next lines
              // then throws, and the catch below skips only that entry.
              ComObject o = Get((ComObjectType)x.ID);
              ComObjectType iobj = (ComObjectType)x.IndexID;
              if (o.OutVariableType == typeof(int))
                WriteComObject(iobj, x.Index, o.ID, int.Parse(x.Value));
              else if (o.OutVariableType == typeof(uint))
                WriteComObject(iobj, x.Index, o.ID, uint.Parse(x.Value));
              else if (o.OutVariableType == typeof(double))
                WriteComObject(iobj, x.Index, o.ID, double.Parse(x.Value, System.Globalization.CultureInfo.InvariantCulture));
              else
                WriteComObject(iobj, x.Index, o.ID, x.Value);
            }
            catch (Exception Ex)
            {
              LogEvent("Exception while reading file on ComObject: " + x.Name + " with value: " + x.Value, 9, LogType.FATAL_ERROR, Ex);
            }
          }
        }

        if (Positions)
        {
          // Holding the lock keeps other position methods from moving POSITIONPOINTER or reading
          // PositionData while the file's positions are written.
          lock (PointerAccessLocker)
          {
            //Set all present POSObjects...
            foreach (PositionInfo x in Data.Shared.Positions)
            {
              //overwrite with the data from the serialized file!
              PositionData[x.Index] = x;
              // After this loop the cache holds the file's PositionInfo objects themselves. There
              // is no per-position try, so an exception here aborts the rest of the load.
              WritePositionData(x.Index, x, false);
            }
          }
        }

        // A positions-only load does not run CheckObjects.
        if (ProductInfo || ControllerSettings)
        {
          //Clear Del flags etc!
          CheckObjects();
        }

        //Clear possible ERRs || WRNs
        ClearWarningsAndErrors();

        // Sent on every run that reaches this point, including the all-flags-false call used by
        // DetectAll.
        SendDeviceCommandToController(IlmuCmd.SaveData);

        // The closing DeviceReset, like the opening factory reset, runs only when ProductInfo is
        // set.
        if (ProductInfo)
        {
          //Initial reset, not on comments and so on
          SendDeviceCommandToController(IlmuCmd.DeviceReset);
        }
      }
      catch (Exception Ex)
      {
        // Everything after the failing step has already been skipped by the time this runs. The
        // fixed error code replaces ret.
        LogEvent("Exception while loading project file; remaining steps were skipped", 9, LogType.FATAL_ERROR, Ex);
        ret = LogErrorCodes.IMD_IMS_Read_BadFormat;
      }

      // Reached after both the normal path and the catch, because the catch does not rethrow.
      ResumeUpdating();
      return ret;
    }
    #endregion

    #region DHCP

    private void DHCPServer_OnOffer(Shared.Network.DHCP.DHCPMessage RcvdDHCPMessage, string MacID)
    {
    }

    private void DHCPServer_OnRequest(Shared.Network.DHCP.DHCPMessage RcvdDHCPMessage, string MacID)
    {
    }

    private void DHCPServer_OnDiscover(Shared.Network.DHCP.DHCPMessage RcvdDHCPMessage, string MacID)
    {
    }

    /// <summary>
    /// Forwards the DHCP server's log messages to this controller's LogMessage subscribers. The
    /// null-conditional call makes it a no-op when nobody is subscribed.
    /// </summary>
    private void DHCPServer_OnLogMessage(object sender, Shared.Logger.LogMessageEventArgs e)
    {
      LogMessage?.Invoke(this, e);
    }
    #endregion

    #region Detection

    #region UDP
    /// <summary>
    /// Sends the ASCII text "BOOT?" to every host of each given address prefix on every given port.
    /// It collects responders for one second, then connects to each one and records its
    /// ConnectionInfo in ret under "UDP" plus the serial. A device found twice overwrites its
    /// earlier entry. The outer catch swallows everything, so a failure simply leaves ret with
    /// fewer entries.
    /// </summary>
    private void DetectILMUDevices_UDP(List<string> IP, List<int> Port, Dictionary<string, ConnectionInfo> ret)
    {
      try
      {
        //UDP part or AutoIP for UDP
        RespondingUDPEndpoints.Clear();
        // UdpClient(int) throws if local port 60666 is already bound. The outer catch then returns
        // with nothing added for UDP.
        PortChecker = new System.Net.Sockets.UdpClient(60666);
        UDPServerRunning = true;
        // The receive loop runs until UDPServerRunning becomes false. It adds the sender address
        // and port of every datagram to RespondingUDPEndpoints.
        System.Threading.Tasks.Task t = Shared.OS.TaskConverter.ToTask(new Action(async () => await PortChecker_OnDataReceived()));

        //Send to all...
        byte[] packet50 = System.Text.Encoding.ASCII.GetBytes("BOOT?");
        foreach (string str in IP)
        {
          int pos = str.LastIndexOf('.');
          if (pos >= 5)
          {
            //192.168.220.x, remove last part and add 1-255...
            string substr = str.Substring(0, pos + 1);

            // i runs from 1 to 254, so each address sends 254 times the number of ports. For
            // example, two ports give 508 packets.
            for (int i = 1; i < 255; i++)
            {
              foreach (int x in Port)
              {
                try
                {
                  //192.168.220.i:cp
                  string ip = substr + i.ToString();
                  // A failed send to one host or port is ignored, and the scan continues.
                  PortChecker.Send(packet50, packet50.Length, ip, x);
                }
                catch (Exception) { }
              }
            }
          }
        }

        // Fixed window. Replies that arrive after the socket closes are lost.
        System.Threading.Thread.Sleep(1000); //Wait one sec for responses
        UDPServerRunning = false; //end listening
        // Closing the client makes the pending ReceiveAsync throw. The loop catches that, sees the
        // flag is false and ends. t.Wait(100) waits at most 100 ms for it.
        PortChecker.Close();
        t.Wait(100);

        // A responder that replied several times appears several times and is probed again each
        // time. The dictionary key keeps one result per serial.
        foreach (ConnectionURL url in RespondingUDPEndpoints)
        {
          try
          {
            // Each probe reuses the shared Connection. The finally block disconnects it even when
            // Connect or GetConnectionInfo throws, so the next endpoint starts from a disconnected
            // state.
            Connection.SetUDPIPAddress(url.IP, url.Port);
            if (Connection.Connect(ComDeviceType.UDP) == ComDeviceType.UDP)
            {
              //Connection, get serial
              ConnectionInfo ret_Info = new ConnectionInfo() { URL = url.ToString() };
              GetConnectionInfo(ref ret_Info);
              ret["UDP" + ret_Info.Serial] = ret_Info;
            }
          }
          catch (Exception) { }
          finally
          {
            Connection.Disconnect();
          }
        }
      }
      catch { }
    }
    #endregion

    #region Serial
    /// <summary>
    /// Tries only port names that start with "COM" and records each one that connects under "SER"
    /// plus its serial. A failure on one port is swallowed, and the loop goes on to the next.
    /// </summary>
    private void DetectILMUDevices_Serial(Dictionary<string, ConnectionInfo> ret)
    {
      //Serial part
      foreach (string s in System.IO.Ports.SerialPort.GetPortNames())
      {
        if (s.StartsWith("COM"))
        {
          try
          {
            Connection.SetComPort(s);
            if (Connection.Connect(ComDeviceType.RS232) == ComDeviceType.RS232)
            {
              //Connection, get serial
              ConnectionInfo ret_Info = new ConnectionInfo() { URL = "serial://" + s };
              GetConnectionInfo(ref ret_Info);
              ret["SER" + ret_Info.Serial] = ret_Info;
            }
          }
          catch (Exception) { }
          finally
          {
            Connection.Disconnect();
          }
        }
      }
    }
    #endregion

    #region USB
    /// <summary>
    /// Probes USB indices 0 up to the enumerated count minus one and records each device under
    /// "USB" plus its serial.
    /// </summary>
    private void DetectILMUDevices_USB(Dictionary<string, ConnectionInfo> ret)
    {
      //USB part
      int res = Connection.USBConnection.EnumerateAllConnectableDevices();
      for (int i = 0; i < res; i++)
      {
        try
        {
          Connection.SetUSBIndex(i);
          if (Connection.Connect(ComDeviceType.USB) == ComDeviceType.USB)
          {
            //Connection, get serial
            ConnectionInfo ret_Info = new ConnectionInfo() { URL = "usb://" + i.ToString() };
            GetConnectionInfo(ref ret_Info);
            ret["USB" + ret_Info.Serial] = ret_Info;
          }
          else
          {
            // The first index that fails to connect ends the scan, and later indices are not
            // tried. An exception, by contrast, only skips that index. The finally block still
            // disconnects before the loop exits.
            break;
          }
        }
        catch (Exception) { }
        finally
        {
          Connection.Disconnect();
        }
      }
    }
    #endregion

    #endregion

    #region FindSingle

    /// <summary>
    /// Sends the same broadcast as DetectILMUDevices_UDP but returns the first responder whose
    /// Serial string equals the decimal text of the given serial. It returns null if none match or
    /// if socket setup throws.
    /// </summary>
    private ConnectionInfo FindILMUDevice_UDP(List<string> IP, List<int> Port, uint Serial)
    {
      try
      {
        //UDP part or AutoIP for UDP
        RespondingUDPEndpoints.Clear();
        PortChecker = new System.Net.Sockets.UdpClient(60666);
        UDPServerRunning = true;
        System.Threading.Tasks.Task t = Shared.OS.TaskConverter.ToTask(new Action(async () => await PortChecker_OnDataReceived()));

        //Send to all...
        byte[] packet50 = System.Text.Encoding.ASCII.GetBytes("BOOT?");
        foreach (string str in IP)
        {
          int pos = str.LastIndexOf('.');
          if (pos >= 5)
          {
            //192.168.220.x, remove last part and add 1-255...
            string substr = str.Substring(0, pos + 1);

            for (int i = 1; i < 255; i++)
            {
              try
              {
                foreach (int x in Port)
                {
                  try
                  {
                    //192.168.220.i:cp
                    string ip = substr + i.ToString();
                    PortChecker.Send(packet50, packet50.Length, ip, x);
                  }
                  catch (Exception) { }
                }
              }
              catch (Exception) { }
            }
          }
        }

        System.Threading.Thread.Sleep(1000); //Wait one sec for responses
        UDPServerRunning = false; //end listening
        PortChecker.Close();
        t.Wait(100);

        foreach (ConnectionURL url in RespondingUDPEndpoints)
        {
          try
          {
            Connection.SetUDPIPAddress(url.IP, url.Port);
            if (Connection.Connect(ComDeviceType.UDP) == ComDeviceType.UDP)
            {
              //Connection, get serial
              ConnectionInfo ret_Info = new ConnectionInfo() { URL = url.ToString() };
              GetConnectionInfo(ref ret_Info);
              if (ret_Info.Serial == Serial.ToString())
              {
                // The finally block disconnects before the method returns, so the returned info
                // describes a device that is no longer connected.
                return ret_Info; //this should be the one we searched for...
              }

            }
          }
          catch (Exception) { }
          finally
          {
            Connection.Disconnect();
          }
        }
      }
      catch (Exception) { }

      // Also reached when the UDP client could not be created, because the outer catch swallows
      // that exception.
      return null;
    }
    /// <summary>
    /// Walks the COM ports in the order GetPortNames returns them and stops at the first matching
    /// serial. The continue statements still run the finally block, so each port is disconnected
    /// before the next is tried.
    /// </summary>
    private ConnectionInfo FindILMUDevice_Serial(uint Serial)
    {
      foreach (string s in System.IO.Ports.SerialPort.GetPortNames())
      {
        if (s.StartsWith("COM"))
        {
          try
          {
            Connection.SetComPort(s);
            if (Connection.Connect(ComDeviceType.RS232) == ComDeviceType.RS232)
            {
              //Connection, get serial
              ConnectionInfo ret_Info = new ConnectionInfo() { URL = "serial://" + s };
              GetConnectionInfo(ref ret_Info);
              if (ret_Info.Serial == Serial.ToString())
              {
                return ret_Info; //this should be the one we searched for...
              }
              else
              {
                continue;
              }
            }
            else
            {
              continue;
            }
          }
          catch (Exception) { }
          finally
          {
            Connection.Disconnect();
          }
        }
      }
      return null;
    }
    /// <summary>
    /// Unlike detection, this tries a fixed range of indices 0 to 49 instead of an enumerated
    /// count. It still stops at the first index that does not connect.
    /// </summary>
    private ConnectionInfo FindILMUDevice_USB(uint Serial)
    {
      //USB part
      for (int i = 0; i < 50; i++)
      {
        try
        {
          Connection.SetUSBIndex(i);
          if (Connection.Connect(ComDeviceType.USB) == ComDeviceType.USB)
          {
            //Connection, get serial
            ConnectionInfo ret_Info = new ConnectionInfo() { URL = "usb://" + i.ToString() };
            GetConnectionInfo(ref ret_Info);
            if (ret_Info.Serial == Serial.ToString())
            {
              return ret_Info; //this should be the one we searched for...
            }
          }
          else
          {
            break;
          }
        }
        catch (Exception) { }
        finally
        {
          Connection.Disconnect();
        }
      }
      return null;
    }
    #endregion

    #region Connection Info

    /// <summary>
    /// Uses the same flag pattern as GetConnectionInfo, limited to SERIALNUMBER. The unsigned
    /// serial is cast to int unchecked, so a serial above int.MaxValue comes back negative. For
    /// example, 3000000000 becomes -1294967296.
    /// </summary>
    private int GetConnectionSerial()
    {
      ComStatus = ComStatus.CONNECTED;
      ClearFlag(ComObjectType.SERIALNUMBER, ComStatusFlags.VALID);
      SetFlag(ComObjectType.SERIALNUMBER, ComStatusFlags.MINMAXVALID);

      uint Serial = GetComObjectValue<uint>(ComObjectType.SERIALNUMBER);
      ComStatus = ComStatus.OFFLINE;
      return (int)Serial;
    }

    /// <summary>
    /// Detection calls this once per device while reusing the same ComObjects. So VALID is cleared
    /// and MINMAXVALID is set on the twelve identification objects before any read, so values from
    /// the previously probed device are not reported for this one. ComStatus is held at CONNECTED
    /// while reading and set back to OFFLINE at the end.
    /// </summary>
    private void GetConnectionInfo(ref ConnectionInfo ret)
    {
      ComStatus = ComStatus.CONNECTED; //This saves the time consuming connection opening and closing inbetween...
      //Check mandatory ComObjects...
      ClearFlag(ComObjectType.ILMUNAME1, ComStatusFlags.VALID);
      ClearFlag(ComObjectType.ILMUNAME2, ComStatusFlags.VALID);
      ClearFlag(ComObjectType.ILMUNAME3, ComStatusFlags.VALID);
      ClearFlag(ComObjectType.SERIALNUMBER, ComStatusFlags.VALID);
      ClearFlag(ComObjectType.AXISTYPE, ComStatusFlags.VALID);
      ClearFlag(ComObjectType.FSMTYP, ComStatusFlags.VALID);
      ClearFlag(ComObjectType.TYPTECHMODUL1, ComStatusFlags.VALID);
      ClearFlag(ComObjectType.TYPTECHMODUL2, ComStatusFlags.VALID);
      ClearFlag(ComObjectType.PRODNOGEARBOX, ComStatusFlags.VALID);
      ClearFlag(ComObjectType.PRODNOLIMITSWITCH, ComStatusFlags.VALID);
      ClearFlag(ComObjectType.PRODNOLINEARUNIT, ComStatusFlags.VALID);
      ClearFlag(ComObjectType.PRODNOMOTOR, ComStatusFlags.VALID);

      SetFlag(ComObjectType.ILMUNAME1, ComStatusFlags.MINMAXVALID);
      SetFlag(ComObjectType.ILMUNAME2, ComStatusFlags.MINMAXVALID);
      SetFlag(ComObjectType.ILMUNAME3, ComStatusFlags.MINMAXVALID);
      SetFlag(ComObjectType.SERIALNUMBER, ComStatusFlags.MINMAXVALID);
      SetFlag(ComObjectType.AXISTYPE, ComStatusFlags.MINMAXVALID);
      SetFlag(ComObjectType.FSMTYP, ComStatusFlags.MINMAXVALID);
      SetFlag(ComObjectType.TYPTECHMODUL1, ComStatusFlags.MINMAXVALID);
      SetFlag(ComObjectType.TYPTECHMODUL2, ComStatusFlags.MINMAXVALID);
      SetFlag(ComObjectType.PRODNOGEARBOX, ComStatusFlags.MINMAXVALID);
      SetFlag(ComObjectType.PRODNOLIMITSWITCH, ComStatusFlags.MINMAXVALID);
      SetFlag(ComObjectType.PRODNOLINEARUNIT, ComStatusFlags.MINMAXVALID);
      SetFlag(ComObjectType.PRODNOMOTOR, ComStatusFlags.MINMAXVALID);

      ReadILMUIdentification();
      uint Serial = GetComObjectValue<uint>(ComObjectType.SERIALNUMBER);
      int axisType = GetComObjectValue<int>(ComObjectType.AXISTYPE);
      int Fsm = GetComObjectValue<int>(ComObjectType.FSMTYP);
      uint Tech1 = GetComObjectValue<uint>(ComObjectType.TYPTECHMODUL1);
      uint Tech2 = GetComObjectValue<uint>(ComObjectType.TYPTECHMODUL2);

      int ProdNo_Gearbox = GetComObjectValue<int>(ComObjectType.PRODNOGEARBOX);
      // An unknown product number gives null from these lookups. The name fields below then fall
      // back to an empty string.
      GearboxUnitData GU = GetGearboxUnitData(ProdNo_Gearbox);

      int ProdNo_LimitSwitch = GetComObjectValue<int>(ComObjectType.PRODNOLIMITSWITCH);
      LimitSwitchData LS = GetLimitSwitchData(ProdNo_LimitSwitch);

      int ProdNo_LinearUnit = GetComObjectValue<int>(ComObjectType.PRODNOLINEARUNIT);
      LinearUnitData CM = GetLinearUnitData(ProdNo_LinearUnit);

      int ProdNo_Motor = GetComObjectValue<int>(ComObjectType.PRODNOMOTOR);
      MotorData M = GetMotorData(ProdNo_Motor);

      // Looks up the controller list entry whose ArsType matches ControllerType. A found entry is
      // the list's own object, so the next two assignments change the entry in
      // itemProducts.ControllerList itself.
      CurrentController = itemProducts.ControllerList.Find((ControllerData x) =>
      {
        return x.ArsType == ControllerType;
      });
      if (CurrentController != null)
      {
        CurrentController.SoftwareVersion = ControllerSoftwareVersion;
        CurrentController.HWConfig = ControllerHardware;
      }
      else
      {
        //Create custom data file
        CurrentController = new ControllerData() { SoftwareVersion = ControllerSoftwareVersion, Name = "Unknown", ArsType = ControllerType, HWConfig = ControllerHardware };
      }

      // Enum casts of numbers that have no named member print as the number itself.
      ret.FSMType = ((FsmType)Fsm).ToString();
      // Both technology module types go into one string, separated by a single space.
      ret.TechModuleType = ((TechModuleType)Tech1).ToString() + " " + ((TechModuleType)Tech2).ToString();
      ret.Name = Name;
      ret.Model = CurrentController.ArsType;
      ret.ControllerName = CurrentController.ShortName;
      ret.Series = CurrentController.Series;
      ret.Serial = Serial.ToString();
      ret.AxisType = (AxisType)axisType;
      // Written in UTC with the day first and no time zone marker, so readers must not treat it as
      // local time.
      ret.LastConnection = DateTime.UtcNow.ToString("dd.MM.yyyy HH:mm:ss");
      ret.MotorName = (M != null ? M.Name : "");
      ret.LinearUnitName = (CM != null ? CM.Name : "");
      ret.LimitSwitchName = (LS != null ? LS.Name : "");
      ret.GearboxName = (GU != null ? GU.Name : "");

      
      LogEvent("Detected: " + ret.URL + " -> " + ret.Name + "  |  " + ret.Model + "  |  " + ret.Serial, 0, LogType.TRACE);
      ComStatus = ComStatus.OFFLINE;
    }
    #endregion


    #region Recieve Task

    /// <summary>
    /// Every datagram counts as a reply; its text is decoded but never checked. Exceptions,
    /// including the one raised when the client is closed, are swallowed, and the while condition
    /// is then checked again. Duplicate senders are added again.
    /// </summary>
    private async Task PortChecker_OnDataReceived()
    {
      while (UDPServerRunning)
      {
        try
        {
          //endless awaiting
          System.Net.Sockets.UdpReceiveResult buffer = await PortChecker.ReceiveAsync();
          string msg = System.Text.Encoding.UTF8.GetString(buffer.Buffer);
          RespondingUDPEndpoints.Add(new ConnectionURL() { IP = buffer.RemoteEndPoint.Address.ToString(), Port = buffer.RemoteEndPoint.Port, ConnectMethod = ComDeviceType.UDP });
        }
        catch (Exception) { }
      }
    }
    #endregion
    #region AutoIP

    /// <summary>
    /// Joins the multicast setup and sends one UploadNetinfo request. It waits three seconds while
    /// AutoIP_OnDataReceived collects endpoints, then probes each endpoint like the broadcast scan.
    /// Results use the same "UDP" plus serial key, so a device found by both methods occupies one
    /// entry.
    /// </summary>
    private void DetectILMUDevices_AutoIP(Dictionary<string, ConnectionInfo> ret)
    {
      try
      {
        //AutoIP For UDP
        Shared.Network.UDP_Server AutoIP = new Shared.Network.UDP_Server();
        AutoIP.OnDataReceived += AutoIP_OnDataReceived;
        AutoIP.OpenConnection(true, null, "239.255.2.3", 10002, true, null, 0, "239.255.2.3", 10002); //listen to anything
        UDPServerRunning = true;
        RespondingUDPEndpoints.Clear();

        //uses dual port setup
        try
        {
          byte[] data = AutoIPHeader.GetPackage(AutoIPPackageType.UploadNetinfo);
          AutoIP.SendData(data);
        }
        catch (Exception) { }

        // Fixed three-second collection window. Endpoints are only read after the connection is
        // closed.
        System.Threading.Thread.Sleep(3000);
        UDPServerRunning = false;
        AutoIP.CloseConnection();

        foreach (ConnectionURL url in RespondingUDPEndpoints)
        {
          try
          {
            Connection.SetUDPIPAddress(url.IP, url.Port);
            if (Connection.Connect(ComDeviceType.UDP) == ComDeviceType.UDP)
            {
              //Connection, get serial
              ConnectionInfo ret_Info = new ConnectionInfo() { URL = url.ToString() };
              GetConnectionInfo(ref ret_Info);
              ret["UDP" + ret_Info.Serial] = ret_Info;
            }
          }
          catch (Exception) { }
          finally
          {
            Connection.Disconnect();
          }
        }
      }
      catch { }
    }

    private void AutoIP_OnDataReceived(Shared.Network.UDP_Server sender, Shared.Network.UDPReadMessageArgs e)
    {
      if (e.Message.Length != 469)
        return;

      byte[] header = new byte[58];
      Array.Copy(e.Message, header, 58);
      byte[] upload_net_info = new byte[411];
      Array.Copy(e.Message, 58, upload_net_info, 0, 411);

      AutoIPHeader headdata = AutoIPHeader.Deserialize(header);
      AutoIPUploadNetInfo data = AutoIPUploadNetInfo.Deserialize(upload_net_info);

      string ilmu_ip = data.ucaIPv4Address[0].ToString() + "." + data.ucaIPv4Address[1].ToString() + "." + data.ucaIPv4Address[2].ToString() + "." + data.ucaIPv4Address[3].ToString();
      RespondingUDPEndpoints.Add(new ConnectionURL() { Port = (int)data.ulPortNrAct, IP = ilmu_ip, ConnectMethod = ComDeviceType.UDP });
    }
    #endregion
    #region Positions

    /// <summary>
    /// Calls ReadPosition for every index from 0 to MAXPOSITIONS - 1 only to refresh PositionData.
    /// It then returns the cached values sorted by Index.
    /// </summary>
    internal List<PositionInfo> GetPositionDataListInternal()
    {
      for (int i = 0; i < MAXPOSITIONS; i++)
      {
        //dont care about output...
        ReadPosition(i);
      }

      return PositionData.Values.OrderBy(x => x.Index).ToList();
    }

    /// <summary>
    /// A missing or null entry is replaced by a default for that index and CurrentILMU. Later calls
    /// then get the same stored object. The lock is re-entrant, so methods that already hold
    /// PointerAccessLocker can call this.
    /// </summary>
    internal PositionInfo GetCachedPosition(int PositionIndex)
    {
      lock (PointerAccessLocker)
      {
        if (!PositionData.ContainsKey(PositionIndex) || PositionData[PositionIndex] == null)
        {
          PositionData[PositionIndex] = PositionInfo.CreateDefault(PositionIndex, CurrentILMU);
        }
        return PositionData[PositionIndex];
      }
    }

    /// <summary>
    /// Returns null if selecting the position fails. Otherwise it stores the raw Successor and its
    /// read time in the cache and returns the two successor values PositionInfo derives from it.
    /// </summary>
    internal Tuple<uint, uint> GetPositionSuccessorsFromController(int PositionIndex)
    {
      lock (PointerAccessLocker)
      {
        PositionInfo data = GetCachedPosition(PositionIndex);
        if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) != LogErrorCodes.OK)
        {
          return null;
        }

        data.Successor = ReadComObjectFromController_Internal(ComObjectType.POSITIONSUCCESSOR).GetValue<uint>();
        data.LastReadSuccessor = DateTime.UtcNow;

        return new Tuple<uint, uint>(data.Successor1, data.Successor2);
      }
    }

    /// <summary>
    /// A failed pointer write returns false, which callers cannot tell apart from an empty end
    /// position.
    /// </summary>
    internal bool GetIsPositionValidFromController(int PositionIndex)
    {
      lock (PointerAccessLocker)
      {
        PositionInfo data = GetCachedPosition(PositionIndex);
        if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) != LogErrorCodes.OK)
        {
          return false;
        }

        data.Endpos = ReadComObjectFromController_Internal(ComObjectType.POSITIONENDH).GetValue<double>();
        data.LastReadEndpos = DateTime.UtcNow;

        return data.Endpos != 0; //NOT Eval for target pos to ontain trafficvalid without an additional CyclicControllerUpdateTask.
      }
    }

    /// <summary>
    /// Reads the end position first. If that marks the position invalid, the cache entry is
    /// replaced by a default and nothing else is read. Otherwise every field is read while the
    /// pointer stays on this index. Callers receive Clone() of the cache entry, not the entry
    /// itself.
    /// </summary>
    internal PositionInfo GetPositionFromController(int PositionIndex)
    {
      lock (PointerAccessLocker)
      {
        PositionInfo data = GetCachedPosition(PositionIndex);
        if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) != LogErrorCodes.OK)
        {
          return null;
        }

        //Read invd first
        data.Endpos = GetComObjectValue<double>(ComObjectType.POSITIONENDH);
        if (data.IsInvalid)
        {

          //Overwrite Position...
          PositionData[PositionIndex] = PositionInfo.CreateDefault(PositionIndex, CurrentILMU);
          data = PositionData[PositionIndex];
          // rand.Next(n) returns 0 to n - 1. With CacheValidIntervalInMins = 60, this gives 0 to
          // 59 minutes when IsInvalid is true and 0 to 29 when it is false. The timestamp
          // therefore lies in the future.
          data.LastReadCompletely = DateTime.UtcNow + TimeSpan.FromMinutes(rand.Next((int)(0.5 * CacheValidIntervalInMins * (data.IsInvalid ? 2 : 1))));
          data.LastReadSuccessor = DateTime.UtcNow;
          data.LastReadEndpos = DateTime.UtcNow;
          return data.Clone();
        }

        //Read entire set
        data.Controlword = (PositionControlword)GetComObjectValue<uint>(ComObjectType.POSITIONCONTROLWORD);
        data.CurrentGain = GetComObjectValue<double>(ComObjectType.POSITIONCURRENTGAIN);
        data.Successor = GetComObjectValue<uint>(ComObjectType.POSITIONSUCCESSOR);
        data.Speed = GetComObjectValue<double>(ComObjectType.POSITIONSPEED);
        data.Endspeed = GetComObjectValue<double>(ComObjectType.POSITIONENDSPEED);
        data.Accel = GetComObjectValue<double>(ComObjectType.POSITIONACCEL);
        data.Decel = GetComObjectValue<double>(ComObjectType.POSITIONDECEL);
        data.TriggerRemainingDistance = GetComObjectValue<double>(ComObjectType.POSITIONRESTWEGTRIGGER);
        data.TriggerRemainingTime = GetComObjectValue<double>(ComObjectType.POSITIONRESTZEITTRIGGER);
        data.StartDelay = GetComObjectValue<double>(ComObjectType.POSITIONANFAHRVERZOEGERUNG);
        data.JerkFree = GetComObjectValue<double>(ComObjectType.POSITIONRUCKFREI);
        data.Controlword2 = (PositionControlword2)GetComObjectValue<uint>(ComObjectType.POSITIONCONTROLWORD2);
        data.TorqueThreshold = GetComObjectValue<double>(ComObjectType.POSITIONDREHMOMENTSCHWELLE);
        data.ToleranceTime = GetComObjectValue<double>(ComObjectType.POSITIONTOLERANZZEIT);
        // GetPositionNameFromController does not set the pointer itself. It reads the name at the
        // position selected above.
        data.Name = GetPositionNameFromController();
        // Same offset as the invalid branch. Since the later cache check compares against this
        // future time, a position read here is served from cache for CacheValidIntervalInMins plus
        // the offset, for example 60 + 17 = 77 minutes. This spreads out the refreshes of
        // different positions.
        data.LastReadCompletely = DateTime.UtcNow + TimeSpan.FromMinutes(rand.Next((int)(0.5 * CacheValidIntervalInMins * (data.IsInvalid ? 2 : 1)))); //Time of Adding to cache (i.e. first usage of outputs), same for everyone -> 50% of valid time to pass-> timing shifted
        data.LastReadSuccessor = DateTime.UtcNow;
        data.LastReadEndpos = DateTime.UtcNow;
        return data.Clone();
      }
    }


    /// <summary>
    /// The cache check runs outside the lock, and a fresh entry is returned as the cached object
    /// itself, not a clone. The controller path never updates LastReadCompletely, so once expired,
    /// every call reads from the controller until a full GetPositionFromController read.
    /// </summary>
    internal PositionInfo ReadPositionTotalFeedConstantDependables(int PositionIndex)
    {
      PositionInfo data = GetCachedPosition(PositionIndex);
      if ((DateTime.UtcNow - data.LastReadCompletely).TotalMinutes < CacheValidIntervalInMins)
      {
        return data;
      }
      else
      {
        return GetPositionTotalFeedConstantDependablesFromController(PositionIndex);
      }
    }
    /// <summary>
    /// Refreshes only the end position, speeds, acceleration and deceleration. A failed pointer
    /// write returns the cached data unchanged instead of null.
    /// </summary>
    internal PositionInfo GetPositionTotalFeedConstantDependablesFromController(int PositionIndex)
    {
      lock (PointerAccessLocker)
      {
        PositionInfo data = GetCachedPosition(PositionIndex);
        if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) != LogErrorCodes.OK)
        {
          return data;
        }

        //Read entire set
        data.Endpos = GetComObjectValue<double>(ComObjectType.POSITIONENDH);
        data.Speed = GetComObjectValue<double>(ComObjectType.POSITIONSPEED);
        data.Endspeed = GetComObjectValue<double>(ComObjectType.POSITIONENDSPEED);
        data.Accel = GetComObjectValue<double>(ComObjectType.POSITIONACCEL);
        data.Decel = GetComObjectValue<double>(ComObjectType.POSITIONDECEL);

        return data; //data valid...
      }
    }

    /// <summary>
    /// PositionDataBackup holds the edited values. Without an entry for this index, nothing is
    /// written and OK is returned. The five fields are copied into the cache entry before the
    /// controller write, and the backup entry stays in place.
    /// </summary>
    internal LogErrorCodes WritePositionTotalFeedConstantDependables(int PositionIndex)
    {
      lock (PointerAccessLocker)
      {
        if (!PositionDataBackup.ContainsKey(PositionIndex))
        {
          return LogErrorCodes.OK; //well, no changes made in program -> all well
        }
        PositionInfo normal = GetCachedPosition(PositionIndex);
        PositionInfo usrinput = PositionDataBackup[PositionIndex];

        normal.Endpos = usrinput.Endpos;
        normal.Speed = usrinput.Speed;
        normal.Endspeed = usrinput.Endspeed;
        normal.Accel = usrinput.Accel;
        normal.Decel = usrinput.Decel;

        return WritePositionTotalFeedConstantDependablesToController(PositionIndex, normal);
      }
    }

    /// <summary>
    /// The value sent back reflects only the pointer write. The results of the five value writes
    /// are not checked.
    /// </summary>
    internal LogErrorCodes WritePositionTotalFeedConstantDependablesToController(int PositionIndex, PositionInfo data)
    {
      lock (PointerAccessLocker)
      {
        LogErrorCodes ret = LogErrorCodes.OK;
        //Write pos number again
        if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) != LogErrorCodes.OK)
        {
          return LogErrorCodes.NoWrite_ErrorReturned;
        }

        WriteComObject(ComObjectType.POSITIONENDH, data.Endpos);
        WriteComObject(ComObjectType.POSITIONSPEED, data.Speed);
        WriteComObject(ComObjectType.POSITIONENDSPEED, data.Endspeed);
        WriteComObject(ComObjectType.POSITIONACCEL, data.Accel);
        WriteComObject(ComObjectType.POSITIONDECEL, data.Decel);

        return ret;
      }
    }

    /// <summary>
    /// Writes the Positionname to the Controller as "Index", automatically cuts of after 12 chars
    /// Only select chars can be transferred, if there are others, they are cut off, too
    /// </summary>
    /// <param name="Name"></param>
    private LogErrorCodes WritePositionNameToController(string Name)
    {
      // Controllers without position names get no writes and still return OK. This method does not
      // set POSITIONPOINTER itself.
      if (!CurrentController.HasPositionNames)
      {
        return LogErrorCodes.OK;
      }

      //Fix for 12+0 bytes block
      int[] vals;
      // The name is cut to 12 characters before conversion, matching the three name registers read
      // back by GetPositionNameFromController.
      if (Name.Length > 12)
      {
        vals = ConvertToIntegerArray(Name.Substring(0, 12));
      }
      else
      {
        vals = ConvertToIntegerArray(Name);
      }

      // Each of the three registers gets a converted value or 0. For example, a one-element vals
      // writes vals[0], 0 and 0, so leftovers from a longer earlier name are cleared.
      if (vals.Length == 0)
      {
        WriteComObject(ComObjects[ComObjectType.POSITIONNAME1], 0);
      }
      else
      {
        WriteComObject(ComObjects[ComObjectType.POSITIONNAME1], vals[0]);
      }
      if (vals.Length > 1)
      {
        WriteComObject(ComObjects[ComObjectType.POSITIONNAME2], vals[1]);
      }
      else
      {
        WriteComObject(ComObjects[ComObjectType.POSITIONNAME2], 0);

      }
      if (vals.Length > 2)
      {
        WriteComObject(ComObjects[ComObjectType.POSITIONNAME3], vals[2]);
      }
      else
      {
        WriteComObject(ComObjects[ComObjectType.POSITIONNAME3], 0);
      }
      return LogErrorCodes.OK;
    }

    /// <summary>
    /// Reads the three name registers at the currently selected position. If any read returns null,
    /// the result is "".
    /// </summary>
    private string GetPositionNameFromController()
    {
      if (!CurrentController.HasPositionNames)
      {
        return "";
      }

      ComObject o = ReadComObjectFromController_Internal(ComObjectType.POSITIONNAME1);
      ComObject o2 = ReadComObjectFromController_Internal(ComObjectType.POSITIONNAME2);
      ComObject o3 = ReadComObjectFromController_Internal(ComObjectType.POSITIONNAME3);
      if (o != null && o2 != null && o3 != null)
      {
        // Each int is unpacked highest byte first. For example, 0x41424300 gives bytes 0x41, 0x42,
        // 0x43, 0x00, which decode to "ABC" once NUL characters are removed. Bytes above 0x7F
        // decode as '?' under ASCIIEncoding.
        byte[] data = new byte[12];
        int value = o.GetValue<int>();
        data[0] = (byte)(value >> 24);
        data[1] = (byte)(value >> 16);
        data[2] = (byte)(value >> 8);
        data[3] = (byte)(value);
        value = o2.GetValue<int>();
        data[4] = (byte)(value >> 24);
        data[5] = (byte)(value >> 16);
        data[6] = (byte)(value >> 8);
        data[7] = (byte)(value);
        value = o3.GetValue<int>();
        data[8] = (byte)(value >> 24);
        data[9] = (byte)(value >> 16);
        data[10] = (byte)(value >> 8);
        data[11] = (byte)(value);

        return (new System.Text.ASCIIEncoding()).GetString(data).Replace("\0", "");
      }

      return "";
    }
    #endregion

    /// <summary>
    /// Looks up the local ComObject and writes it through the object overload. An unknown type
    /// returns NoWrite_ObjectNotFound without writing anything.
    /// </summary>
    private LogErrorCodes WriteComObject(ComObjectType ObjectType)
    {
      if (ComObjects.ContainsKey(ObjectType))
      {
        return WriteComObject(ComObjects[ObjectType]);
      }
      return LogErrorCodes.NoWrite_ObjectNotFound;
    }


  }
}
