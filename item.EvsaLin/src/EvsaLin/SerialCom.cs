/*
 * Wraps a SerialPort with fixed 9600 baud, 8 data bits, no parity, one stop bit and
 * carriage-return line endings. InitSerialPort must run first; until it succeeds, every method
 * except SetBaudrate returns early without touching the port. The usual order is InitSerialPort,
 * Open with a port name, reads and writes, then Close. Read and write failures are logged and
 * reported as a return value of 0 instead of being thrown.
 */
using item.Shared;
using item.Shared.Logger;
using System;
using System.IO.Ports;

namespace item.EvsaLin
{
    class SerialCom
    {
        public SerialPort _serialPort;
        public string PortName;

        // Informiert vor allem, ob das serielle Device auch initialisiert wurde. Wenn zum Beispiel schon
        // früh im Programmverlauf eine Exception kommt, dann wird der letzte Block in Close() trotzdem angefahren
        // und das führt zu einem NPE
        bool active;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public SerialCom()
        {
        }

        /// <summary>
        /// Initialisierung der Port-Instanz für die Verwendung
        /// </summary>
        public void InitSerialPort()
        {
            try
            {
                _serialPort = new SerialPort();
                // Set only after the SerialPort was constructed; if construction throws, active
                // stays false and the exception is passed on.
                active = true;
            }
            catch (Exception)
            {
                active = false;
                throw;
            }
        }
        
        /// <summary>
        /// Status des Ports abfragen
        /// </summary>
        public bool Connected
        {
            get
            {
                // Before InitSerialPort, _serialPort is null, so this guard avoids dereferencing
                // it.
                if (!active)
                    return false;

                return _serialPort.IsOpen;
            }
        }

        /// <summary>
        /// Port öffnen und Baudrate einstellen
        /// </summary>
        /// <param name="portname"></param>
        public void Open(string portname)
        {
            if (!active)
                return;

            // An open port is closed first because SerialPort rejects a PortName change while
            // open, which lets Open switch to another port.
            if (_serialPort.IsOpen)
                _serialPort.Close();

            PortName = portname;

            _serialPort.PortName = PortName;
            _serialPort.BaudRate = 9600;
            _serialPort.Parity = Parity.None;
            _serialPort.DataBits = 8;
            _serialPort.StopBits = StopBits.One;
            _serialPort.Handshake = Handshake.None;
            _serialPort.RtsEnable = true;
            _serialPort.DtrEnable = true;
            // After 500 ms without a complete line, ReadLine throws a TimeoutException, which
            // ReadFromSerialPort logs and which ends the loop in ClearConnection.
            _serialPort.ReadTimeout = 500;
            _serialPort.WriteTimeout = 500;
            // ReadLine stops at "\r" and drops it; ReadFromSerialPort appends it again.
            _serialPort.NewLine = "\r";
            _serialPort.Open();
        }

        /// <summary>
        /// Port schließen
        /// </summary>
        public void Close()
        {
            if (!active)
                return;

            _serialPort.Close();
        }

        public void SetBaudrate(int baudrate)
        {
            // No active check here, so calling this before InitSerialPort dereferences a null
            // _serialPort.
            Log.Info($"Setting baudrate <{baudrate}> on port <{_serialPort.PortName}>");
            _serialPort.BaudRate = baudrate;
        }
        /// <summary>
        /// Daten lesen
        /// </summary>
        /// <param name="data"></param>
        public int ReadFromSerialPort(ref string data)
        {
            if (!active)
                return 0;

            try
            {
                data = _serialPort.ReadLine();
                // The terminator is restored so callers see the full line, e.g. "OK" becomes
                // "OK\r" and the method returns 3.
                data += "\r";

                return data.Length;
            }
            catch (TimeoutException)
            {
                Log.Info($"Timeout while reading from serial port <{_serialPort.PortName}>");
            }
            catch (Exception e)
            {
                Log.ErrorE($"Unexpected exception while reading from <{_serialPort.PortName}>", e);
            }

            // Reached on timeout or any other error; data keeps its previous content because the
            // assignment never happened.
            return 0;
        }

        /// <summary>
        /// Daten schreiben
        /// </summary>
        /// <param name="data"></param>
        public int WriteToSerialPort(string data)
        {
            if (!active)
                return 0;

            try
            {
                Log.Debug($"Sending data: {data.ToLiteral()}");
                _serialPort.Write(data);
                // Returns the number of characters in the string, not the number of encoded bytes
                // sent.
                return data.Length;
            }
            catch (Exception e)
            {
                Log.ErrorE($"Exception while writing to <{_serialPort.PortName}>", e);
            }

            return 0;
        }

        public void ClearConnection()
        {
            if (!active)
                return;

            try
            {
                string str;
                // Discards incoming lines until an empty line arrives or ReadLine throws. With no
                // pending data, the 500 ms timeout ends the loop, and that exit is also logged as
                // an error.
                do
                {
                    str = _serialPort.ReadLine();

                } while (str.Length > 0);
            }
            catch(Exception e)
            {
                Log.ErrorE($"Exception while clearing connection of <{_serialPort.PortName}>", e);
            }
        }
    }
}
