/*
 * Checks that the form's serial output sends each result as a 21-byte ASCII frame. socat creates a
 * pseudo-terminal under an unused /dev/ttyUSBn path and copies every byte that arrives there into
 * a temporary file. The form is started and stopped once on that port, and the last whole frame is
 * decoded and compared with the form's labels. A second run shows that a vanished port makes Start
 * throw, while Start with the first list entry still runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CurbPlugin;
using Xunit;

namespace O3DClient.Tests
{
    public class SerialOutputTests
    {
        [Fact]
        public void EachResultGoesOutAsA21ByteFrame()
        {
            // The receiving device: socat links a pseudo-terminal as a serial port and keeps what arrives
            string port = Enumerable.Range(0, 100).Select(n => "/dev/ttyUSB" + n).First(p => !File.Exists(p));
            string received = Path.GetTempFileName();
            Process socat = Process.Start("socat", "-u pty,link=" + port + ",raw,echo=0 OPEN:" + received + ",trunc");
            // The form must not be given the port before socat has created the link.
            MainFormTests.Pump(() => File.Exists(port));
            try
            {
                MainForm form = MainFormTests.OpenForm();
                MasterRoutine.Global.portNameComboBox.SelectedItem = port;
                MainFormTests.Find<System.Windows.Forms.Button>(form, "startButton").PerformClick();
                MainFormTests.Frames(form, 1);
                MainFormTests.Find<System.Windows.Forms.Button>(form, "startButton").PerformClick();
                MasterRoutine.Global.portNameComboBox.SelectedIndex = 0;
                form.Close();

                // Gives socat time to copy the last bytes into the file.
                Thread.Sleep(500);
                byte[] all = File.ReadAllBytes(received);
                Assert.True(all.Length >= 21 && all.Length % 21 == 0, all.Length + " bytes");
                // Only the last frame is decoded, since the labels show the values from the final
                // result.
                byte[] frame = all.Skip(all.Length - 21).ToArray();
                string text = Encoding.ASCII.GetString(frame);
                Assert.Matches("^\u0002;[0-9A-F]{4};[0-9A-F]{4};[0-9A-F]{2};[0-9A-F]{2};", text);
                // Byte 18 is the low 8 bits of the sum of bytes 0 to 17; a sum of 0x3A5 gives
                // 0xA5.
                Assert.Equal((byte)frame.Take(18).Sum(b => b), frame[18]);
                Assert.Equal("\r\n", text.Substring(19));

                // Least significant digit first
                Func<int, int, int> field = (start, digits) => Convert.ToInt32(new string(text.Substring(start, digits).Reverse().ToArray()), 16);
                Assert.Equal(float.Parse(MasterRoutine.Global.distanceLabel.Text) * 1000, field(2, 4), 1.0);
                // The cast to short makes 0xFF38 read as -200, which is an angle of -2.00.
                Assert.Equal(float.Parse(MasterRoutine.Global.angleLabel.Text) * 100, (short)field(7, 4), 1.0);
                Assert.Equal(int.Parse(MasterRoutine.Global.qualityALabel.Text), field(12, 2));
                Assert.Equal(int.Parse(MasterRoutine.Global.qualityBLabel.Text), field(15, 2));

                // A port that is gone by Start fails to open, and a later Start without serial output runs
                form = MainFormTests.OpenForm();
                MasterRoutine.Global.portNameComboBox.SelectedItem = port;
                File.Delete(port);
                System.Windows.Forms.Button startButton = MainFormTests.Find<System.Windows.Forms.Button>(form, "startButton");
                // The port was deleted, so opening it fails.
                Assert.ThrowsAny<IOException>(() => startButton.PerformClick());
                MasterRoutine.Global.portNameComboBox.SelectedIndex = 0;
                startButton.PerformClick();
                MainFormTests.Frames(form, 1);
                startButton.PerformClick();
                form.Close();
                Assert.Equal("50", MasterRoutine.Global.qualityALabel.Text);
            }
            finally
            {
                socat.Kill();
                File.Delete(port);
                File.Delete(received);
            }
        }
    }
}
