/*
 * Downloads tag records from a reader on a serial port into two grids and exports them. The
 * Open/Close button creates or closes the shared Serialreader in mport, and the other port actions
 * check that it is open first. Reading walks the reader's memory eight bytes at a time on the UI
 * thread. Each record goes to the FDX-A grid (dataGridView2) or the FDX-B grid (dataGridView1).
 * Erasing runs on the worker thread in mthread and reports back through Display_out. Excel export
 * copies both grids through DataTables into object arrays and writes them onto two sheets, and
 * text export writes both grids into one chosen file.
 */
using System;
using System.Albevel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Resources;
using Excel = Microsoft.Office.Interop.Excel;

namespace Handlerusbgetter
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Picks the UI language from the current culture before InitializeComponent, because the
        /// designer code applies its resources for the current UI culture. Any culture whose
        /// language is not zh falls back to English. Messages holds the matching string table that
        /// every status text and the Open/Close captions come from.
        /// </summary>
        public Form1()
        {
            if (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName == "zh")
            {
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("zh-CHS");
                Messages = FDXABRecordImporter.zh_CHS.ResourceManager;//resource
            }
            else
            {
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en");
                Messages = FDXABRecordImporter.en.ResourceManager;//resource
            }
            InitializeComponent();
            bluetoothisconnect = false;

        }

        /// <summary>
        /// Connection shared by all handlers; it is null until the first Open, so every handler
        /// other than Open checks it for null and IsOpen before use.
        /// </summary>
        public Serialreader mport;
        public delegate void mdisplaydele(string str);

        public bool bluetoothisconnect;
        /// <summary>
        /// Erase worker, kept so that a second erase is not started while the previous one is still
        /// alive.
        /// </summary>
        public Thread mthread;
        public ResourceManager Messages;//resource
        private void Form1_Load(object sender, EventArgs e)
        {
            Serialreader.ComScan(comboBoxcom);
        }

        private void comboxcomdropdown(object sender, EventArgs e)
        {
            Serialreader.ComScan(comboBoxcom);
        }
        
        /// <summary>
        /// Adds a status line and selects it so the list scrolls to the newest entry; it touches
        /// the ListBox directly, so it must run on the UI thread.
        /// </summary>
        public void display_out(string outstring)
        {
               listBoxdisplay.BeginUpdate();
               listBoxdisplay.Items.Add(outstring);
               listBoxdisplay.SetSelected(listBoxdisplay.Items.Count - 1, true);
               listBoxdisplay.EndUpdate();
        }
      
        /// <summary>
        /// Status output that is callable from any thread: from another thread the call is queued
        /// onto the UI thread with BeginInvoke and returns at once, otherwise it writes directly.
        /// </summary>
        public void Display_out(string str)
        {
             if (this.InvokeRequired)
             {
                 mdisplaydele d = new mdisplaydele(display_out);
                this.BeginInvoke(d, new object[] { str });
                return;
             }
             display_out(str);
        }
        /// <summary>
        /// Toggles the connection by comparing the button caption with the localized Open text, so
        /// the caption also serves as the connection state. Opening uses the selected port at 9600
        /// baud; if the open throws, the exception is shown and the caption stays at Open.
        /// </summary>
        private void buttonlink_Click(object sender, EventArgs e)
        {
            string openstr = Messages.GetString("Open");
            string closestr = Messages.GetString("Close");
            if (buttonlink.Text.Equals(openstr) == true)
            {
                try
                {
                    mport = new Serialreader((string)comboBoxcom.SelectedItem, 9600);
                    if (mport.IsOpen == true)
                    {
                        buttonlink.Text = closestr;
                        display_out(Messages.GetString("PORTOPEN"));
                    }
                }
                catch (Exception ee)
                {
                    MessageBox.Show(ee.Message, "Exception!");

                }

            }
            else
            {

                // If closing throws, the caption stays at Close and no closed message is logged.
                try
                {
                    mport.Close();
                }
                catch (Exception ee)
                {
                    MessageBox.Show(ee.Message, "Exception!");
                    return;
                }

                buttonlink.Text = openstr;
                display_out(Messages.GetString("PORTCLOSE"));
            }
        }

        /// <summary>
        /// Sends SendATDisconnect while the port is still open, then closes it and exits the
        /// application.
        /// </summary>
        private void Onclosing(object sender, FormClosingEventArgs e)
        {
            if (mport != null && mport.IsOpen == true)
            {
                mport.SendATDisconnect();
            }
            if (mport != null)
                mport.Close();

            // Application.Exit raises this event again; Mono does not stop that recursion itself.
            if (e.CloseReason != CloseReason.ApplicationExitCall)
                Application.Exit();

        }

        /// <summary>
        /// Clears both grids first so row numbers restart at 0. read runs on the UI thread, so the
        /// window does not respond until its loop ends.
        /// </summary>
        private void buttongetrecord_Click(object sender, EventArgs e)
        {
            if (mport != null && mport.IsOpen == true)
            {
                dataGridView1.Rows.Clear();
                dataGridView2.Rows.Clear();
                this.read();
            }
            else
                Display_out(Messages.GetString("portnotopen"));
        }
        /// <summary>
        /// The row number is the row count before the add, so the first record gets 0 and the
        /// second gets 1.
        /// </summary>
        public void AddFDXBRecord(ushort countryID, ulong nationalID)
        {
            string[] rowString = new string[3] { dataGridView1.Rows.Count.ToString(), countryID.ToString(), nationalID.ToString() };
            dataGridView1.Rows.Add(rowString);
        }
        /// <summary>
        /// Shows the first five bytes as ten uppercase hex digits, e.g. 01 A2 03 B4 05 becomes
        /// 01A203B405; bytes past index 4 are ignored.
        /// </summary>
        public void AddFDXARecord(byte[] ID)
        {
            string idStr = String.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}",
                                  ID[0], ID[1], ID[2], ID[3], ID[4]);
            string[] rowString = new string[2] { dataGridView2.Rows.Count.ToString(), idStr };
            dataGridView2.Rows.Add(rowString);
        }

        /// <summary>
        /// Reads records from address 0 upward, eight bytes per step, until a read fails or returns
        /// eight 0xFF bytes; the loop has no other upper bound on the address.
        /// </summary>
        public  void read()
        {

            uint addrs = 0x00000000;
            byte[] ID = new byte[8];
            while (true)
            {
                // Builds a three-byte big-endian address: for 0x10 the little-endian bytes 10 00
                // 00 00 are reversed to 00 00 00 10, and bytes 1 to 3 give 00 00 10. Only the low
                // 24 bits of addrs are sent.
                byte[] addrsBytes = BitConverter.GetBytes(addrs);
                byte[] address = new byte[3];
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(addrsBytes);
                Array.Copy(addrsBytes, 1, address, 0, 3);
                byte[] buffer = mport.ReadRecord(address);
                if (buffer == null ||buffer.Length != 8)//没有读到或读取错误
                {
                    Display_out(Messages.GetString("notreadrecord"));
                    break;
                }
                if (buffer[0] == 0xff && buffer[1] == 0xff && buffer[2] == 0xff
                   && buffer[3] == 0xff && buffer[4] == 0xff && buffer[5] == 0xff
                   && buffer[6] == 0xff && buffer[7] == 0xff)//达到空行结束
                {
                    Display_out(Messages.GetString("readsuccessfully"));
                    break;
                }

                // A clear top bit in byte 0 with bytes 5 to 7 all zero means FDX-A, and a set top
                // bit means FDX-B whatever the other bytes hold. A clear top bit with any nonzero
                // byte in 5 to 7 is neither, so it is logged as an error and skipped.
                if ((buffer[0] & 0x80) == 0x00 && buffer[5] == 0x00 && buffer[6] == 0x00 && buffer[7] == 0x00)   //fdxa
                {
                    // ID is reused across iterations; the FDX-A row only reads its first five
                    // bytes.
                    Array.Copy(buffer, 0, ID, 0, 5);
                    AddFDXARecord(ID);
                    addrs += 0x00000008;

                }
                else if ((buffer[0] & 0x80) == 0x80)//fdxb
                {
                    // The eight bytes are put in reverse order before Data64bit_Decoder, whose
                    // CountryCode and NationalCode then fill the row.
                    AnimalTransponder fdxb = new AnimalTransponder();
                    Array.Copy(buffer, 0, ID, 0, 8);
                    Array.Reverse(ID);
                    fdxb.Data64bit_Decoder(ID);
                    AddFDXBRecord(fdxb.CountryCode, fdxb.NationalCode);
                    addrs += 0x00000008;


                }
                else
                {
                    Display_out(Messages.GetString("error"));
                    addrs += 0x00000008;

                    continue;
                }
               

            }
        }

        /// <summary>
        /// Runs on the erase thread, so results go through Display_out rather than to the ListBox
        /// directly.
        /// </summary>
        public void eraseall()
        {
            if (mport.Erase() == true)
            {
                Display_out(Messages.GetString("Erased"));
            }
            else
                Display_out(Messages.GetString("failerase"));
        }
        /// <summary>
        /// Disables the button and starts an erase only if no earlier erase thread is alive. It
        /// then sleeps half a second on the UI thread and re-enables the button whether or not the
        /// erase has finished. A click while an erase is running does nothing beyond that pause.
        /// </summary>
        private void buttoneraseall_Click(object sender, EventArgs e)
        {
            Button mbutton = (Button)sender;
            mbutton.Enabled = false;
            if (this.mthread == null || this.mthread.IsAlive == false)
            {
                if (mport != null && mport.IsOpen == true)
                {
                    Display_out(Messages.GetString("erasing"));
                    mthread = new Thread(new ThreadStart(this.eraseall));
                    mthread.Start();
                }
                else
                    Display_out(Messages.GetString("portnotopen"));
            }
            Thread.Sleep(500);
            mbutton.Enabled = true;
        }

        private void rowpostpaintevent(object sender, DataGridViewRowPostPaintEventArgs e)
        {
        }
        /// <summary>
        /// Copies the visible cells of a grid into a string DataTable whose column names are the
        /// header texts. ModelTable holds the grid column Names in the same order, since cells are
        /// looked up by Name while the result is labeled by HeaderText.
        /// </summary>
        private System.Data.DataTable exportDataToTable(DataGridView dataGridView)
        {
            System.Data.DataTable tempTable = new System.Data.DataTable("tempTable");
            System.Data.DataTable ModelTable = new System.Data.DataTable("ModelTable");
            for (int i = 0; i < dataGridView.Columns.Count; i++)
            {
                if (dataGridView.Columns[i].Visible == true)
                {
                    System.Data.DataColumn tempColumn = new System.Data.DataColumn(dataGridView.Columns[i].HeaderText, typeof(string));
                    tempTable.Columns.Add(tempColumn);
                   System.Data.DataColumn ModelColumn = new System.Data.DataColumn(dataGridView.Columns[i].Name, typeof(string));
                   ModelTable.Columns.Add(ModelColumn); 
                }
            }
            for (int i = 0; i < dataGridView.Rows.Count; i++)
            {
                if (dataGridView.Rows[i].Visible == true)
                {
                    System.Data.DataRow tempRow = tempTable.NewRow();
                    for (int j = 0; j < tempTable.Columns.Count; j++)
                    {

                            // Column j of tempTable and of ModelTable come from the same visible
                            // grid column, so the Name lookup picks the matching cell.
                            tempRow[j] = dataGridView.Rows[i].Cells[ModelTable.Columns[j].ColumnName].Value;
                        }
                    tempTable.Rows.Add(tempRow);
                }
            }
            return tempTable;
           
        }
        /// <summary>
        /// Writes the first grid to a sheet named FDX-A and the second to one named FDX-B in a new
        /// visible Excel workbook. If Excel cannot be created over COM, a message is shown and
        /// nothing is written.
        /// </summary>
        private void OutputAsExcelFile(DataGridView dataGridViewA,DataGridView dataGridViewB)
        {

            System.Data.DataTable myTable_FDXA = exportDataToTable(dataGridViewA);
            System.Data.DataTable myTable_FDXB = exportDataToTable(dataGridViewB);
            int myTable_FDXA_ROW = myTable_FDXA.Rows.Count;
            int myTable_FDXA_COL = myTable_FDXA.Columns.Count;
            int myTable_FDXB_ROW = myTable_FDXB.Rows.Count;
            int myTable_FDXB_COL = myTable_FDXB.Columns.Count;
            // Each array has 64 spare rows beyond the data; only the first row count plus one rows
            // reach the sheet, through the resized range.
            object[,] myObject_FDXA = new object[myTable_FDXA_ROW + 64, myTable_FDXA_COL];
            object[,] myObject_FDXB = new object[myTable_FDXB_ROW + 64, myTable_FDXB_COL];
            
            Excel.ApplicationClass myExcel = null;
            try
            {
                myExcel = new Excel.ApplicationClass();
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
            if (myExcel == null)
            {
                MessageBox.Show(Messages.GetString("notlauntchexcel"));
                return;
            }
            myExcel.Visible = true;
            var oldCI = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            //设置excel的sheet数量
            myExcel.SheetsInNewWorkbook = 4;

           
            Excel.Workbook myWorkBook = myExcel.Workbooks.Add(System.Reflection.Missing.Value);//添加一个docuemnt，
            Excel.Worksheet mySheet;
            Excel.Worksheet mySheet1;
            mySheet = (Excel.Worksheet)myWorkBook.Worksheets[1];
            mySheet.Name = "FDX-A";
            mySheet1 = (Excel.Worksheet)myWorkBook.Worksheets[2];
            mySheet1.Name = "FDX-B";

            int i, j;
            char e;
            int rowIndex = 0;
            // Row 0 of each array holds the header texts and data rows start at index 1; here
            // rowIndex counts columns.
            foreach (System.Data.DataColumn col in myTable_FDXA.Columns)
            {
                myObject_FDXA[0, rowIndex] = col.ColumnName;
                rowIndex++;
            }

            rowIndex = 0;
            foreach (System.Data.DataColumn col in myTable_FDXB.Columns)
            {
                myObject_FDXB[0, rowIndex] = col.ColumnName;
                rowIndex++;
            }
            rowIndex = 1;
            foreach (System.Data.DataRow row in myTable_FDXA.Rows)
            {
                for (i = 0; i < myTable_FDXA_COL; i++)
                {
                    myObject_FDXA[rowIndex, i] = row[i].ToString();
                }

                rowIndex++;
            }
            rowIndex = 1;
            foreach (System.Data.DataRow row in myTable_FDXB.Rows)
            {
                for (i = 0; i < myTable_FDXB_COL; i++)
                {
                    myObject_FDXB[rowIndex, i] = row[i].ToString();
                }

                rowIndex++;
            }
           
           // Turns the column count into a column letter, e.g. 2 columns give 66, which is 'B';
           // the mapping covers A to Z, one to 26 columns.
           e = (char)(myTable_FDXA_COL + 64);

            // For three rows and two columns the range is A1:B8. It is set to text format so that
            // hex IDs keep leading zeros and long national codes stay as typed. It is then resized
            // to rows plus one by columns, A1:B4 here, and filled from the array.
            Excel.Range range = mySheet.get_Range("A1", e.ToString() + (myTable_FDXA_ROW + 5).ToString());
            range.NumberFormatLocal = "@";
            Excel.Range range1 = range.get_Resize(myTable_FDXA_ROW + 1, myTable_FDXA_COL);
            range1.Value2 = myObject_FDXA;
            range1.EntireColumn.AutoFit();

            e = (char)(myTable_FDXB_COL + 64);

            Excel.Range range2 = mySheet1.get_Range("A1", e.ToString() + (myTable_FDXB_ROW + 5).ToString());
            range2.NumberFormatLocal = "@";
            Excel.Range range3 = range2.get_Resize(myTable_FDXB_ROW + 1, myTable_FDXB_COL);
            range3.Value2 = myObject_FDXB;
            range3.EntireColumn.AutoFit();
            System.Threading.Thread.CurrentThread.CurrentCulture = oldCI;
            
            
          
        }

        /// <summary>
        /// The FDX-A grid is passed first so it lands on the sheet named FDX-A.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            this.OutputAsExcelFile(dataGridView2,dataGridView1);
        }

        /// <summary>
        /// The file is written in the FileOk handler, which runs only after the user confirms a
        /// file name.
        /// </summary>
        private void buttontotxt_Click(object sender, EventArgs e)
        {

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.CheckPathExists = true;
            sfd.Filter = "Text|*.txt";

            sfd.FileOk += new CancelEventHandler(this.fileokclick);
            sfd.ShowDialog();
       
        }
        /// <summary>
        /// Writes the FDX-A grid and then the FDX-B grid, skipping column 0 with the row numbers,
        /// and right-aligns each value in 20 characters. Any exception, such as a cell with a null
        /// value, closes the file, is shown in a message box and no Saved line is logged.
        /// </summary>
        public void fileokclick(object sender, CancelEventArgs e)
        {

            System.IO.StreamWriter t = null;
            try
            {
                t = new System.IO.StreamWriter(((SaveFileDialog)sender).OpenFile());
                dataGridView1.SelectAll();
                dataGridView2.SelectAll();
                int rowCount = dataGridView2.RowCount;
                int columnCount = dataGridView2.ColumnCount;
                t.WriteLine("***********************FDX-A Record***************************");
                t.WriteLine(String.Format("{0,15}", dataGridView2.Columns[1].HeaderText));
                for (int i = 0; i < rowCount; i++)
                {
                    string ss = "";
                    for (int j = 1; j < columnCount; j++)
                    {
                        ss += String.Format("{0,20}", dataGridView2[j, i].Value.ToString());

                    }
                    t.WriteLine(ss);
                }
               
                rowCount = dataGridView1.RowCount;
                columnCount = dataGridView1.ColumnCount;
                t.WriteLine("***********************FDX-B Record***************************");
                t.WriteLine(String.Format("{0,20}", dataGridView1.Columns[1].HeaderText) +
                          String.Format("{0,18}", dataGridView1.Columns[2].HeaderText));
                for (int i = 0; i < rowCount; i++)
                {
                    string ss = "";
                    for (int j = 1; j < columnCount; j++)
                    {
                        ss += String.Format("{0,20}", dataGridView1[j, i].Value.ToString());

                    }
                    t.WriteLine(ss);
                }
                t.Close();
                Display_out(Messages.GetString("Saved"));
                
            }
            catch (Exception s)
            {
                if (t != null)
                    t.Close();
                MessageBox.Show(s.ToString());

            }
        }
    }

   
}
