/*
 * Unit kinds a ComObject value can carry: 29 members, numbered 0 to 28 in declaration order.
 * Inserting a member shifts every later number.
 */
namespace item
{
    namespace EvsaLin
    {
            public enum ComUnitType
            {
                NONE,
                TIME,
                POS,
                POSMM,
                SPEED,
                SPEEDRPM,
                ACCEL,
                CURRENT,
                TORQUE,
                TORQUESCALE,
                TORQUECONSTANT,
                FEEDCONSTANT,
                TORQUECHANGE,
                POWER,
                VOLT,
                TEMP,
                ROTORANGLE,
                PERCENT,
                RESISTANCE,
                /// <summary>
                /// WriteAllComObjectsToController sends an index-0 object only when its OutUnitType
                /// is this member.
                /// </summary>
                STRING,
                GAIN,
                SPEEDMMS,
                CURRENTEFF,
                POSL,
                POSH,
                ROTORANGLE1000,
                FACTOR,
                TORQUEFEEDFORWARD,
                IPADDRESS
            }
    }
}
