/*
 * The window's jobs that need no reader: layout and captions in both languages, the port list,
 * the port checks, and the two exports. Each test creates and shows Form1 as Program does.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Handlerusbgetter;
using NUnit.Framework;

namespace FDXABRecordImporter.Tests
{
    /// <summary>
    /// Reaches Form1's private controls and handlers by name, as a user reaches them by sight.
    /// </summary>
    static class Window
    {
        public static Form1 Show(string culture)
        {
            // The culture is set on the test thread before the form is built, so its captions
            // follow it. It is never restored, so it carries into later tests on that thread.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
            Form1 form = new Form1();
            form.Show();
            return form;
        }

        public static T Get<T>(Form1 form, string name)
        {
            // GetField returns null for an unknown name, so a renamed control shows up as a
            // NullReferenceException here.
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        public static void Call(Form1 form, string handler, object sender)
        {
            // The handler is called with EventArgs.Empty, for events such as a drop-down that have
            // no programmatic trigger like PerformClick.
            typeof(Form1).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { sender, EventArgs.Empty });
        }

        public static void Click(Form1 form, string button)
        {
            // The click handler runs on this thread before PerformClick returns, so log lines it
            // adds directly are already there.
            Get<Button>(form, button).PerformClick();
        }

        public static string[] Log(Form1 form)
        {
            return Get<ListBox>(form, "listBoxdisplay").Items.Cast<string>().ToArray();
        }

        /// <summary>
        /// Pumps the window's messages until the log holds the line or the time is up, for lines
        /// that other threads queue through BeginInvoke.
        /// </summary>
        public static bool WaitForLine(Form1 form, string line, int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            // The check runs again after the deadline, so a line that arrives during the last pump
            // still counts.
            while (!Log(form).Contains(line) && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return Log(form).Contains(line);
        }
    }

    [TestFixture]
    public class WindowTests
    {
        private Form1 form;
        private string folder;

        [SetUp]
        public void MakeFolder()
        {
            // A fresh random folder per test keeps one test's exports apart from another's.
            folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
        }

        [TearDown]
        public void CloseWindow()
        {
            if (form != null)
                form.Close();
            // The Excel test makes the folder the working directory, so the working directory
            // moves off it before it is deleted with its contents.
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(folder, true);
        }

        [Test]
        public void OpensLaidOutInEnglishWithThePortList()
        {
            form = Window.Show("en-US");
            Assert.AreEqual("FDX-A/B Record Importer", form.Text);
            // Every control needs a nonzero size and a location other than (0, 0), so a control
            // placed at the top-left corner also fails.
            foreach (Control control in form.Controls)
                Assert.IsFalse(control.Size.IsEmpty || control.Location.IsEmpty, control.Name);
            Assert.AreEqual(new[] { "Port", "Open", "Get Records", "Erase All", "To Excel", "To TXT" },
                new[] { "label1", "buttonlink", "buttongetrecord", "buttoneraseall", "button3", "buttontotxt" }.Select(name => Window.Get<Control>(form, name).Text));

            ComboBox ports = Window.Get<ComboBox>(form, "comboBoxcom");
            // The list filled at start-up must match the system's ports. After it is cleared, the
            // drop-down handler must fill it again.
            Assert.AreEqual(SerialPort.GetPortNames(), ports.Items.Cast<string>().ToArray());
            ports.Items.Clear();
            Window.Call(form, "comboxcomdropdown", ports);
            Assert.AreEqual(SerialPort.GetPortNames(), ports.Items.Cast<string>().ToArray());
        }

        [Test]
        public void OpensInChineseUnderAZhCulture()
        {
            form = Window.Show("zh-CN");
            // Under zh-CN the captions, column headers and log messages all switch, and the layout
            // still gives controls a size.
            Assert.AreEqual("打开", Window.Get<Button>(form, "buttonlink").Text);
            Assert.AreEqual("国家代码", Window.Get<DataGridView>(form, "dataGridView1").Columns[1].HeaderText);
            Assert.IsFalse(Window.Get<Button>(form, "buttonlink").Size.IsEmpty);
            Window.Click(form, "buttongetrecord");
            Assert.AreEqual(new[] { "通讯口未打开" }, Window.Log(form));
        }

        [Test]
        public void GetRecordsAndEraseAllNeedAnOpenPort()
        {
            form = Window.Show("en-US");
            Window.Click(form, "buttongetrecord");
            Window.Click(form, "buttoneraseall");
            // Each press with no open port adds exactly one warning and does nothing else.
            Assert.AreEqual(new[] { "port not open!", "port not open!" }, Window.Log(form));
        }

        [Test]
        public void ToExcelWritesASheetPerGrid()
        {
            form = Window.Show("en-US");
            // Only the first five bytes appear, so the 8-byte record shows as 01A203B405 and the
            // second shows as 000000002A.
            form.AddFDXARecord(new byte[] { 0x01, 0xA2, 0x03, 0xB4, 0x05, 0, 0, 0 });
            form.AddFDXARecord(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x2A });
            form.AddFDXBRecord(999, 274877906943);
            // The Excel export writes each sheet as "<sheet name>.csv" into the working directory,
            // with the header row first.
            Environment.CurrentDirectory = folder;
            Window.Click(form, "button3");
            Assert.AreEqual(new[] { "No.,ID", "0,01A203B405", "1,000000002A" }, File.ReadAllLines("FDX-A.csv"));
            Assert.AreEqual(new[] { "No.,Country Code,National Code", "0,999,274877906943" }, File.ReadAllLines("FDX-B.csv"));
        }

        [Test]
        public void ToTxtWritesBothSectionsToTheChosenFile()
        {
            form = Window.Show("en-US");
            form.AddFDXARecord(new byte[] { 0x01, 0xA2, 0x03, 0xB4, 0x05 });
            form.AddFDXBRecord(250, 1000000001);
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = Path.Combine(folder, "records.txt");
            // The dialog is never shown; calling the OK handler with FileName already set acts as
            // if the user accepted that path.
            form.fileokclick(dialog, new CancelEventArgs());
            Assert.AreEqual(new[] {
                "***********************FDX-A Record***************************",
                "             ID",
                "          01A203B405",
                "***********************FDX-B Record***************************",
                "        Country Code     National Code",
                "                 250          1000000001" }, File.ReadAllLines(dialog.FileName));
            // A successful save adds a single log line.
            Assert.AreEqual(new[] { "Save Successful" }, Window.Log(form));
        }
    }
}
