/*
 * Holds one ProfiBus parameter entry: its PNU, subindex, display name, value type and read-only
 * flag, with no behavior.
 */
using System;
using item.Shared;
using System.Xml.Serialization;

namespace item.ControllerCore
{

    public class PNUDescription
    {
        public ProfiBusPNU PNU;
        public int SubIndex;
        public string DisplayName;
        public Type Type;
        public Boolean IsReadOnly;
    }
}
