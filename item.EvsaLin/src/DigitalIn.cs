/*
 * Numbers the digital inputs Din0 to Din8 as 1 to 9, not as bit masks.
 */
namespace item
{
    namespace EvsaLin
    {
            public enum DigitalIn
            {
                Din0 = 1,
                Din1,
                Din2,
                Din3,
                Din4,
                Din5,
                Din6,
                Din7,
                Din8
            }
    }
}
