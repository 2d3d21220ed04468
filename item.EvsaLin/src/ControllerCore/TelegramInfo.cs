using System;
using System.Collections.Generic;

namespace item.ControllerCore
{
    /// <summary>
    /// Telegram package from the ProfiBusLogger
    /// </summary>
    public class TelegramPackage
    {
        /// <summary>
        /// Telegram sent by the PLC
        /// </summary>
        public TelegramStructure TelegramFromSPS;

        /// <summary>
        /// Telegram sent by the controller
        /// </summary>
        public TelegramStructure TelegramFromController;
    }
    /// <summary>
    /// Contains object dictionaries for parsing data strings
    /// </summary>
    public class TelegramStructure
    {
        /// <summary>
        /// Telegram Class (Config, Data)
        /// </summary>
        public ProfiBusTelegramType TelegramType = ProfiBusTelegramType.Unknown;

        /// <summary>
        /// Dictionary with Index
        /// </summary>
        public Dictionary<ProfiBusDataSlot, TelegramDataSlot> Structure = new Dictionary<ProfiBusDataSlot, TelegramDataSlot>();

        /// <summary>
        /// Datastring of this Telegram, as-is
        /// </summary>
        public string DataString = "";
    }
    /// <summary>
    /// Contains Slot Data as described in Devicemaster
    /// </summary>
    public class TelegramDataSlot
    {
        /// <summary>
        /// Slot Index in a Packet
        /// </summary>
        public ProfiBusDataSlot Slot;

        /// <summary>
        /// PNU
        /// </summary>
        public ProfiBusPNU PNU;

        /// <summary>
        /// Subindex of the dataslot
        /// </summary>
        public int SubIndex;

        /// <summary>
        /// Datatype
        /// </summary>
        public Type DataType;

        /// <summary>
        /// Offset inside the Packet
        /// </summary>
        public uint Offset;

        /// <summary>
        /// Length on Datastring
        /// </summary>
        public uint Length;

        /// <summary>
        /// Name of the Dataobject
        /// </summary>
        public string Name;

        /// <summary>
        /// Value from the Datastring
        /// </summary>
        public object Value;
    }
}
