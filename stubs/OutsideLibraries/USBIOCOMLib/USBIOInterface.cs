// Stand-in for the USBIO COM driver interop (USBIOCOMLib, USBIOCOM64.dll from the driver package):
// only the members USBCom calls. It has no driver behind it, so it finds no USB device and every
// device operation reports an error status; a connect with AUTO falls through to RS232 and UDP.
namespace USBIOCOMLib
{
    public delegate void _IUSBIOInterfaceEvents_ReadCompleteEventHandler(object Obj);

    public class USBIOInterface
    {
        const int NO_DEVICE = unchecked((int)0xE000001C);

#pragma warning disable CS0067 // raised only by a driver
        public event _IUSBIOInterfaceEvents_ReadCompleteEventHandler ReadComplete;
#pragma warning restore CS0067

        public void EnumerateDevices(string GUIDDriverInterface, out int NumberOfDevices) => NumberOfDevices = 0;
        public void OpenDevice(int DeviceNumber, out int Status) => Status = NO_DEVICE;
        public void AddInterface(int InterfaceIndex, int AlternateSettingIndex, int MaximumTransferSize, out int Status) => Status = NO_DEVICE;
        public void SetConfiguration(int ConfigurationIndex, out int Status) => Status = NO_DEVICE;
        public void Bind(byte EndpointAddress, out int Status) => Status = NO_DEVICE;
        public void StartReading(int SizeOfBuffer_IN, int NumberOfBuffers_IN, int MaxErrorCount_IN, out int Status) => Status = NO_DEVICE;
        public void StartWriting(int SizeOfBuffer_IN, int NumberOfBuffers_IN, int MaxErrorCount_IN, int WriteStatus_IN, out int Status) => Status = NO_DEVICE;
        public void StopReading() { }
        public void StopWriting() { }
        public void Unbind(out int Status) => Status = NO_DEVICE;
        public void CloseDevice() { }
        public void UnconfigureDevice(out int Status) => Status = NO_DEVICE;
        public void DeleteInterfaces() { }
        public void WriteData(ref System.Array Buffer, int UserId, out int Status) => Status = NO_DEVICE;
        public void ReadData(ref System.Array Buffer, out int ByteCount, out int Status) { ByteCount = 0; Status = NO_DEVICE; }
    }
}
