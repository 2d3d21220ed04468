/*
 * Talks to a controller over USB through the USBIO COM interface, using one object for the device
 * and one each for an IN and an OUT pipe. InitUSBDriver must run first; until it does, active
 * stays false and Connect, WriteToUSBPort and ReadFromUSBPort return false or 0. Connect
 * enumerates devices by GUID, opens the selected one and starts both pipes. WriteToUSBPort sends
 * ASCII text and clears the receive state; the driver's ReadComplete callback then copies the next
 * packet into receiveBuf and sets receiveEvent, which ReadFromUSBPort waits on. Each constructor
 * call also runs pnputil to collect driver details into a static string.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using USBIOCOMLib;

namespace item.EvsaLin
{
    class USBCom
    {
        const string itemBrandedController = "{5C7A8417-2CAE-449F-839A-93F2E2B98C87}";
        const string pelmeliaBrandedController = "{6CC88F5A-EA80-4707-845B-D3CF7BDBCA6C}";
        const byte READ_PIPE_ADDRESS = 0x81;    //IN ENDPOINT = 1
        const int READ_PIPE_BUF_SIZE = 64;      //64 Byte
        const byte WRITE_PIPE_ADDRESS = 2;      //OUT ENDPOINT = 2
        const int WRITE_PIPE_BUF_SIZE = 512;    //512 Byte
        const int FALSE = 0;
        const int TRUE = 1;
        /// <summary>
        /// A SetConfiguration status with this value is accepted as success, like 0.
        /// </summary>
        const int CFGSET_IGNORED = unchecked((int)0xE0001005);

        private static string DriverInfo = "";
        /// <summary>
        /// Passed as the user context with every WriteData call.
        /// </summary>
        private static int sUserContext = 0x1234BEBE;

        private static readonly string[] USB_DRIVER_NAMES = { "ars2000_usb.inf", "item_cseries_usb.inf" };

        /// <summary>
        /// Index across all matching devices, counting devices of the first GUID before those of
        /// the second.
        /// </summary>
        int USBIndex = 0;
        public int FoundItemBranded = 0;
        public int FoundPelmeliaBranded = 0;
        /// <summary>
        /// Guarded by lock(receiveBuf) in both the driver callback and ReadFromUSBPort.
        /// </summary>
        byte[] receiveBuf = new byte[READ_PIPE_BUF_SIZE];
        USBIOInterface sUsbioDevice = null;
        USBIOInterface sUsbioReadPipe = null;
        USBIOInterface sUsbioWritePipe = null;

        ManualResetEvent receiveEvent = null;
        int receivecnt = 0;
        bool active = false;
        bool connected = false;

        public bool Active { get { return active; } }
        public bool Connected { get { return connected; } }

        public USBCom()
        {
            GetDriverInfo_Internal();
        }

        /// <summary>
        /// Creates the driver objects for the device and its two pipes. Without the USBIO COM driver
        /// this throws and the connector stays inactive (IsUSBIOCOMMissing).
        /// </summary>
        public void InitUSBDriver()
        {
            sUsbioDevice = new USBIOInterface();
            sUsbioReadPipe = new USBIOInterface();
            sUsbioWritePipe = new USBIOInterface();
            sUsbioReadPipe.ReadComplete += Device_ReadComplete;
            receiveEvent = new ManualResetEvent(false);
            active = true;
        }

        public void SetUSBIndex(int _USBIndex)
        {
            USBIndex = _USBIndex;
        }

        //detect the controller
        public int EnumerateAllConnectableDevices()
        {
            // Each enumeration is preceded by Close, so any open connection is dropped. The counts
            // land in the public Found fields and their sum is returned; without InitUSBDriver the
            // previous counts, initially 0, are returned.
            if (sUsbioDevice != null)
            {
                Close();
                sUsbioDevice.EnumerateDevices(itemBrandedController, out FoundItemBranded);
                Close();
                sUsbioDevice.EnumerateDevices(pelmeliaBrandedController, out FoundPelmeliaBranded);
                Close();
            }
            return FoundItemBranded + FoundPelmeliaBranded;
        }

        public bool Connect()
        {
            if (!active)
                return false;

            try
            {
                // Cleared first, so an exception from the driver, swallowed below, leaves the
                // result false.
                connected = false;

                connected = EnumerateDeviceGUIDAndConnect(itemBrandedController, USBIndex, out FoundItemBranded);
                if (!connected)
                {
                    // The index is shared across both GUIDs: item-branded devices take the first
                    // slots, so a global index of 3 with 2 item devices selects Pelmelia device 1.
                    connected = EnumerateDeviceGUIDAndConnect(pelmeliaBrandedController, USBIndex - FoundItemBranded, out FoundPelmeliaBranded);
                }
            }
            catch { }

            return connected;
        }

        bool EnumerateDeviceGUIDAndConnect(string GUID, int _USBIndex, out int NumFound)
        {
            if (sUsbioDevice == null)
            {
                NumFound = 0;
                return false;
            }

            int lStatus = 0;

            // Close releases whatever an earlier attempt opened, because failures below return
            // without undoing the steps already completed.
            Close();
            sUsbioDevice.EnumerateDevices(GUID, out NumFound);
            // Nothing is opened unless the index exists among the devices found for this GUID;
            // NumFound is set either way.
            if (NumFound > _USBIndex)
            {
                sUsbioDevice.OpenDevice(_USBIndex, out lStatus);
                if (lStatus != 0)
                    return false;
                // Device setup runs in order: open, add interface 0 with alternate setting 0, then
                // set configuration 0. The pipes are opened only after that.
                sUsbioDevice.AddInterface(0, 0, 4096, out lStatus);
                if (lStatus != 0)
                    return false;
                sUsbioDevice.SetConfiguration(0, out lStatus);
                if ((lStatus != 0) && (lStatus != CFGSET_IGNORED))
                    return false;

                sUsbioReadPipe.OpenDevice(_USBIndex, out lStatus);
                if (lStatus != 0)
                    return false;
                // Binds the IN endpoint and starts continuous reading with 64-byte buffers; each
                // completed buffer triggers Device_ReadComplete.
                sUsbioReadPipe.Bind(READ_PIPE_ADDRESS, out lStatus);
                if (lStatus != 0)
                    return false;
                sUsbioReadPipe.StartReading(READ_PIPE_BUF_SIZE, 2, 5, out lStatus);
                if (lStatus != 0)
                    return false;

                sUsbioWritePipe.OpenDevice(_USBIndex, out lStatus);
                if (lStatus != 0)
                    return false;
                sUsbioWritePipe.Bind(WRITE_PIPE_ADDRESS, out lStatus);
                if (lStatus != 0)
                    return false;
                // The OUT pipe is set up last, so a true result means reading and writing have
                // both started.
                sUsbioWritePipe.StartWriting(WRITE_PIPE_BUF_SIZE, 5, 5, 0, out lStatus);
                if (lStatus != 0)
                    return false;
            }
            else
                return false;

            return true;
        }

        public void Close()
        {
            // Teardown runs on the write pipe, then the read pipe, then the device. The first
            // exception ends it silently and skips the remaining steps.
            connected = false;
            try
            {
                sUsbioWritePipe.StopWriting();
                sUsbioWritePipe.Unbind(out int lStatus);
                sUsbioWritePipe.CloseDevice();

                sUsbioReadPipe.StopReading();
                sUsbioReadPipe.Unbind(out lStatus);
                sUsbioReadPipe.CloseDevice();

                sUsbioDevice.UnconfigureDevice(out lStatus);
                sUsbioDevice.DeleteInterfaces();
                sUsbioDevice.CloseDevice();
            }
            catch { }
        }

        public int WriteToUSBPort(string data)
        {
            if (!active)
                return 0;
            byte[] outputData = Encoding.ASCII.GetBytes(data);

            // Receive state is reset before sending, so the next read waits for data arriving
            // after this write instead of returning an older packet.
            receivecnt = 0;
            receiveEvent.Reset();

            Array outputArray = outputData;
            sUsbioWritePipe.WriteData(ref outputArray, sUserContext, out int lStatus);
            // Returns the character count, which equals the byte count because ASCII gives one
            // byte per character; 0 means the write failed.
            if (lStatus == 0)
                return data.Length;
            else
                return 0;
        }

        public int ReadFromUSBPort(ref string data)
        {
            if (!active)
                return 0;

            // Waits up to 500 ms. The event stays set until the next write, so repeated reads
            // return the same packet.
            if (receiveEvent.WaitOne(500))
            {
                lock (receiveBuf)
                {
                    data = System.Text.Encoding.ASCII.GetString(receiveBuf);
                    // The callback writes a 0 byte after packets shorter than 64 bytes, and the
                    // text is cut there. A full 64-byte packet has no terminator and is returned
                    // whole.
                    int end = data.IndexOf('\0');
                    if (end >= 0)
                        data = data.Substring(0, end);
                    return receivecnt;
                }
            }
            else
                return 0;
        }

        private void Device_ReadComplete(object Obj)
        {
            int bSize = READ_PIPE_BUF_SIZE;
            Array buf = Array.CreateInstance(typeof(byte), READ_PIPE_BUF_SIZE);
            // bSize receives the number of bytes actually read. A non-zero status drops the packet
            // without signalling the reader.
            sUsbioReadPipe.ReadData(ref buf, out bSize, out int lStatus);

            if (lStatus == 0)
            {
                lock (receiveBuf)
                {
                    for (int lIdx = 0; lIdx < bSize; ++lIdx)
                    {
                        receiveBuf[lIdx] = (byte)buf.GetValue(lIdx);
                    }
                    if (bSize < receiveBuf.Length)
                        receiveBuf[bSize] = 0;

                    receivecnt = bSize;
                }
                receiveEvent.Set();
            }
        }

        #region Get driver version number and time
        private static void GetDriverInfo_Internal()
        {
            try
            {
                string pnpUtilOutput;
                // Output is read to the end before WaitForExit, so the child process cannot block
                // on a full output pipe. Any failure leaves DriverInfo unchanged.
                using (Process process = Process.Start(new ProcessStartInfo()
                {
                    FileName = @"C:\Windows\System32\pnputil.exe",
                    Arguments = "/enum-drivers",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true
                }))
                {
                    pnpUtilOutput = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }
                // One entry for each INF name that was found, joined with CRLF; if none is found,
                // DriverInfo keeps its previous value.
                var stringList = USB_DRIVER_NAMES.Select(x => ParseDriverInfo(pnpUtilOutput, x)).Where(x => !string.IsNullOrEmpty(x)).ToList();
                if (stringList.Count > 0)
                    DriverInfo = string.Join("\r\n", stringList);
            }
            catch
            {

            }
        }

        private static string ParseDriverInfo(string pnpUtilOutput, string driverName)
        {
            // Search for the .INF name in the pnputil output together with the detail lines that follow it
            var reFoundDriver = new Regex($@"\n.+{Regex.Escape(driverName)}\r(\n.+\r)*", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            // The pattern needs CRLF line endings and ends the block at the first empty line,
            // since '.+' cannot match an empty line.
            var matchFoundDriver = reFoundDriver.Match(pnpUtilOutput);

            if (matchFoundDriver.Success)
            {
                // Each detail line has the form "<Key>: <Value>"
                var reRelevant = new Regex(@"\n(.+):\s+(.+)\r");
                var mcRelevantLines = reRelevant.Matches(matchFoundDriver.Value);
                // Index 0 is the line holding the INF name itself, because the block match starts
                // there. The result is its value followed by the fifth key/value line's value in
                // brackets, so values A, B, C, D and E give 'A [E]'. Blocks with fewer than five
                // such lines give null.
                if (mcRelevantLines.Count >= 5)
                {
                    return mcRelevantLines[0].Groups[2].Value + " [" + mcRelevantLines[4].Groups[2].Value + "]";
                }
            }

            return null;
        }

        internal static string GetDriverInfo() { return DriverInfo; }
        #endregion
    }
}
