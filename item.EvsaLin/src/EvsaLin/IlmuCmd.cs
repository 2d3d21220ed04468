/*
 * Lists controller commands as consecutive codes counting up from zero.
 */
namespace item.EvsaLin
{
    public enum IlmuCmd
    {
        /// <summary>
        /// Zero names the reset command, so a default IlmuCmd value means reset, not none.
        /// </summary>
        DeviceReset = 0x00000000,
        SaveData = 0x00000001,
        DeviceSetFactoryValuesAndReset = 0x00000002,
		SendAllValuesToController = 0x00000003,
		ReadAllValuesFromController = 0x00000004,
		RestoreTempObjectsAndDisconnect = 0x00000005,
		DeviceSetFactoryValuesWithoutCommParas = 0x00000006,
		EnableController = 0x00000007,
		DisableController = 0x00000008,
		ReadFromSD = 0x00000009,
		SaveToSD = 0x0000000A
    }
}
