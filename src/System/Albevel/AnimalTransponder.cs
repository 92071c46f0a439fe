/*
 * Converts an animal tag between its fields and its bit layouts. Data64bit_Decoder unpacks an
 * 8-byte block into the five public fields, and Data128bit_Encoder packs those fields into a new
 * 16-byte frame with forced separator bits and a checksum from FDXB_CRC16. Both work one bit at a
 * time through MyConverter and share only the five fields.
 */
namespace System.Albevel
{
    public class AnimalTransponder//128bit数据格式
    {
        public bool AnimalFlag;//bit81
        public ushort ReservedData;//bit66-80
        public bool DataBlock;//bit65
        /// <summary>
        /// Only bits 9..0 are decoded or encoded, so the largest value that fits is 1023.
        /// </summary>
        public ushort CountryCode;//bit54-64
        /// <summary>
        /// Only the low 38 bits are carried, so values up to 274877906943 fit.
        /// </summary>
        public ulong NationalCode;//bit11-52

        public AnimalTransponder()
        {
            AnimalFlag = false;
            ReservedData = 0;
            DataBlock = false;
            CountryCode = 0;
            NationalCode = 0;
        }

        public AnimalTransponder(bool animalflag, ushort reserved, bool datablock, ushort countrycode, ulong nationalcode)
        {
            AnimalFlag = animalflag;
            ReservedData = reserved;
            DataBlock = datablock;
            CountryCode = countrycode;
            NationalCode = nationalcode;
        }

        /// <summary>
        /// Needs at least 8 bytes. Stream position i is bit 7 - i % 8 of byte 7 - i / 8, so bit 7
        /// of data64bit[7] comes first, and each field is filled most significant bit first.
        /// Example: i = 16 is bit 7 of byte 5, which becomes CountryCode bit 9.
        /// </summary>
        public void Data64bit_Decoder(byte[] data64bit)
        {//8bytes
            int i=0;
            AnimalFlag = MyConverter.GetBitStatus(data64bit[7], 7);
            ReservedData = 0;
            for (i = 1; i < 15; i++)//14bit
            {
                MyConverter.SetBitStatus(ref ReservedData, 14 - i, MyConverter.GetBitStatus(data64bit[7 - (i / 8)], 7 - (i % 8)));
            }
            DataBlock = MyConverter.GetBitStatus(data64bit[6], 0);
            CountryCode = 0;
            for (i = 16; i < 26; i++)//10bit
            {
                MyConverter.SetBitStatus(ref CountryCode, 9 - (i - 16), MyConverter.GetBitStatus(data64bit[7 - (i / 8)], 7 - (i % 8)));
            }
            NationalCode = 0;
            for (i = 26; i < 64; i++)
            {
                MyConverter.SetBitStatus(ref NationalCode, 37 - (i - 26), MyConverter.GetBitStatus(data64bit[7 - (i / 8)], 7 - (i % 8)));
            }//38bit
        }

        /// <summary>
        /// Runs a bit-reflected CRC-16 with polynomial 0x8408 and start value 0, taking each byte
        /// least significant bit first; an empty array gives 0. The last loop swaps bit i with bit
        /// 15 - i, which reverses all 16 bits, so 0x0001 is returned as 0x8000.
        /// </summary>
        public ushort FDXB_CRC16(byte[] buf)
        {
            ushort buf_c = 0;
            for (int i = 0; i < buf.Length; i++)
            {
                buf_c ^= buf[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((buf_c & 1) == 1)
                        buf_c = (ushort)((buf_c >> 1) ^ 0x8408);
                    else
                        buf_c >>= 1;
                }
            }
            for (int i = 0; i < 8; i++)
            {
                bool highBit = MyConverter.GetBitStatus(buf_c, 15 - i);
                bool lowBit = MyConverter.GetBitStatus(buf_c, i);
                MyConverter.SetBitStatus(ref buf_c, 15 - i, lowBit);
                MyConverter.SetBitStatus(ref buf_c, i, highBit);
            }
            return buf_c;
        }

        public byte[] Data128bit_Encoder()
        {//128bit,16bytes
            byte[] buf16 = new byte[16], buf8 = new byte[8];
            int i = 0, j = 0;
            ushort buf16_c = 0;
            //Header
            buf16[0] = 0; buf16[1] = 0x20;
            //NationalCode
            for (i = 11; i < 53; i++)
            {
                // Positions where i - 10 is a multiple of 9 (10, 19, 28 and so on up to 127) are
                // separators forced to 1. j advances only on the other positions, so the 42
                // positions here hold 38 NationalCode bits, least significant first.
                if ((i - 10) % 9 == 0) MyConverter.SetBitStatus(ref buf16[i / 8], 7 - (i % 8), true);
                else
                {
                    MyConverter.SetBitStatus(ref buf16[i / 8], 7 - (i % 8), MyConverter.GetBitStatus(NationalCode, j));
                    j += 1;
                }
            }
            j = 0;
            for (i = 53; i < 65; i++)//CountryCode
            {
                if ((i - 10) % 9 == 0) MyConverter.SetBitStatus(ref buf16[i / 8], 7 - (i % 8), true);
                else
                {
                    MyConverter.SetBitStatus(ref buf16[i / 8], 7 - (i % 8), MyConverter.GetBitStatus(CountryCode, j));
                    j += 1;
                }
            }
            i = 65; MyConverter.SetBitStatus(ref buf16[i / 8], 7 - (i % 8), DataBlock); j = 0;
            for (i = 66; i < 81; i++)//ReservedData
            {
                if ((i - 10) % 9 == 0) MyConverter.SetBitStatus(ref buf16[i / 8], 7 - (i % 8), true);
                else
                {
                    MyConverter.SetBitStatus(ref buf16[i / 8], 7 - (i % 8), MyConverter.GetBitStatus(ReservedData, j));
                    j += 1;
                }
            }
            i = 81; MyConverter.SetBitStatus(ref buf16[i / 8], 7 - (i % 8), AnimalFlag);
            i = 82; MyConverter.SetBitStatus(ref buf16[i / 8], 7 - (i % 8), true);
            //Check: crc16 over the 64 data bits
            j = 0;
            // Collects the 64 non-separator bits of positions 11 to 82 into buf8, in order, with
            // the first one going into bit 0 of buf8[0]. This way the CRC covers exactly the data
            // fields and none of the separators.
            for (i = 11; i < 83; i++)
            {
                if ((i - 10) % 9 != 0)
                {
                    MyConverter.SetBitStatus(ref buf8[j / 8], j % 8, MyConverter.GetBitStatus(buf16[i / 8], 7 - (i % 8)));
                    j += 1;
                }
            }
            buf16_c = FDXB_CRC16(buf8); j = 0;
            // Separators at 91 and 100 leave 16 positions for the reversed CRC, its bit 0 first.
            for (i = 83; i < 101; i++)//crc16
            {
                if ((i - 10) % 9 == 0) MyConverter.SetBitStatus(ref buf16[i / 8], 7 - (i % 8), true);
                else
                {
                    MyConverter.SetBitStatus(ref buf16[i / 8], 7 - (i % 8), MyConverter.GetBitStatus(buf16_c, j));
                    j += 1;
                }
            }
            for (i = 101; i < 128; i++)
            {//Padding
                if ((i - 10) % 9 == 0) MyConverter.SetBitStatus(ref buf16[i / 8], 7 - (i % 8), true);
                else MyConverter.SetBitStatus(ref buf16[i / 8], 7 - (i % 8), false);
            }
            return buf16;
        }
    }
}
