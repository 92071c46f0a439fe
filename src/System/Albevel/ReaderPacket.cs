/*
 * Holds one reader packet made of a command byte and data bytes. The constructor fixes Header at
 * 0x02, Ender at 0x03, and computes the XOR check byte. CheckPacket compares the stored values
 * with the constants and with a freshly computed XOR. The fields have no setters, so a packet
 * fails the check only if its data array is changed through Data after construction.
 */
using System.Linq;

namespace System.Albevel
{
    /// <summary>
    /// This class represents a response/notification packet sent from reader
    /// </summary>
    public class ReaderPacket
    {
        //命令字节 byte<0,1,2,3,4,5,6,7,8,9,A,B,C,D,E,F><Reserve,Read,Overwrite,Write,Lock,WriteID,Reset>
        private byte cmd;
        //数据 data
        private byte[] data;
        //校验 xor=cmd^data0^data1^...^datax
        private byte xor;

        //header=2,ender=3
        private byte Header;
        private byte Ender;
        private const byte PACKETHEADER = 0x02;
        private const byte PACKETENDER = 0x03;

        /// <summary>
        /// Constructor for ReaderPacket with data
        /// </summary>
        public ReaderPacket(byte cmd, byte[] data)
        {
            this.cmd = cmd;
            this.data = data;
            this.Header = PACKETHEADER;
            this.Ender = PACKETENDER;
            this.xor = Calculate_Packet_xor(this.cmd, this.data);
        }

        /// <summary>
        /// Method to calculate the xor of a packet from the xor-type and data
        /// </summary>
        /// <param name="cmd1"></param>
        /// <param name="data1"></param>
        /// <returns></returns>
        public static byte Calculate_Packet_xor(byte cmd1, byte[] data1)
        {
            // Starts from the command byte and XORs in each data byte; null data gives the command
            // byte alone. Example: cmd 0x01 with data {0x10, 0x03} gives 0x12.
            byte result = cmd1;

            if (data1 != null)
                for (int i = 0; i < data1.Length; i++)
                    result ^= data1[i];
            return result;
        }

        /// <summary>
        /// Method to check if a packet has valid transmission (stored xor val = calculated xor from type/data values)
        /// </summary>
        /// <returns>True if packet is valid</returns>
        public bool CheckPacketXor()
        {
            byte calcXor = Calculate_Packet_xor(this.cmd, this.data);
            if (this.xor == calcXor) return true;
            else return false;
        }

        /// <summary>
        /// Method to check whether input packet is valid
        /// </summary>
        /// <returns>True if packet is valid</returns>
        public bool CheckPacket()
        {
            if (this.Header == PACKETHEADER && this.Ender == PACKETENDER && CheckPacketXor())
                return true;
            else
                return false;
        }

        /// <summary>
        /// Accessor to determine packet type
        /// </summary>
        public byte Cmd
        {
            get { return this.cmd; }
        }

        /// <summary>
        /// Accessor to get the packet data
        /// </summary>
        public byte[] Data
        {
            // Returns the stored array itself, so writing to it changes what CheckPacketXor
            // recomputes.
            get { return this.data; }
        }

        /// <summary>
        /// Accessor to get the packet xor
        /// </summary>
        public int Xor
        {
            // The byte is widened to int, so values stay within 0 to 255.
            get { return this.xor; }
        }

    }
}
