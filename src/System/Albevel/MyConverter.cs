/*
 * Provides static helpers that read and write single bits of unsigned integers and that turn bytes
 * into hex text and back. Bit number 0 is always the least significant bit. AnimalTransponder
 * builds and parses its frames entirely through these bit calls.
 */
using System;

using System.Text;

namespace System.Albevel
{
    class MyConverter
    {//GetBitStatus
        /// <summary>
        /// The byte, UInt16 and UInt32 overloads build their mask with an int shift, which C#
        /// limits to a count of 0 to 31. The UInt64 overloads shift 1UL instead, so bits 32 to 63
        /// are reachable there.
        /// </summary>
        public static bool GetBitStatus(byte data, int bitno)
        {//bit7~bit0→0x80~0x01           
            bool result = false; if ((data & (1 << (bitno))) != 0) result = true; return result;
        }

        public static bool GetBitStatus(UInt16 data, int bitno) 
        {//bit15~bit0→0x8000~0x0001           
            bool result = false; if ((data & (1 << (bitno))) != 0) result = true; return result;
        }

        public static bool GetBitStatus(UInt32 data, int bitno) 
        {//bit31~bit0→0x80000000~0x00000001           
            bool result = false; if ((data & (1 << (bitno))) != 0) result = true; return result;
        }

        public static bool GetBitStatus(UInt64 data, int bitno) 
        {//bit63~bit0→0x8000000000000000~0x0000000000000001           
            bool result = false; if ((data & (1UL << (bitno))) != 0) result = true; return result;
        }

        //SetBitStatus
        public static void SetBitStatus(ref byte data, int bitno, bool toset)
        {
            // Setting ORs the mask in and clearing ANDs its complement, so all other bits stay
            // unchanged. Example: data 0x01, bitno 7, true gives 0x81.
            if (toset) data = (byte)(data | (1 << (bitno)));//set bit status
            else data = (byte)(data & ~(1 << (bitno))); //clear bit
        }

        public static void SetBitStatus(ref UInt16 data, int bitno, bool toset)
        {
            if (toset) data = (UInt16)(data | (1 << (bitno)));//set bit status
            else data = (UInt16)(data & ~(1 << (bitno))); //clear bit
        }

        public static void SetBitStatus(ref UInt32 data, int bitno, bool toset)
        {
            if (toset) data = (UInt32)(data | (1 << (bitno)));//set bit status
            else data = (UInt32)(data & ~(1 << (bitno))); //clear bit
        }

        public static void SetBitStatus(ref UInt64 data, int bitno, bool toset)
        {
            if (toset) data = data | (1UL << (bitno));//set bit status
            else data = data & ~(1UL << (bitno)); //clear bit
        }

        //16进制字符串转16进制字节数组
        public static byte[] strToHexByte(string hexString)
        {
            // Spaces are dropped, and each pair of characters is parsed as one base-16 byte, so
            // "0A 1B" gives {0x0A, 0x1B}.
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
                hexString += "0";
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            return returnBytes;
        }

        //字节数组转16进制字符串
        public static string byteToHexStr(byte[] bytes)
        {
            // Each byte becomes two uppercase digits, so {0x0A, 0xFF} gives "0AFF". Null gives an
            // empty string.
            string returnStr = "";
            if (bytes != null)
                for (int i = 0; i < bytes.Length; i++)
                    returnStr += bytes[i].ToString("X2");
            return returnStr;
        }

        public static string ToHex(string s, string charset, bool fenge)
        {
            // An odd character count gets a space appended before encoding. Each byte of the named
            // charset's encoding is then written as two hex digits and lowercased, with commas
            // between bytes when fenge is true: "AB" in ASCII gives "4142", or "41,42".
            if ((s.Length % 2) != 0)
            { s += " "; }
            System.Text.Encoding chs = System.Text.Encoding.GetEncoding(charset);
            byte[] bytes = chs.GetBytes(s);
            string str = "";
            for (int i = 0; i < bytes.Length; i++)
            {
                str += string.Format("{0:X2}", bytes[i]);
                if (fenge && (i != bytes.Length - 1))
                { str += string.Format("{0}", ","); }
            }
            return str.ToLower();
        }

        public static string UnHex(string hex, string charset)
        {
            // Commas, newlines, backslashes and spaces are removed before parsing. Null throws
            // ArgumentNullException, and any pair that is not hex throws ArgumentException. The
            // parsed bytes are decoded with the named charset.
            if (hex == null)
                throw new ArgumentNullException("hex");
            hex = hex.Replace(",", "");
            hex = hex.Replace("\n", "");
            hex = hex.Replace("\\", "");
            hex = hex.Replace(" ", "");
            if (hex.Length % 2 != 0)
            { hex += "0"; }
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                try
                { bytes[i] = byte.Parse(hex.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber); }
                catch
                { throw new ArgumentException("hex is not a valid hex number!", "hex"); }
            }
            return System.Text.Encoding.GetEncoding(charset).GetString(bytes);
        }
    }
}
