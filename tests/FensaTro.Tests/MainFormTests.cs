/*
 * Checks window behaviour that needs no device: Start with an empty file path must set an error
 * status, write an error to the log and leave progress at zero, and each firmware choice must fill
 * the file box.
 */
using System.IO;
using Xunit;

namespace FensaTro.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void StartWithNoFileReportsItAndStartsNothing()
        {
            string logPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "FensaTro.log");
            // The log's current length, or 0 if it does not exist, marks where this test's lines
            // begin, so older entries cannot satisfy the check.
            long logged = File.Exists(logPath) ? new FileInfo(logPath).Length : 0;
            using (MainForm form = Window.Open("ComPort"))
            {
                form.textFile.Text = "";
                Window.Run(form);

                Assert.Equal("Unable to open the file: ", form.labelStatus.Text);
                // Progress still at 0 shows that no transfer began.
                Assert.Equal(0, form.progressBar1.Value);
            }
            using (FileStream log = File.OpenRead(logPath))
            {
                log.Seek(logged, SeekOrigin.Begin);
                Assert.Contains("ERROR Unable to open", new StreamReader(log).ReadToEnd());
            }
        }

        [Fact]
        public void PickingDeviceOrFirmwarePutsItsPathInTheFileBox()
        {
            using (MainForm form = Window.Open("TcpComCenter"))
            {
                // Before any pick, the file box already holds the first firmware entry's name.
                Assert.Equal("app(1.0.0).bin", form.textFile.Text);
                form.comboFirmware.SelectedIndex = 1;
                Assert.Equal("dial(1.0.0).bin", form.textFile.Text);
                form.comboFirmware.SelectedIndex = 2;
                Assert.Equal("boot(1.0.0).bin", form.textFile.Text);
            }
        }
    }
}
