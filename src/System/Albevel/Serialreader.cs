/*
 * Drives a tag reader over a serial port. Each public command writes a request, then reads and
 * checks the reply on the calling thread, returning null or false on any send error, timeout or
 * bad frame. The constructors open the port and start a background Receive loop that splits
 * incoming bytes into length-framed packets. That loop reads only while recflag is true, and every
 * command clears recflag before touching the port. ReadTimeout is shared port state, so each
 * command sets its own; Dispose closes the port first and then stops the thread.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.IO.Ports;

namespace System.Albevel
{
    public class Serialreader : IDisposable
    {
        private SerialPort com;

        #region Constants

        /// <summary>
        /// 读取缓冲区的大小
        /// </summary>
        private const int READ_BUFFER_SIZE = 256;//256

        /// <summary>
        ///  Data[249]+LEN,TypeH,TypeL,ADDRH,ADDRL,XOR,STX,ETX=10
        /// </summary>
        private const int MAX_DATA_LENGTH = 249;//249

        /// <summary>
        /// This constant is used to modify the wait time for a response
        /// </summary>
        private const int MAX_RESPONSE_TIME = 500;//500

        //翻页一行读取的长度
        private const int LINE_LENGTH = 16;
        //缓冲区最大缓冲长度
        private const int MAX_PACKET_LENGTH = 255;

        /// <summary>
        /// Mask used to determine whether a response packet is normal or this is an
        /// error packet
        /// </summary>
        private const byte NORMAL_RESPONSE = 0x40;

        /// <summary>
        /// Mask used to determine whether a response packet is a reader asynchronous
        /// data packet
        /// </summary>
        private const byte NORMAL_REPORT = 0x80;

        /// <summary>
        /// Mask used to determine whether a response packet is an error packet or just
        /// an normal response
        /// </summary>
        private const byte ERROR_RESPONSE = 0xC0;

        //读者接收的异步报文
        /// <summary>
        /// Key activity report packet status
        /// </summary>
        private const byte KEY_ACTIVITY_REPORT = 0x80;
        /// <summary>
        /// Fan speed report packet status
        /// </summary>
        private const byte FAN_SPEED_REPORT = 0x81;
        /// <summary>
        /// Temperature sensor report packet status
        /// </summary>
        private const byte TEMPERATURE_SENSOR_REPORT = 0x82;

        #endregion Constants

        #region Variables

        /// <summary>
        /// Buffer to hold the received data
        /// </summary>
        private byte[] packetRcvBuffer;

        /// <summary>
        /// Buffer to hold the transmitted data
        /// </summary>
        private byte[] packetXMitBuffer;

        /// <summary>
        /// Define truthness of reader timed out or not
        /// </summary>
        private bool _timedOut;


        /// <summary>
        /// Define a thread receiving data from serial port
        /// </summary>
        private Thread receiveThread;


        /// <summary>
        /// Holds the last packet handed to AddResponsePacket. A new packet replaces it rather than
        /// being queued.
        /// </summary>
        private ReaderPacket responsePacket; 

        /// <summary>
        /// Define truthness of receive thread reset
        /// </summary>
        private bool readthreadstart;

        /// <summary>
        /// Lock and Monitor signal object for responsePacket. It is created in the constructors, so
        /// it is never null when AddResponsePacket runs.
        /// </summary>
        private object responseSignal; 
        private string receivethreadreset;
        private bool disposed;

        /// <summary>
        /// Gate for Receive: while it is false the loop reads nothing. Every command sets it false
        /// before using the port.
        /// </summary>
        private bool recflag;//启动接收线程flag

        #endregion Variables

        #region Accessors


        /// <summary>
        /// Uses the SerialPort defaults for port name and baud rate. If Open throws, the
        /// constructor ends before any receive thread is started.
        /// </summary>
        public Serialreader()
        {
            com = new SerialPort();
            com.ReadTimeout = 1000;
            com.WriteTimeout = 1000;
            com.Open();

            packetRcvBuffer = new byte[MAX_PACKET_LENGTH];
            packetXMitBuffer = new byte[MAX_PACKET_LENGTH];
            responseSignal = new object();
            receivethreadreset = "igore";

            // Receive starts at once but reads nothing until recflag becomes true.
            receiveThread = new Thread(Receive);
            receiveThread.Start();
        }

        /// <summary>
        /// 构造函数初始化基本参数
        /// </summary>
        /// <param name="portstr">串口：名称</param>
        /// <param name="baudrate">串口波特率</param>
        public Serialreader(string portstr, int baudrate)
        {
            com = new SerialPort(portstr, baudrate);
            com.ReadTimeout = 1000;
            com.WriteTimeout = 1000;
            com.Open();

            packetRcvBuffer = new byte[MAX_PACKET_LENGTH];
            packetXMitBuffer = new byte[MAX_PACKET_LENGTH];
            responseSignal = new object();
            receivethreadreset = "igore";

            receiveThread = new Thread(Receive);
            receiveThread.Start();
        }




        /// <summary>
        /// Refills the combo box with the port names Windows reports and selects the first one.
        /// With no ports the box is left empty and SelectedIndex is not set.
        /// </summary>
        public static void ComScan(ComboBox comboBox_port)
        {
            string[] portName = SerialPort.GetPortNames();//搜索串口  ，这一句是重点

            comboBox_port.Items.Clear();//清除comboBox原本的条目

            if (portName.Length != 0)//搜索到的串口数目不为0
            {
                foreach (string item in portName)//添加搜索到的串口到comboBox中
                    comboBox_port.Items.Add(item);
                comboBox_port.SelectedIndex = 0; //选择comboBox第一项显示 
            }
        }

        /// <summary>
        /// Determines whether the reader has timed out
        /// </summary>
        /// <returns>True if reader timed out</returns>
        public bool TimedOut
        {
            // Receive sets this after a read timeout. Nothing in the class clears it, so callers
            // reset it through the setter.
            get { return _timedOut; }
            set { _timedOut = value; }
        }

        #endregion Accessors


        #region Convenience Methods

        /// <summary>
        /// Convenience method to pad/cut a given string to fit into a length of characters
        /// </summary>
        /// <param name="s">The given string</param>
        /// <param name="length">Desired length of the string</param>
        /// <returns>The processed  string</returns>
        private string CreateStringOfLength(string s, int length)
        {
            // Ensures the response is of the correct length
            if (length < s.Length)
            {
                s = s.Substring(0, length);
            }
            else if (length > s.Length)
            {
                // Shorter strings are padded with spaces at the end, so "AB" at length 4 gives "AB
                // ".
                s += new string(' ', (length - s.Length));
            }

            return s;
        }
        /// <summary>
        /// Convenience method to create a byteArray of the specified length
        /// </summary>
        /// <param name="bArray">The given byte array</param>
        /// <param name="length">Length to create byte array to</param>
        /// <returns>Byte array of the specified length</returns>
        private byte[] CreateByteArrayOfLength(byte[] bArray, int length)
        {
            // Returns the same array when the length already matches. Otherwise it copies the
            // first min(old, new) bytes into a new zero-filled array: 3 bytes to length 5 gains
            // two zero bytes, and 5 bytes to length 3 keeps the first three.
            if (length != bArray.Length)
            {
                int newCopyLength = (bArray.Length > length) ? length : bArray.Length;
                byte[] b = new byte[length];

                Array.Copy(bArray, b, newCopyLength);
                bArray = b;
            }

            return bArray;
        }



        #endregion Convenience Methods

        #region FDX-B Methods

        /// <summary>
        /// Method to read a FDX-B Record from a Tag
        /// </summary>
        /// <returns>The 8 data bytes of the record, or null if reading failed</returns>
        public byte[] ReadRecord(byte[] address)
        {//返回值
            // The request frame is 7 bytes: STX 0x02, command 0x01, the first three bytes of
            // address, their XOR with the command byte, and ETX 0x03. address needs at least 3
            // bytes.
            byte[] result = new byte[7];
            byte[] buf = new byte[11];
            int len = 0;
            recflag = false;//异步通讯结束
            //发送
            result[0] = 0x02;//STX
            result[1] = 0x01;//TypeH        1，命令类型
            result[2] = address[0];//TypeL
            result[3] = address[1];//ADDRH
            result[4] = address[2];//ADDRL
            // Example: address {0x00, 0x00, 0x05} gives 0x01 ^ 0x00 ^ 0x00 ^ 0x05 = 0x04.
            result[5] = (byte)(result[1] ^ result[2] ^ result[3] ^ result[4]);//XOR
            result[6] = 0x03;//ETX
            com.ReadTimeout = 1000;
            try
            {
                // Waits for earlier output to drain, then discards stale input so the reply read
                // below starts fresh.
                while (com.BytesToWrite > 0)
                    Thread.Sleep(50);
                com.DiscardInBuffer();
                
                com.Write(result, 0, result.Length);
            }
            catch (Exception e)
            {
                return null;//Serial Send Cmd_Read Fail!
            }
            try
            {
                // While buf[0] is not STX, each byte overwrites buf[0] and len stays 0, so bytes
                // before the reply are skipped. After STX arrives, 11 bytes are collected. Each
                // ReadByte waits up to 1 second, and a timeout returns null.
                do
                {
                    buf[len] = (byte)(com.ReadByte());//接收
                    if (buf[0] == 0x02)
                        len++;
                } while (len < 11);                    
            }
            catch (Exception e)
            {
                return null;
            }

            if (len == 11)
            {
                // Reply layout: STX, 8 data bytes, XOR of those 8 bytes, ETX.
                if (buf[0] != 0x02 || buf[10] != 0x03)//接收报文不是01-15
                    return null;
                byte Check = 0;
                for (int i = 0; i < 8; i++)
                    Check ^= buf[1 + i];
                if (Check != buf[9])//接收校验与计算校验不一致
                {
                    return null;
                }
                else//计算校验与接收校验一致
                {
                    // Returns only the 8 data bytes, which is the size Data64bit_Decoder reads.
                    byte[] bytes = new byte[8];
                    Array.Copy(buf, 1, bytes, 0, 8);
                    return bytes;
                }
            }
            else//接收长度小于11个字节
            {
                return null;
            }
        }
        /// <summary>
        /// 擦出芯片已保存数据
        /// </summary>
        public bool Erase()
        {
            // Erase request: STX, command byte 16, three zero bytes, XOR byte 16 (16 ^ 0 ^ 0 ^ 0),
            // and ETX.
            byte[] result = new byte[] { 0X02, LINE_LENGTH,0x00,0x00,0X00,LINE_LENGTH,0x03 };
            byte[] buf = new byte[10];
            recflag=false;//异步通讯结束
            // Each reply byte may take up to 35 seconds. This value stays on the port until
            // another command sets its own timeout.
            com.ReadTimeout = 35000;
            try
            {
                while (com.BytesToWrite > 0)
                    Thread.Sleep(50);
                com.Write(result, 0, result.Length);
            }
            catch (Exception e)
            {
                return false;//Serial Send Cmd_Reset Fail!
            }
            try
            {
                // Reads exactly 4 bytes without searching for STX, so the check below passes only
                // when the reply is the first thing received.
                for (int i=0;i<4;i++)
                    buf[i] = (byte)(com.ReadByte());
            }
            catch (Exception e)
            {
                return false;//Serial Receive Cmd_Reset Fail!
            }
            
            if (buf[0] == 0x02 && buf[1]==0 && buf[2]==0 && buf[3]==0x03)
                return true;            
            else
                return false;            
        }

        #endregion FDX-B Methods

        #region Methods

        /// <summary>
        /// 接收数据并处理
        /// </summary>
        private void Receive()
        {
            // Runs on receiveThread for the object's lifetime over a circular buffer. head marks
            // where the current packet starts, len counts the bytes held from head, start is where
            // the next Read writes, and maxlen is how much that Read may write. A packet's length
            // is the byte at head + 3 plus 6 fixed bytes.
            try{
            byte[] buf = new byte[READ_BUFFER_SIZE];//接收数据缓冲区
            int len=0;//总计字节数
            int start = 0;//接收数据开始地址
            int head = 0; //数据包头地址
            int datalen = -1;//头部长度计数器
            bool flag = false;//头部扣除标志
            int maxlen = buf.Length;//接收数据包的最大长度
            while (true)
            {
                if (recflag) {
                        // Reads more when fewer than 4 bytes are held, or when the length is known
                        // but the packet is still short. With flag false and 4 or more bytes held,
                        // the leftover bytes are parsed first without reading.
                        if(flag||3>=len)//数据包头头部计算复位，且接收数据不足4字节
                        {
                            try
                            {
                                // If nothing arrives within ReadTimeout, Read throws
                                // TimeoutException, which only sets _timedOut; the loop then
                                // continues.
                                len += com.Read(buf,start,maxlen);//新读取数据或数据包头0-3字节
                                start = head + len;
                            }
                            catch (TimeoutException)
                            {
                                _timedOut = true;
                            }
                        }
                        if(3<len)//从数据包头计算第4字节开始
                        {
                            if(!flag)//存储数据包头
                            {
                                // Example: a length byte of 5 gives an 11-byte packet. The modulo
                                // keeps the index inside the circular buffer.
                                datalen = buf[(3+head)%buf.Length]+6;//数据包头数据长度+定长6个字节
                                flag=true;
                            }
                            if(len>=datalen)//单次接收数据大于等于头部限制
                            {
                                flag=false;//头部扣除复位
                                if(len==datalen)//长度相等
                                {
                                    len=0;//数据包接收头尾复位
                                    start=head;
                                }
                                else//缓冲区域数据大于数据包
                                {
                                    // Example: with 15 bytes held for an 11-byte packet, head
                                    // moves 11 ahead and the 4 extra bytes stay as the start of
                                    // the next packet.
                                    head+=datalen;//数据包头指针后移
                                    head %= buf.Length;//循环缓冲区域指针取余
                                    len-=datalen;//单次数据包计数
                                    start=head+len;//接收指针后移
                                }
                            }
                        }
                        // Wraps start, then limits the next read. When start is behind head, the
                        // read may fill only up to one byte before head, so unparsed bytes are not
                        // overwritten; otherwise it may fill to the end of the array. Example:
                        // start 250 with head 0 gives maxlen 6.
                        start %= buf.Length;
                        maxlen = start < head ? head - start - 1 : buf.Length - start;
                    }
                }
            }
            catch (IOException)
            {
                // Shut down the Receive loop
                Thread.CurrentThread.Abort();
            }
            catch (ObjectDisposedException)
            {
                // The serial port was closed: drop the receive thread reference
                if (receiveThread != null)
                    receiveThread = null;
            }
        }


        /// <summary>
        /// Method to store/signal a saved Response packet object
        /// </summary>
        /// <param name="packet">The response packet object</param>
        private void AddResponsePacket(ReaderPacket packet)
        {
            // Stores the packet and wakes one thread waiting in Monitor.Wait on responseSignal. A
            // waiter must hold the same lock. If no thread is waiting at that moment, Pulse wakes
            // nothing and the packet simply stays in responsePacket.
            lock (responseSignal)
            {
                responsePacket = packet;
                Monitor.Pulse(responseSignal);
            }
        }


        #endregion Methods

        #region AT-Commands

        /// <summary>
        /// Method to send the AT Enable Command
        /// </summary>
        /// <returns>4.1.1　AT，成功透传模式或非透传模式，返回OK。</returns>
        public bool SendATEnable()
        {
            // Clearing recflag keeps Receive from reading the reply bytes this method waits for.
            recflag = false;
            try
            {
                while (com.BytesToWrite > 0)
                    Thread.Sleep(50);
                
                com.Write("AT");
            }
            catch (Exception e)
            {
                return false;
            }
            try
            {
                com.ReadTimeout = 1000;
                // ReadTo returns once "OK" arrives and consumes input up to and including it. If
                // no "OK" arrives within 1 second, TimeoutException leads to a false result.
                com.ReadTo("OK");
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Method to Diconnect the AT Enable Command
        /// </summary>
        public void SendATDisconnect()
        {
            recflag = false;
            try
            {
                while (com.BytesToWrite > 0)
                    Thread.Sleep(50);
                // Sends the same "AT" text as SendATEnable but reads no reply, so any answer stays
                // in the input buffer for the next read. Write errors are ignored.
                com.Write("AT");
            }
            catch (Exception e)
            {
                return ;
            }
        }

        public string[] SendATDiscover()
        {
            string buf = "";
            recflag = false;
            try
            {
                while (com.BytesToWrite > 0)
                    Thread.Sleep(50);
                com.Write("AT+DISC?");
            }
            catch (Exception e)
            {
                return null;
            }
            try
            {
                com.ReadTimeout = 10000;
                // The first ReadTo discards everything up to the start marker, waiting up to 10
                // seconds. The second returns the text between the two markers, which holds one
                // "OK+DISC:" entry per device.
                buf = com.ReadTo("OK+DISCS");
                buf = com.ReadTo("OK+DISCE");
            }
            catch (Exception e)
            {
                return null;
            }
            string[] stringSeparators = new string[] { "OK+DISC:" };
            // Example: "OK+DISC:A1OK+DISC:B2" splits into {"A1", "B2"}. An empty list returns
            // null, so callers see null both for errors and when no device is found.
            string[] result = buf.Split(stringSeparators, StringSplitOptions.RemoveEmptyEntries);

            if (result != null && result.Length > 0)
            {
                return result;
            }
            else
            {
                return null;
            }
        }

        public bool SendATConnect(int index)
        {
            recflag = false;
            try
            {
                while (com.BytesToWrite > 0)
                    Thread.Sleep(50);
                // The command is built from the decimal index, so index 2 sends "AT+CONN2" and
                // needs "OK+CONN2" back within 1 second.
                com.Write("AT+CONN" + index.ToString());
            }
            catch (Exception e)
            {
                return false;
            }
            try
            {
                com.ReadTimeout = 1000;
                com.ReadTo("OK+CONN" + index.ToString());
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }


        #endregion AT-Commands



        #region IDisposable Members

        /// <summary>
        /// Accessor to determine whether connection is open 
        /// </summary>
        public bool IsOpen
        {
            get
            {
                if (com == null)
                    return false;
                return com.IsOpen;
            }
        }
        /// <summary>
        /// Method to check if any thread is running and close them
        /// </summary>
        private void CloseThreads()
        {
            // Abort raises ThreadAbortException inside Receive, which ends its loop.
            if (receiveThread != null)
                receiveThread.Abort();
        }
        /// <summary>
        /// Public implementation of Dispose pattern callable by consumers.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        public void Close()
        {
            Dispose(true);
        }
        /// <summary>
        /// Protected implementation of Dispose pattern.
        /// </summary>
        /// <param name="disposing">Dispose or not</param>
        private void Dispose(bool disposing)
        {
            // Acts only when the object is not yet disposed; otherwise the call does nothing. A port
            // that is still open is closed before the thread is aborted, so a Read in progress in
            // Receive may end through its ObjectDisposedException or IOException handler.
            if (!this.disposed & disposing && com != null)
            {
                if (com.IsOpen)
                    com.Close();
                CloseThreads();
                // Set only after the close, so a later Dispose or Close does nothing.
                disposed = true;
            }
        }
        #endregion IDisposable Members
    }
}
