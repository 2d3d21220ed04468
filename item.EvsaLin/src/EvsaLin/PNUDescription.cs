/*
 * Plain data record describing one PNU-addressed parameter, its sub-index, display name, value
 * type and whether it is read-only.
 */
using System;

namespace item.EvsaLin
{
    public class PNUDescription
    {
        public ProfiBusPNU PNU;
        public int SubIndex;
        public string DisplayName;
        public Type Type;
        public bool IsReadOnly;
    }
}
