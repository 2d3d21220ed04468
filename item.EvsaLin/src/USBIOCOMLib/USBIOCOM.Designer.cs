namespace USBIOCOMLib
{
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute("004ab400-6ba5-44dd-bf19-aab5ad44cd65", "USBIOCOMLib._IUSBIOInterfaceEvents_ReadCompleteEventHandler")]
    public delegate void _IUSBIOInterfaceEvents_ReadCompleteEventHandler([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.IDispatch)] object Obj);
}
