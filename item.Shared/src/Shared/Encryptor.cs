using System;

namespace item.Shared
{
    /// <summary>
    /// Scrambles a data stream with a key so that it can't be read on the wire; both ends hold the
    /// same key. Each byte is XORed with the key byte and the previous plain byte.
    /// </summary>
    public static class Encryptor
    {
        public static byte[] ObfuscateDataStream(byte[] data, byte[] key)
        {
            byte[] result = new byte[data.Length];
            byte previous = 0;
            for (int i = 0; i < data.Length; i++)
            {
                result[i] = (byte)(data[i] ^ key[i % key.Length] ^ previous);
                previous = data[i];
            }
            return result;
        }

        public static byte[] DeobfuscateDataStream(byte[] data, byte[] key)
        {
            byte[] result = new byte[data.Length];
            byte previous = 0;
            for (int i = 0; i < data.Length; i++)
            {
                result[i] = (byte)(data[i] ^ key[i % key.Length] ^ previous);
                previous = result[i];
            }
            return result;
        }
    }
}
