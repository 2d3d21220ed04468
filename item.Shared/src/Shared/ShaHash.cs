/*
 * Produces and checks SHA-256 digests of text as hex strings. Get and Verify each create and
 * dispose their own hasher, and both use GetHash, which hashes the UTF-8 bytes and writes
 * lowercase hex. Every comparison ignores case, so an uppercase stored hash still matches.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace item.Shared
{
    public static class ShaHash
    {

        /// <summary>
        /// Null or empty input returns an empty string instead of a digest.
        /// </summary>
        public static string Get(string data)
        {
            string hash = "";
            if (data != null && data != "")
            {
                using (SHA256 sha256Hash = SHA256.Create())
                {
                    hash = GetHash(sha256Hash, data);
                }
            }
            return hash;
        }

        public static bool Verify(string data, string hash)
        {
            bool ver = false;
            using (SHA256 sha256Hash = SHA256.Create())
            {
                // The input is always hashed before comparing, including an empty string, unlike
                // Get.
                ver = VerifyHash(sha256Hash, data, hash);
            }
            return ver;
        }

        /// <summary>
        /// Plain ordinal equality ignoring case, with no hashing; two nulls count as equal.
        /// </summary>
        public static bool Compare(string hashOne, string hashTwo)
        {
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;
            if (0 == comparer.Compare(hashOne, hashTwo))
            {
                return true;
            }
            return false;
        }

        // Hash an input string and return the hash as
        // a 64 character hexadecimal string.
        static string GetHash(HashAlgorithm hashAlgorithm, string input)
        {

            // Convert the input string to a byte array and compute the hash.
            byte[] data = hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            var sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // "x2" writes two lowercase digits per byte, so the 32-byte digest becomes 64
                // characters.
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        // Verify a hash against a string.
        static bool VerifyHash(HashAlgorithm hashAlgorithm, string input, string hash)
        {
            // Hash the input.
            var hashOfInput = GetHash(hashAlgorithm, input);

            // Create a StringComparer an compare the hashes.
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;

            if (0 == comparer.Compare(hashOfInput, hash))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
