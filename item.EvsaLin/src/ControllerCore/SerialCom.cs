/*
 * Wraps a System.IO.Ports.SerialPort for line-based text exchange. InitSerialPort must run first,
 * because it creates the port and sets the active flag. Until then every member returns false or
 * 0, or does nothing, instead of touching the null port. Reads and writes swallow exceptions and
 * report 0 characters on failure.
 */
using System;
using System.IO.Ports;

namespace item.ControllerCore
{
    internal class SerialCom
    {
        public SerialPort _serialPort;
        public string PortName;
        private bool active;

        public SerialCom() {}

        public void InitSerialPort()
        {
            try
            {
                _serialPort = new SerialPort();
                active = true;
            }
            catch (Exception ex)
            {
                active = false;
                throw ex;
            }
        }

        public bool Connected
        {
            get{
                if (active == false)
                {
                    return false;
                }
                return _serialPort.IsOpen;
            }
        }

        public void Open(string portname)
        {
            if (!active) { return; }
            // Closing first lets Open switch to another port, since SerialPort refuses a PortName
            // change while open.
            if (_serialPort.IsOpen) { _serialPort.Close(); }
            PortName = portname;
            _serialPort.PortName = PortName;
            _serialPort.BaudRate = 9600;
            _serialPort.Parity = Parity.None;
            _serialPort.DataBits = 8;
            _serialPort.StopBits = StopBits.One;
            _serialPort.Handshake = Handshake.None;
            _serialPort.ReadTimeout = 200;
            _serialPort.WriteTimeout = 200;
            // ReadLine splits on carriage return, and the 200 ms timeouts end reads that get no
            // data.
            _serialPort.NewLine = "\r";
            _serialPort.Open();
        }

        public void Close()
        {
            if (active == false) { return; }
            _serialPort.Close();
        }

        public int ReadFromSerialPort(ref string data)
        {
            if (active == false)
            {
                return 0;
            }

            try
            {
                data = _serialPort.ReadLine();
                // ReadLine strips the carriage return, so it is added back: a received OK yields
                // OK\r and returns 3. On a timeout, data keeps its old value.
                data = data + "\r";
                return data.Length;
            }
            catch (Exception) { }
            return 0;
        }

        /// <summary>
        /// send a string
        /// </summary>
        /// <param name="data">data to send</param>
        ///<returns>characters that could be send; if an error occures 0 is returned</returns>
        public int WriteToSerialPort(string data)
        {

            if (active == false)
            {
                return 0;
            }

            try
            {
                _serialPort.Write(data);
                return data.Length;
            }
            catch (Exception) { }
            return 0;
        }

        /// <summary>
        /// clear the receiv buffer by reading lines until an empty line or a timeout
        /// </summary>
        public void ClearConnection()
        {
            if (active == false) { return; }
            try
            {
                string s;
                // Ends on the first empty line or when a read times out, and the timeout exception
                // is swallowed.
                do
                {
                    s = _serialPort.ReadLine();
                } while (s.Length > 0);
            }
            catch (Exception) {}
        }
    }
}
