using System;
using System.Text;

namespace TeltaTro.MiPro.MIGGAClient
{

    ///<summary>
    /// TEA block decryption
    ///</summary>
        internal static class TEADecryptor
    {
             /// <summary>
            /// Sets the decryption key and then decrypts the string
            /// </summary>
            /// <param name="Data">Hexadecimal string to decrypt</param>
            /// <param name="Key">16 Character Decryption Key</param>
            /// <returns> ASCII string of the decrypted data</returns> 
        public static string Decrypt(string Data, string Key)
        {
            uint[] K = FormatKey(Key);

            int j = 0;
            uint[] v = new uint[2];
            // The buffer is larger than needed. 32 hex characters give an 8-byte buffer of which 4
            // bytes are filled, and the unused zero bytes are trimmed on return.
            byte[] retValue = new byte[(Data.Length / 8) * 2];

            for (int i = 0; i < Data.Length; i += 16)
            {
                v[0] = Convert.ToUInt32(Data.Substring(i, 8), 16);
                v[1] = Convert.ToUInt32(Data.Substring(i + 8, 8), 16);
                decode(v, K);
                retValue[j++] = (byte)v[0];
                retValue[j++] = (byte)v[1];
            }

            return Encoding.ASCII.GetString(retValue, 0, retValue.Length).Trim('\0');
        }

        /// <summary> 
        /// TEA decode function 
        /// </summary> 
        /// <param name="v">v is N-word data block to be decrypted</param> 
        /// <param name="k">k is 4-word key</param> 
        private static void decode(uint[] v, uint[] k)
        {
            uint n = 32;
            uint sum;

            uint v0 = v[0],
                v1 = v[1];

            uint delta = 0x9E3779B9;

            // delta << 5 equals delta × 32 with uint wrap-around, the sum after 32 rounds, so the
            // rounds below are undone in reverse order.
            sum = delta << 5;

            while (n-- > 0)
            {
                v1 -= ((v0 << 4) + k[2]) ^ (v0 + sum) ^ ((v0 >> 5) + k[3]);
                v0 -= ((v1 << 4) + k[0]) ^ (v1 + sum) ^ ((v1 >> 5) + k[1]);
                sum -= delta;
            }

            v[0] = v0;
            v[1] = v1;
        }

        private static uint ConvertStringToUInt(string Input)
        {
            // Little-endian: the first character goes into the lowest byte of the word.
            return (uint)Input[0] + (((uint)Input[1]) << 8) + (((uint)Input[2]) << 16) + (((uint)Input[3]) << 24);
        }

        private static uint[] FormatKey(string Key)
        {
            // An empty key is rejected. Any other length is padded with spaces or cut to 16
            // characters.
            if (Key.Length == 0)
                throw new ArgumentException("Key must be between 1 and 16 characters in length");

            // Key will always be at least 16 char's
            // if it is longer than 16 char it is truncated
            Key = Key.PadRight(16, ' ').Substring(0, 16);

            uint[] Value = new uint[4];
            int i = 0;

            for (int j = 0; j < Key.Length; j += 4)
            {
                Value[i++] = ConvertStringToUInt(Key.Substring(j, 4));
            }

            return Value;
        }                   
    }
}
