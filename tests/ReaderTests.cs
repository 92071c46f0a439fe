/*
 * The reader's jobs, through Form1 and Serialreader as the program joins them, against the tag
 * reader stand-in that tests/run.sh starts: READER_PORT names its port and READER_MEMORY its
 * memory file. Every port a test opens is closed again, as its receive thread would keep the
 * process alive.
 */
using System;
using System.Albevel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Handlerusbgetter;
using NUnit.Framework;

namespace FDXABRecordImporter.Tests
{
    /// <summary>
    /// Each test starts from the same reader memory, written in SetUp, and TearDown closes any
    /// window a test left open; closing the window is expected to close its port as well.
    /// </summary>
    [TestFixture]
    public class ReaderTests
    {
        /// <summary>
        /// Both are read once when the class loads. If run.sh has not set them they are null, and
        /// File.WriteAllLines in SetUp then throws, so every test fails rather than being skipped.
        /// </summary>
        private static readonly string Port = Environment.GetEnvironmentVariable("READER_PORT");
        private static readonly string Memory = Environment.GetEnvironmentVariable("READER_MEMORY");
        // The addresses tests/run.sh gives the stand-in.
        private static readonly string[] Devices = { "001583003D2A", "88C25532F1B0" };
        /// <summary>
        /// Tests that close the window themselves set this to null, so that TearDown does not close
        /// it a second time.
        /// </summary>
        private Form1 form;

        [SetUp]
        public void WriteMemory()
        {
            // Four records, one per line, are rewritten before every test, so a test that erases
            // or reads the reader's memory leaves the next test the same starting set.
            File.WriteAllLines(Memory, new[] {
                "0123456789000000",     // FDX-A
                "8000F9DCBE991A14",     // FDX-B: country 999, national 123456789012
                "0102030405060708",     // neither
                "3A0F00C1D2000000" });  // FDX-A
        }

        [TearDown]
        public void CloseWindow()
        {
            // Resetting to null afterwards matters in the two-pass test below, which calls this
            // method between passes.
            if (form != null)
                form.Close();
            form = null;
        }

        private void OpenPort()
        {
            // The window opens under en-US, so the captions and log lines compared below are the
            // English ones. The READER_PORT entry is chosen in the port list, and one press of the
            // open/close button opens it.
            form = Window.Show("en-US");
            Window.Get<ComboBox>(form, "comboBoxcom").SelectedItem = Port;
            Window.Click(form, "buttonlink");
        }

        private static string[][] Rows(DataGridView grid)
        {
            // Each grid row becomes an array of its cells' values, so whole grids can be compared
            // with nested arrays. A cell holding anything other than a string makes the cast
            // throw.
            return grid.Rows.Cast<DataGridViewRow>().Select(row => row.Cells.Cast<DataGridViewCell>().Select(cell => (string)cell.Value).ToArray()).ToArray();
        }

        [Test]
        public void OpenAndCloseTheStandInPort()
        {
            OpenPort();
            // One button both opens and closes the port. Its caption names the next action, and
            // each press adds one log line.
            Assert.IsTrue(form.mport.IsOpen);
            Assert.AreEqual("Close", Window.Get<Button>(form, "buttonlink").Text);
            Window.Click(form, "buttonlink");
            Assert.IsFalse(form.mport.IsOpen);
            Assert.AreEqual("Open", Window.Get<Button>(form, "buttonlink").Text);
            Assert.AreEqual(new[] { "Port Open", "Port Closed" }, Window.Log(form));
        }

        [Test]
        public void GetRecordsFillsBothGridsAndSkipsTheBadRecord()
        {
            OpenPort();
            Window.Click(form, "buttongetrecord");
            // FDX-A records go to dataGridView2 and FDX-B records to dataGridView1, each grid
            // numbered from 0. The third memory line fits neither, so it appears in no grid and
            // leaves only an "error" line between the open and success lines.
            Assert.AreEqual(new[] { new[] { "0", "0123456789" }, new[] { "1", "3A0F00C1D2" } }, Rows(Window.Get<DataGridView>(form, "dataGridView2")));
            Assert.AreEqual(new[] { new[] { "0", "999", "123456789012" } }, Rows(Window.Get<DataGridView>(form, "dataGridView1")));
            Assert.AreEqual(new[] { "Port Open", "error", "read records successfully" }, Window.Log(form));
        }

        [Test]
        public void EraseAllLeavesNothingToGet()
        {
            OpenPort();
            Window.Click(form, "buttoneraseall");
            // "Erased" is queued from another thread, so the test pumps messages for up to 5 s. On
            // timeout, the failure message shows the whole log joined by "|".
            Assert.IsTrue(Window.WaitForLine(form, "Erased", 5000), string.Join("|", Window.Log(form)));
            Window.Click(form, "buttongetrecord");
            // The sum is 0 only when neither grid received a row after the erase.
            Assert.AreEqual(0, Window.Get<DataGridView>(form, "dataGridView1").Rows.Count + Window.Get<DataGridView>(form, "dataGridView2").Rows.Count);
            Assert.AreEqual(new[] { "Port Open", "Erasing", "Erased", "read records successfully" }, Window.Log(form));
        }

        [Test]
        public void ClosingTheWindowClosesThePort()
        {
            OpenPort();
            // The reader is held before the form is closed and dropped, so its state can still be
            // checked afterwards.
            Serialreader port = form.mport;
            form.Close();
            form = null;
            Assert.IsFalse(port.IsOpen);
            // The stand-in answers the closing AT after 100 ms of quiet, and drops the answer when
            // it finds the port closed; wait for that, so that the next test's port does not get it.
            Thread.Sleep(500);
        }

        private static T Field<T>(Serialreader reader, string name)
        {
            return (T)typeof(Serialreader).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(reader);
        }

        [Test]
        public void ClosingAPortThatClosedItselfStopsItsReceiveThread()
        {
            // The same scenario runs twice, first closing through the button and then through the
            // window, so both paths meet a port that was already closed underneath the
            // Serialreader.
            foreach (bool byWindow in new[] { false, true })
            {
                OpenPort();
                // The private receive thread is fetched before the port is closed, because the
                // test then waits on that thread object.
                Thread receive = Field<Thread>(form.mport, "receiveThread");
                // As when the reader is pulled out: the port closes under the Serialreader.
                Field<SerialPort>(form.mport, "com").Close();
                if (byWindow)
                {
                    form.Close();
                    form = null;
                }
                else
                    Window.Click(form, "buttonlink");
                // The wait lasts up to 2 s. A thread still running is aborted before the assert,
                // since a live receive thread would keep the test process running.
                bool stopped = receive.Join(2000);
                if (!stopped)
                    receive.Abort();
                Assert.IsTrue(stopped, byWindow ? "window closed" : "Close pressed");
                // On the window pass the form is already null here, so the call only resets state;
                // on the button pass it closes the window.
                CloseWindow();
            }
        }

        [Test]
        public void AtCommandsGetTheModuleAnswers()
        {
            // Serialreader is used directly at 9600 baud, without the window, to send the module's
            // AT commands.
            Serialreader reader = new Serialreader(Port, 9600);
            try
            {
                Assert.IsTrue(reader.SendATEnable());
                Assert.AreEqual(Devices, reader.SendATDiscover());
                Assert.IsTrue(reader.SendATConnect(1));
                // An index one past the last discovered device is expected to be refused.
                Assert.IsFalse(reader.SendATConnect(Devices.Length));
            }
            finally
            {
                // Closing in finally means a failed assertion still leaves no open port and no
                // receive thread behind.
                reader.Close();
            }
        }

        /// <summary>
        /// These libc calls build a pseudo-terminal, giving a serial device path on which nothing
        /// ever answers.
        /// </summary>
        [DllImport("libc")]
        private static extern int posix_openpt(int flags);
        [DllImport("libc")]
        private static extern int grantpt(int fd);
        [DllImport("libc")]
        private static extern int unlockpt(int fd);
        [DllImport("libc")]
        private static extern IntPtr ptsname(int fd);
        [DllImport("libc")]
        private static extern int close(int fd);

        [Test]
        public void ReadRecordGivesNullWhenNothingAnswers()
        {
            // grantpt and unlockpt make the slave side openable, and ptsname gives its path, which
            // Serialreader opens as if it were a port.
            int silent = posix_openpt(2 | 0x100);   // O_RDWR | O_NOCTTY
            Assert.IsTrue(silent >= 0 && grantpt(silent) == 0 && unlockpt(silent) == 0);
            Serialreader reader = new Serialreader(Marshal.PtrToStringAnsi(ptsname(silent)), 9600);
            try
            {
                // Nothing ever writes on the master side, so the read request gets no answer;
                // ReadRecord is expected to return null rather than throw.
                Assert.IsNull(reader.ReadRecord(new byte[] { 0, 0, 0 }));
            }
            finally
            {
                // Both ends are released in finally, even when the assertion fails.
                reader.Close();
                close(silent);
            }
        }
    }
}
