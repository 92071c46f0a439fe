/*
 * The rules the reader's jobs rest on: the FDX-B frame encoder with its CRC, the record decoder,
 * the packet check, and the hex text conversion.
 */
using System.Albevel;
using System.Linq;
using System.Text;
using NUnit.Framework;

namespace FDXABRecordImporter.Tests
{
    /// <summary>
    /// The program's encoder, decoder, CRC and packet types are called directly here, with no port
    /// or window.
    /// </summary>
    [TestFixture]
    public class RuleTests
    {
        /// <summary>
        /// Frame position i is bit 7 - i % 8 of byte i / 8, as the encoder writes it.
        /// </summary>
        private static bool Bit(byte[] frame, int i)
        {
            // For example, i = 10 reads byte 1 under mask 0x80 >> 2 = 0x20.
            return (frame[i / 8] & (0x80 >> (i % 8))) != 0;
        }

        /// <summary>
        /// The first bit read becomes bit 0 of the result, so the bits true, false, true give 5.
        /// </summary>
        private static ulong Field(bool[] bits, int first, int count)
        {
            ulong value = 0;
            for (int j = 0; j < count; j++)
                if (bits[first + j])
                    value |= 1UL << j;
            return value;
        }

        [Test]
        public void EncoderFrameHasHeaderSeparatorsFieldsAndCrc()
        {
            // 274877906943 is 2^38 − 1, which sets every bit of the 38-bit national code field,
            // and 0x2AAA alternates bits across the 14-bit reserved field.
            AnimalTransponder tag = new AnimalTransponder(false, 0x2AAA, true, 999, 274877906943);
            byte[] frame = tag.Data128bit_Encoder();

            Assert.AreEqual(16, frame.Length);
            Assert.IsFalse(Enumerable.Range(0, 10).Any(i => Bit(frame, i)), "header zeros");
            // A separator 1 sits at 10, 19, …, 127, which is 14 separators, each followed by up to
            // 8 data bits.
            for (int i = 10; i < 128; i += 9)
                Assert.IsTrue(Bit(frame, i), "separator at " + i);

            // Positions 11 to 82, minus the 8 separators among them, leave 64 data bits. In order
            // they are national code (38), country (10), data block (1), reserved (14) and animal
            // flag (1).
            bool[] data = Enumerable.Range(11, 72).Where(i => (i - 10) % 9 != 0).Select(i => Bit(frame, i)).ToArray();
            Assert.AreEqual(274877906943, Field(data, 0, 38));
            Assert.AreEqual(999, Field(data, 38, 10));
            Assert.IsTrue(data[48]);
            Assert.AreEqual(0x2AAA, Field(data, 49, 14));
            Assert.IsFalse(data[63], "animal flag");

            // The CRC is taken over those 64 bits regrouped into 8 bytes, least significant bit
            // first. Positions 83 to 100 hold its 16 bits plus the separators at 91 and 100.
            byte[] bytes = Enumerable.Range(0, 8).Select(b => (byte)Field(data, b * 8, 8)).ToArray();
            bool[] crcField = Enumerable.Range(83, 18).Where(i => (i - 10) % 9 != 0).Select(i => Bit(frame, i)).ToArray();
            Assert.AreEqual(tag.FDXB_CRC16(bytes), Field(crcField, 0, 16));
        }

        [Test]
        public void Crc16IsTheBitReversedKermitCrc()
        {
            // CRC-16/KERMIT of "123456789" is 0x2189; reversing its 16 bits gives 0x9184.
            Assert.AreEqual(0x9184, new AnimalTransponder().FDXB_CRC16(Encoding.ASCII.GetBytes("123456789")));
            // An empty input is expected to give 0.
            Assert.AreEqual(0, new AnimalTransponder().FDXB_CRC16(new byte[0]));
        }

        [Test]
        public void DecoderReadsTheFiveFieldsOfABlock()
        {
            // Record AAAAFFEAAAAAAAAA as the reader stores it, reversed as Form1.read hands it on.
            AnimalTransponder tag = new AnimalTransponder();
            // Read as a little-endian value these bytes give 0xAAAAFFEAAAAAAAAA. The low 38 bits
            // are 0x2AAAAAAAAA, bits 38–47 are all ones (1023), bit 48 is 0, bits 49–62 are
            // 0x1555, and bit 63 is 1.
            tag.Data64bit_Decoder(new byte[] { 0xAA, 0xAA, 0xAA, 0xAA, 0xEA, 0xFF, 0xAA, 0xAA });
            Assert.IsTrue(tag.AnimalFlag);
            Assert.AreEqual(0x1555, tag.ReservedData);
            Assert.IsFalse(tag.DataBlock);
            Assert.AreEqual(1023, tag.CountryCode);
            Assert.AreEqual(0x2AAAAAAAAA, tag.NationalCode);
        }

        [Test]
        public void PacketCheckFailsOnceItsDataChanges()
        {
            ReaderPacket packet = new ReaderPacket(0x01, new byte[] { 0x10, 0x03 });
            Assert.IsTrue(packet.CheckPacket());
            // 0x01 ^ 0x10 ^ 0x03 = 0x12, so the check covers the command byte and every data byte.
            // Because the check reads Data again, changing a byte makes it fail.
            Assert.AreEqual(0x12, packet.Xor);
            packet.Data[0] = 0x11;
            Assert.IsFalse(packet.CheckPacket());
            Assert.IsTrue(new ReaderPacket(0x05, null).CheckPacket());
        }

        private static string CallConverter(string method, params object[] args)
        {
            // MyConverter is internal to the program.
            return (string)typeof(AnimalTransponder).Assembly.GetType("System.Albevel.MyConverter").GetMethod(method).Invoke(null, args);
        }

        [Test]
        public void HexTextWritesTwoDigitsAByteSoItParsesBack()
        {
            string hex = CallConverter("ToHex", "\tA", "ASCII", true);
            // Tab is byte 0x09, and it keeps its leading zero, so every byte is two digits
            // followed by a comma, and UnHex can split the text back.
            Assert.AreEqual("09,41", hex);
            Assert.AreEqual("\tA", CallConverter("UnHex", hex, "ASCII"));
        }
    }
}
