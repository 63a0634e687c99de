using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace FensaTro.Tests
{
    public class BootloaderTests
    {
        /// <summary>
        /// Flashes a 1,300-byte file through the device stand-in: it must hold the file padded
        /// with zeros to whole blocks and have ACKed the verify. A bootloader file longer than
        /// its 12,287-byte cap must reach the device cut at the cap.
        /// </summary>
        private static void FlashAndCheck(MainForm form, Helper device, string dir)
        {
            byte[] data = Window.WriteFirmware(form.textFile.Text = Path.Combine(dir, "fw.bin"));
            Window.Run(form);

            device.WaitFor(": ACK");
            // 1,300 bytes fill three 512-byte blocks, so 1,536 bytes arrive, the last 236 of them
            // zero.
            byte[] padded = new byte[1536];
            data.CopyTo(padded, 0);
            Assert.Equal(padded, File.ReadAllBytes(Path.Combine(dir, "got.bin")));
            Assert.Equal("Transfer complete.", form.labelStatus.Text);
            Assert.Equal(form.progressBar1.Maximum, form.progressBar1.Value);

            form.comboFirmware.SelectedIndex = 2;
            data = Window.WriteFirmware(form.textFile.Text = Path.Combine(dir, "boot.bin"), 13000);
            Window.Run(form);
            // The 12,287 capped bytes round up to 24 blocks, which is 12,288 bytes, so one zero
            // byte follows them.
            byte[] capped = new byte[12288];
            Array.Copy(data, capped, 12287);
            Assert.Equal(capped, File.ReadAllBytes(Path.Combine(dir, "got.bin")));
        }

        [Fact]
        public void FlashesOverSerialPort()
        {
            string dir = Window.TempDir();
            using (Helper cable = Helper.Cable(dir))
            using (Helper device = Helper.StandIn(Path.Combine(dir, "got.bin"), dir + "/ttyB"))
            using (MainForm form = Window.Open("ComPort"))
            {
                form.textAddress.Text = dir + "/ttyA";
                FlashAndCheck(form, device, dir);
            }
        }

        [Fact]
        public void FlashesOverTcpSerialLink()
        {
            string dir = Window.TempDir();
            using (Helper device = Helper.StandIn(Path.Combine(dir, "got.bin"), "4001"))
            using (MainForm form = Window.Open("TcpComPort"))
            {
                form.textAddress.Text = "127.0.0.1";
                form.textPort.Text = "4001";
                FlashAndCheck(form, device, dir);
            }
        }

        [Fact]
        public void DeviceThatNeverAnswersFailsAtTheBootloader()
        {
            string dir = Window.TempDir();
            using (Helper cable = Helper.Cable(dir))
            {
                // Nothing is on the other end, so the goto-boot frame gets no answer and the
                // transfer stops at its first step.
                Assert.Equal("Transfer failed at: Initializing bootloader", Window.FinalStatus("ComPort", dir + "/ttyA", ""));
            }
        }

        [Fact]
        public void AddressWhereNothingListensCannotConnect()
        {
            // Nothing listens on 4002, so no step is reached and the status line keeps the
            // transfer's own connection message.
            Assert.StartsWith("Unable to connect", Window.FinalStatus("TcpComPort", "127.0.0.1", "4002"));
        }

        [Fact]
        public void PortWritesPlainFramesAndTakesOnlyAckAsAccepted()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            ASETcpSerialPort port = new ASETcpSerialPort("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            Assert.True(port.Connect());
            using (TcpClient device = listener.AcceptTcpClient())
            {
                // The NAK is queued before the frame is sent, so the answer is already waiting.
                device.GetStream().WriteByte(0x15);
                Assert.False(port.ldrSendStartImage(1, 0x0800E000, "v1.2"));

                // The frame is three header bytes plus a 15-byte payload. The header holds the
                // command 0x02 and the length bytes 0, 15. The payload holds type 1, the address
                // 0x0800E000 big-endian, and v1.2 padded with six zeros.
                byte[] frame = new byte[18];
                Assert.Equal(frame.Length, device.GetStream().Read(frame, 0, frame.Length));
                Assert.Equal(new byte[] { 0x02, 0, 15, 1, 0x08, 0x00, 0xE0, 0x00, (byte)'v', (byte)'1', (byte)'.', (byte)'2', 0, 0, 0, 0, 0, 0 }, frame);
            }
            // The device socket is closed by now, so either ReadByte gives -1, which is not ACK,
            // or the write throws an IOException; both give false.
            Assert.False(port.ldrSendVerify(0x1234));
            port.Disconnect();
            listener.Stop();
        }
    }
}
