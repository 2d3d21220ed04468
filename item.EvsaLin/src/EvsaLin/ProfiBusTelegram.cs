/*
 * Data containers for a PROFIBUS exchange. A package pairs the telegram from the SPS with the one
 * from the controller, and each telegram maps its data slots to descriptors that give parameter
 * number, subindex, data type, offset, length, name and value.
 */
using System;
using System.Collections.Generic;

namespace item.EvsaLin
{
    public class TelegramPackage
    {
        public TelegramStructure TelegramFromSPS = null;
        public TelegramStructure TelegramFromController = null;
    }

    public class TelegramStructure
    {
        public ProfiBusTelegramType TelegramType = ProfiBusTelegramType.Unknown;
        public Dictionary<ProfiBusDataSlot, TelegramDataSlot> Structure = new Dictionary<ProfiBusDataSlot, TelegramDataSlot>();
        public string DataString = "";
    }

    public class TelegramDataSlot
    {
        public ProfiBusDataSlot Slot;
        public ProfiBusPNU PNU;
        public int SubIndex;
        public Type DataType;

        public uint Offset;
        public uint Length;

        public string Name;
        public object Value;
    }
}
