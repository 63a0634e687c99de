using System.IO;
using Xunit;

namespace FensaTro.Tests
{
    public class ComCenterTests
    {
        [Fact]
        public void SendsFileThroughComCenter()
        {
            string dir = Window.TempDir();
            using (Helper device = Helper.StandIn(Path.Combine(dir, "got.bin"), "comcenter"))
            using (MainForm form = Window.Open("TcpComCenter"))
            {
                form.textAddress.Text = "127.0.0.1";
                // The version in the name's parentheses, v2, must reach the header text, and 1300
                // is the file's length.
                byte[] data = Window.WriteFirmware(form.textFile.Text = Path.Combine(dir, "dial(v2).bin"));
                Window.Run(form);

                device.WaitFor("written");
                Assert.Contains("header type 1 text v2 size 1300", device.Output);
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "got.bin")));
                Assert.Equal("Transfer complete.", form.labelStatus.Text);
            }
        }

        [Fact]
        public void DeviceThatDoesNotWakeIsNotFound()
        {
            Assert.StartsWith("Failed to find device at: ", Window.FinalStatus("TcpComCenter", "127.0.0.1", ""));
        }
    }
}
