/*
 * Builds an identifier for the machine by taking the MD5 of its name, its OS description and the
 * first MAC address that NetHelper lists, then formatting the hash as grouped hex. The value is
 * computed on the first call and kept in a static field, which nothing shown resets.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;
using item.Shared.Network;

namespace item.Shared
{
    public static class MachineIdentity
    {
        private static string fingerPrint = string.Empty;

        public static string GetFingerprint()
        {
            if (string.IsNullOrEmpty(fingerPrint))
            {               
                // Any change to this text, or to which adapter NetHelper lists first, gives a
                // different fingerprint.
                fingerPrint = GetFingerprintHash("NAME >> " + Environment.MachineName + "OS >> " + OperatingSystem() + "\nMAC >> " + macId());
            }
            return fingerPrint;
        }

        // Returns a 16-byte mashed fingerprint
        private static String GetFingerprintHash(String s)
        {
            try
            {
                MD5 md5 = new MD5CryptoServiceProvider();
                ASCIIEncoding encoding = new ASCIIEncoding();
                byte[] bytes = encoding.GetBytes(s);
                return GetHexString(md5.ComputeHash(bytes));
            }
            catch (Exception)
            {
                return "0000-0000-0000-0000-0000-0000-0000-0000";
            }
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits, high nibble first, with a dash after every
        /// second byte except the last. The 16 MD5 bytes therefore become eight groups of four; for
        /// example, 0xAB 0x01 gives "AB01".
        /// </summary>
        private static string GetHexString(byte[] bt)
        {
            string s = string.Empty;
            for (int i = 0; i < bt.Length; i++)
            {
                byte b = (byte)bt[i];
                int n, n1, n2;
                n = (int)b;
                n1 = n & 15;
                n2 = (n >> 4) & 15;
                if (n2 > 9)
                    s += ((char)(n2 - 10 + (int)'A')).ToString();
                else
                    s += n2.ToString();
                if (n1 > 9)
                    s += ((char)(n1 - 10 + (int)'A')).ToString();
                else
                    s += n1.ToString();
                if ((i + 1) != bt.Length && (i + 1) % 2 == 0) s += "-";
            }
            return s;
        }

        private static string macId()
        {
            var macs = NetHelper.GetMACAddresses();            
            if (macs.Count > 0)
            {
                // Adapters are sorted by speed where supported, so this is the fastest adapter's
                // MAC.
                return macs[0];
            }
            return "empty";
        }

        public static string OperatingSystem()
        {
            return RuntimeInformation.OSDescription;
        }
    }
}
