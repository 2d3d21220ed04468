using System.Text;


namespace item.EvsaLin
{
	/// <summary>
	/// AutoIP Package Header
	/// </summary>
	public class AutoIPHeader
	{
		/// <summary>
		/// Fixed Name: MTXMULTICAST...
		/// </summary>
		public char[] caName = "MTXMULTICAST  ".ToCharArray();

		/// <summary>
		/// 58u packet size in bytes
		/// </summary>
		public uint ulLength = 58;
		/// <summary>
		/// type and model of item.Controller
		/// </summary>
		public uint ulHWTypeId;

		/// <summary>
		/// 0 = Broadcast
		/// Otherwise is empty
		/// </summary>
		public byte[] ucaDestinationId = new byte[16];
		/// <summary>
		/// see item.EvsaLin.AutoIPPackageType
		/// </summary>
		public int lCommand = 1;
		/// <summary>
		/// 1 Version eGate 3.0
		/// </summary>
		public ushort usCommandVersion = 1;

		/// <summary>
		/// a random generated ID
		/// </summary>
		public uint ulPacketId;
		/// <summary>
		/// Default: 0
		/// </summary>
		public uint ulSegmentIndex;
		/// <summary>
		/// Default 1
		/// </summary>
		public uint ulSegmentCount;

		public short sErrorCode;

		private static Random rand = new Random();
		

		#region Methodes

		/// <summary>
		/// Serialize a package with a giving type
		/// </summary>
		/// <remarks>this package is not filled up with other data! <br />
		/// if type is AutoIPDiscover then the item.Controller may not respond without object data</remarks>
		public static byte[] GetPackage(AutoIPPackageType type)
		{
			// The random value covers the full uint range except 0x7FFFFFFF, because the upper
			// bound of Next is exclusive.
			return new AutoIPHeader
			{
				lCommand = (int)type,
				ulPacketId = (uint)AutoIPHeader.rand.Next(int.MinValue, int.MaxValue),
			}.Serialize();
		}

		/// <summary>
		/// Serialize Class to Byte array
		/// </summary>
		public byte[] Serialize()
		{
			using (MemoryStream stream = new MemoryStream(58))
			using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
			{
				// Exactly 14 characters are written, so the name must stay 14 ASCII characters
				// long for the 58-byte layout to hold.
				writer.Write(this.caName, 0, 14);

				// BinaryWriter writes little-endian, so the device must read multi-byte fields in
				// that byte order.
				writer.Write(this.ulLength);
				writer.Write(this.ulHWTypeId);
				// Written without a length prefix; the array must stay 16 bytes long or every
				// later offset shifts.
				writer.Write(this.ucaDestinationId);
				writer.Write(this.ulPacketId);
				writer.Write(this.ulSegmentIndex);
				writer.Write(this.ulSegmentCount);
				writer.Write(this.lCommand);
				writer.Write(this.usCommandVersion);
				writer.Write(this.sErrorCode);

				return stream.ToArray();

			}
		}


		#endregion

		#region Static Methodes


		/// <summary>
		/// Deserialize a byte array to AutoIP Package Header
		/// </summary>
		public static AutoIPHeader? Deserialize(byte[] source)
		{
			// 58 bytes, the same total that Serialize writes and the ulLength default.
			if (source.Length != (14 + 4 + 4 + 16 + 4 + 4 + 4 + 4 + 2 + 2))
				return null;


			AutoIPHeader header = new AutoIPHeader();

			using (MemoryStream stream = new MemoryStream(source))
			using (BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.UTF8))
			{
				// The 14 ASCII name characters each take one UTF-8 byte, which keeps the name at
				// offsets 0 to 13.
				header.caName = reader.ReadChars(14);
				var sample = "MTXMULTICAST  ".ToCharArray();
				for (int i = 0; i < 14; i++)
				{
					// Any packet whose name differs from the fixed marker is rejected as not
					// belonging to this protocol.
					if (sample[i] != header.caName[i])
						return null;
				}


				header.ulLength = reader.ReadUInt32();
				header.ulHWTypeId = reader.ReadUInt32();
				header.ucaDestinationId = reader.ReadBytes(16);
				header.ulPacketId = reader.ReadUInt32();
				header.ulSegmentIndex = reader.ReadUInt32();
				header.ulSegmentCount = reader.ReadUInt32();
				// Fields are read in the same order Serialize writes them: segment fields and
				// packet ID come before the command, unlike the field declaration order.
				header.lCommand = reader.ReadInt32();
				header.usCommandVersion = reader.ReadUInt16();
				header.sErrorCode = reader.ReadInt16();
				return header;
			}
		}
		#endregion
	}

	/// <summary>
	/// Complete item.Network Object
	/// </summary>
	public class AutoIPUploadNetInfo
	{	
		/// <summary>
		/// MAC address of item.Network
		/// </summary>
		public byte[] ucaMACAddress = new byte[6];


		/// <summary>
		/// 0: IPv4, 1: IPv6
		/// </summary>
		public int iIPAddressType;


		/// <summary>
		/// IPv4 Static
		/// </summary>
		public byte[] ucaIPv4StaticAddress = new byte[4];
		/// <summary>
		/// IPv4 Static
		/// </summary>
		public byte[] ucaIPv4StaticNetmask = new byte[4];
		/// <summary>
		/// IPv4 Static
		/// </summary>
		public byte[] ucaIPv4StaticGateway = new byte[4];


		/// <summary>
		/// IPv4 Static
		/// </summary>
		public byte[] ucaIPv4StaticDNS = new byte[4];


		/// <summary>
		/// IPv6 Static
		/// </summary>
		public byte[] ucaIPv6StaticAddr = new byte[16];
		/// <summary>
		/// IPv6 Static
		/// </summary>
		public byte[] ucaIPv6StaticNetmask = new byte[16];
		/// <summary>
		/// IPv6 Static
		/// </summary>
		public byte[] ucaIPv6StaticGateway = new byte[16];

		/// <summary>
		/// IPv6 Static
		/// </summary>
		public byte[] ucaIPv6StaticDNS = new byte[16];


		public byte[] ucaIPv4Address = new byte[4];
		
		
		public byte[] ucaIPv4Netmask = new byte[4];
		
		
		public byte[] ucaIPv4Gateway = new byte[4];
		
		
		public byte[] ucaIPv4DNS = new byte[4];



		public byte[] ucaIPv6Addr = new byte[16];

	
		public byte[] ucaIPv6Netmask = new byte[16];
	
	
		public byte[] ucaIPv6Gateway = new byte[16];
	

		public byte[] ucaIPv6DNS = new byte[16];

	

		public int iTTL;
	
	
		public byte caConnectionState;

	
		public byte[] caDeviceType = new byte[12];

	
		public byte[] caSerialNumber = new byte[64];

	
		public int iApplicationType;

	
		public uint ulApplicationVersion;

	
		public uint ulApplicationVersionRevision;

	
		public byte[] caGenericInfo = new byte[12];

	
		public byte[] caDeviceName = new byte[128];

	
		public uint ulPortNrRef;

	
		public uint ulPortNrAct;



		public static AutoIPUploadNetInfo? Deserialize(byte[] source)
		{
			// Layout total: 6 MAC + 4 type + 16 and 64 for the static IPv4 and IPv6 sets + 16 and
			// 64 for the current sets + 4 TTL + 1 state + 12 + 64 + 4 + 4 + 4 + 12 + 128 + 4 + 4 =
			// 411.
			if (source.Length != 411)
				return null;

			AutoIPUploadNetInfo info = new AutoIPUploadNetInfo();

			using (MemoryStream stream = new MemoryStream(source))
			using (BinaryReader reader = new BinaryReader(stream))
			{
				// Field order and sizes must match the sender exactly; there are no separators, so
				// one wrong width misreads every later field.
				info.ucaMACAddress = reader.ReadBytes(6);
				info.iIPAddressType = reader.ReadInt32();
				info.ucaIPv4StaticAddress = reader.ReadBytes(4);
				info.ucaIPv4StaticNetmask = reader.ReadBytes(4);
				info.ucaIPv4StaticGateway = reader.ReadBytes(4);
				info.ucaIPv4StaticDNS = reader.ReadBytes(4);
				info.ucaIPv6StaticAddr = reader.ReadBytes(16);
				info.ucaIPv6StaticNetmask = reader.ReadBytes(16);
				info.ucaIPv6StaticGateway = reader.ReadBytes(16);
				info.ucaIPv6StaticDNS = reader.ReadBytes(16);
				info.ucaIPv4Address = reader.ReadBytes(4);
				info.ucaIPv4Netmask = reader.ReadBytes(4);
				info.ucaIPv4Gateway = reader.ReadBytes(4);
				info.ucaIPv4DNS = reader.ReadBytes(4);
				info.ucaIPv6Addr = reader.ReadBytes(16);
				info.ucaIPv6Netmask = reader.ReadBytes(16);
				info.ucaIPv6Gateway = reader.ReadBytes(16);
				info.ucaIPv6DNS = reader.ReadBytes(16);
				info.iTTL = reader.ReadInt32();
				// A single byte, so the next field starts at an odd offset with no padding.
				info.caConnectionState = reader.ReadByte();
				info.caDeviceType = reader.ReadBytes(12);
				info.caSerialNumber = reader.ReadBytes(64);
				info.iApplicationType = reader.ReadInt32();
				info.ulApplicationVersion = reader.ReadUInt32();
				info.ulApplicationVersionRevision = reader.ReadUInt32();
				info.caGenericInfo = reader.ReadBytes(12);
				// Fixed-size byte buffers; text in them may be padded and is not decoded here.
				info.caDeviceName = reader.ReadBytes(128);
				info.ulPortNrRef = reader.ReadUInt32();
				info.ulPortNrAct = reader.ReadUInt32();

				return info;
			}
		}
	}
}
