namespace item.Shared.Network.DHCP
{
    /// <summary>
    /// Values of DHCP option 53 (RFC 2132).
    /// </summary>
    public enum DHCPMessageType : byte
    {
        DHCPDISCOVER = 1,
        DHCPOFFER = 2,
        DHCPREQUEST = 3,
        DHCPDECLINE = 4,
        DHCPACK = 5,
        DHCPNAK = 6,
        DHCPRELEASE = 7,
        DHCPINFORM = 8
    }

    /// <summary>
    /// Option codes of the DHCP options field (RFC 2132).
    /// </summary>
    public enum DHCPOptions : byte
    {
        SubnetMask = 1,
        Router = 3,
        DomainNameServer = 6,
        LogServer = 7,
        DomainName = 15,
        NetBIOSoverTCPIPNameServer = 44,
        IPAddressLeaseTime = 51,
        DHCPMessageType = 53,
        ServerIdentifier = 54,
        ParameterRequestList = 55,
        RenewalTimeValue_T1 = 58,
        RebindingTimeValue_T2 = 59
    }
}
