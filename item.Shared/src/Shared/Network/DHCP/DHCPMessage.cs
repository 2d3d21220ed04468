using System;
using System.IO;

namespace item.Shared.Network.DHCP
{
    public class DHCPMessage
    {
        /// <summary>
        /// 240 is the size of the fixed header plus the 4-byte magic cookie, so the options start
        /// at this offset.
        /// </summary>
        public const int Offset = 240;
        public class DHCPData
        {
            /// <summary>
            /// IP Address
            /// </summary>
            public string IPAddr { get; set; }
            /// <summary>
            /// Subnet Mask
            /// </summary>
            public string SubMask { get; set; }
            /// <summary>
            /// Lease Time In Seconds
            /// </summary>
            public uint LeaseTime { get; set; }
            /// <summary>
            /// DHCP Server Name 
            /// </summary>
            public string ServerName { get; set; }
            /// <summary>
            /// my(server) IP address
            /// </summary>
            public string MyIP { get; set; }
            /// <summary>
            /// Router IP Address
            /// </summary>
            public string RouterIP { get; set; }
            /// <summary>
            /// Domain Name Server
            /// </summary>
            public string DomainIP { get; set; }
            /// <summary>
            /// Log Server IP Address
            /// </summary>
            public string LogServerIP { get; set; }
        }
        /// <summary>
        /// Define DHCP Package
        /// </summary>
        public class DHCPPackage
        {
            /// <summary>
            /// Operation Code (Request:1 , Reply:2)
            /// </summary>
            public byte D_op { get; set; }
            /// <summary>
            /// Hardware Address Type(1=ethernet)
            /// </summary>
            public byte D_htype { get; set; }
            /// <summary>
            /// Hardware Address Length
            /// </summary>
            public byte D_hlen { get; set; }
            /// <summary>
            /// Hops(always zero)
            /// </summary>
            public byte D_hops { get; set; }
            /// <summary>
            /// Transaction ID(4-Byte Random Number)
            /// </summary>
            public byte[] D_xid { get; set; }
            /// <summary>
            /// Seconds elapsed since client started trying to boot (2-Byte)
            /// </summary>
            public byte[] D_secs { get; set; }
            /// <summary>
            /// Flags (2-Byte)(Broadcast Flag 2-Byte)
            /// </summary>
            public byte[] D_flags { get; set; }
            /// <summary>
            /// Client IP Address
            /// </summary>
            public byte[] D_ciaddr { get; set; }
            /// <summary>
            /// Your IP Address
            /// </summary>
            public byte[] D_yiaddr { get; set; }
            /// <summary>
            /// Server IP Address
            /// </summary>
            public byte[] D_siaddr { get; set; }
            /// <summary>
            /// Gatway IP Address
            /// </summary>
            public byte[] D_giaddr { get; set; }
            /// <summary>
            /// Client Hardware Address(16-Byte)
            /// </summary>
            public byte[] D_chaddr { get; set; }
            /// <summary>
            /// Optional Server host name
            /// </summary>
            public byte[] D_sname { get; set; }
            /// <summary>
            /// Boot file Name(128-Byte)
            /// </summary>
            public byte[] D_file { get; set; }
            /// <summary>
            /// Magic cookie, using for DHCP
            /// </summary>
            public byte[] M_Cookie { get; set; }
            public byte[] D_options { get; set; }
        }
        public DHCPPackage Payload { get; set; }
        public DHCPData Data { get; set; }
        /// <summary>
        /// This parses a raw DHCP datagram in wire order, reading the fixed fields first and then
        /// all remaining bytes as options. Data starts empty and is filled in by the reply.
        /// </summary>
        public DHCPMessage(byte[] Data)
        {
            Payload = new DHCPPackage();
            this.Data = new DHCPData();
            using (var ms = new MemoryStream(Data, 0, Data.Length))
            using (var r = new BinaryReader(ms))
            {
                // Read errors are swallowed. ReadBytes returns shorter arrays at the end of the
                // stream, so a short packet leaves fields short or unset instead of throwing.
                try
                {
                    /*
                     * 
                     * Stream Sequnece
                     *  
                     */
                    Payload.D_op = r.ReadByte(); //Offset 0 (0 * 8)
                    Payload.D_htype = r.ReadByte(); //Offset 1 (1 * 8)
                    Payload.D_hlen = r.ReadByte(); //Offset 2 (2 * 8)
                    Payload.D_hops = r.ReadByte(); //Offset 3 (3 * 8)
                    Payload.D_xid = r.ReadBytes(4); //Offset 4 (4 * 8)
                    Payload.D_secs = r.ReadBytes(2); //Offset 8 (8 * 8)
                    Payload.D_flags = r.ReadBytes(2); //Offset 10 (10 * 8)
                    Payload.D_ciaddr = r.ReadBytes(4); //Offset 12 (12 * 8)
                    Payload.D_yiaddr = r.ReadBytes(4); //Offset 16 (16 * 8)
                    Payload.D_siaddr = r.ReadBytes(4); //Offset 20 (20 * 8)
                    Payload.D_giaddr = r.ReadBytes(4); //Offset 24 (24 * 8)
                    Payload.D_chaddr = r.ReadBytes(16); //Offset 28 (28 * 8)
                    Payload.D_sname = r.ReadBytes(64); //Offset 44 (44 * 8)
                    Payload.D_file = r.ReadBytes(128); //Offset 108 (108 * 8)
                    Payload.M_Cookie = r.ReadBytes(4); //Offset 236 (236 * 8)
                    // Data.Length minus 240 is the count of bytes left, for example 300 − 240 = 60
                    // option bytes. For a packet shorter than 240 bytes this count is negative,
                    // ReadBytes throws, and the catch leaves D_options null.
                    Payload.D_options = r.ReadBytes(Data.Length - Offset); //Offset 240 (240 * 8)

                }
                catch (Exception) { }
            }




        }
    }
}
