using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The window tests share the UI thread's message loop and the stand-ins share fixed ports.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FensaTro.Tests
{
    /// <summary>
    /// Drives MainForm as a user does: open it, pick a device, click Start, wait for the result.
    /// </summary>
    static class Window
    {
        public static MainForm Open(string updateMethod)
        {
            MainForm form = new MainForm();
            form.Show();
            form.comboDevice.SelectedItem = form.comboDevice.Items.Cast<DeviceConfig>().First(d => d.UpdateMethod == updateMethod);
            return form;
        }

        /// <summary>
        /// Clicks Start and lets the UI thread pump until Start is enabled again.
        /// </summary>
        public static void Run(MainForm form)
        {
            form.buttonStart.PerformClick();
            Stopwatch watch = Stopwatch.StartNew();
            while (!form.buttonStart.Enabled)
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "the transfer did not finish");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Sends a firmware file to the address with the device of updateMethod and gives the
        /// status line that the window ends in.
        /// </summary>
        public static string FinalStatus(string updateMethod, string address, string tcpPort)
        {
            using (MainForm form = Open(updateMethod))
            {
                form.textAddress.Text = address;
                form.textPort.Text = tcpPort;
                WriteFirmware(form.textFile.Text = Path.Combine(TempDir(), "fw.bin"));
                Run(form);
                return form.labelStatus.Text;
            }
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "fensatro-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// A firmware file whose length is not a multiple of the 512-byte block.
        /// </summary>
        public static byte[] WriteFirmware(string path, int length = 1300)
        {
            byte[] data = new byte[length];
            new Random(length).NextBytes(data);
            File.WriteAllBytes(path, data);
            return data;
        }
    }

    /// <summary>
    /// A program run beside a test (the device stand-in, socat): its output is gathered, and it
    /// is killed on Dispose.
    /// </summary>
    sealed class Helper : IDisposable
    {
        private readonly Process process;
        private readonly List<string> lines = new List<string>();

        public Helper(string program, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            process = Process.Start(info);
            process.OutputDataReceived += (sender, e) => { lock (lines) lines.Add(e.Data); };
            process.BeginOutputReadLine();
        }

        public static Helper StandIn(string imagePath, string where)
        {
            Helper device = new Helper("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceStub.exe") + " " + imagePath + " " + where);
            device.WaitFor("listening");
            return device;
        }

        /// <summary>
        /// A socat pty pair standing for the serial cable, its ends at dir/ttyA and dir/ttyB.
        /// </summary>
        public static Helper Cable(string dir)
        {
            Helper cable = new Helper("socat", "pty,raw,echo=0,link=" + dir + "/ttyA pty,raw,echo=0,link=" + dir + "/ttyB");
            Stopwatch watch = Stopwatch.StartNew();
            while (!File.Exists(dir + "/ttyA") || !File.Exists(dir + "/ttyB"))
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "socat made no pty pair");
                Thread.Sleep(20);
            }
            return cable;
        }

        public string Output
        {
            get { lock (lines) return string.Join("\n", lines); }
        }

        public void WaitFor(string text)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!Output.Contains(text))
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "no \"" + text + "\" in:\n" + Output);
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit();
        }
    }
}
