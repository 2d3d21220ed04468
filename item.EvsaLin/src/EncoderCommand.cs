/*
 * Lists the encoder commands; every nonzero value is a single power of two.
 */
namespace item
{
    namespace EvsaLin
    {
            public enum EncoderCommand
            {
                /// <summary>
                /// The value 0 sets no bit, unlike every other command.
                /// </summary>
                SHUTDOWN_SERIAL = 0,
                LOAD_PARAMETERS_AND_INIT_POS = 1,
                SAVE_PARAMETERS = 2,
                UNKNOWN1 = 4,
                UNKNOWN2 = 8,
                SET_POSITION_OFFSET_AND_SAVE_PARAMETERS = 16,
                UNKNOWN3 = 32,
                UNKNOWN4 = 64,
                UNKNOWN5 = 128,
                START_DATA_TRANSFER = 256,
                FORMAT_RESOLVER_MEMORY = 512
            }
    }
}
