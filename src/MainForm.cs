/*
 * Loads the device list from Devices.xml into the device box and keeps the file box filled from
 * the picked device's per-firmware paths. On Start it builds the transfer object held in the
 * transfer field. The running transfer then calls UpdateStatus, UpdateProgress, SetCancelState and
 * Finished, and each of these goes through OnUiThread. Finished turns Start back on so the next
 * run can begin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace FensaTro
{
    /// <summary>
    /// The main window: a device from Devices.xml, a firmware and a file are picked, and Start
    /// runs the transfer that the device's UpdateMethod names. The transfers call back from their
    /// own thread, so each callback is posted onto the UI thread.
    /// </summary>
    partial class MainForm : Form
    {
        private ITransfer transfer;

        public MainForm()
        {
            InitializeComponent();

            XmlSerializer serializer = new XmlSerializer(typeof(List<DeviceConfig>));
            // Devices.xml must sit beside the program; if it is missing or is not a valid list of
            // DeviceConfig, the constructor throws and the window never opens.
            using (Stream devices = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Devices.xml")))
            {
                comboDevice.Items.AddRange(((List<DeviceConfig>)serializer.Deserialize(devices)).ToArray());
            }
            comboDevice.DisplayMember = "DisplayName";
            // Setting an index raises SelectedIndexChanged, so FillFilePath runs here but finds no
            // device yet; selecting the first device below then fills the path.
            comboFirmware.SelectedIndex = 0;
            if (comboDevice.Items.Count > 0)
            {
                comboDevice.SelectedIndex = 0;
            }
        }

        private DeviceConfig SelectedDevice
        {
            get { return (DeviceConfig)comboDevice.SelectedItem; }
        }

        /// <summary>
        /// Puts the picked device's path for the picked firmware into the file box.
        /// </summary>
        private void FillFilePath(object sender, EventArgs e)
        {
            DeviceConfig device = SelectedDevice;
            if (device != null)
            {
                // The order must match the firmware box items Application, Dialcode, Bootloader:
                // index 2, for example, picks BootloaderPath.
                string[] paths = { device.AppPath, device.DialcodePath, device.BootloaderPath };
                textFile.Text = paths[comboFirmware.SelectedIndex];
            }
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = SelectedDevice.FileFilter;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    textFile.Text = dialog.FileName;
                }
            }
        }

        private void buttonStart_Click(object sender, EventArgs e)
        {
            DeviceConfig device = SelectedDevice;
            progressBar1.Value = 0;
            switch (device.UpdateMethod)
            {
                case "ComPort":
                    // The firmware box index, 0 to 2 in that same order, is handed on as the
                    // firmware kind.
                    transfer = new ComPortTransferImpl(this, device, comboFirmware.SelectedIndex, textAddress.Text, textFile.Text);
                    break;
                case "TcpComPort":
                    transfer = new TcpComPortTransferImpl(this, device, comboFirmware.SelectedIndex, textAddress.Text, int.Parse(textPort.Text), textFile.Text);
                    break;
                case "TcpComCenter":
                    // The ComCenter transfer takes only the address and the file, not the device
                    // or the firmware kind.
                    transfer = new TcpComCenterTransferImpl(this, textAddress.Text, textFile.Text);
                    break;
                default:
                    UpdateStatus("Unknown update method: " + device.UpdateMethod);
                    return;
            }

            // This is checked before Start is disabled, so an unreadable file leaves the form
            // ready for another try.
            if (transfer.IsFileError())
            {
                UpdateStatus("Unable to open the file: " + textFile.Text);
                return;
            }
            // Start stays off until Finished turns it back on, so it cannot be clicked again while
            // a transfer runs.
            buttonStart.Enabled = false;
            transfer.Start();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            if (transfer != null)
            {
                // Cancel both stops a running transfer and closes the window.
                transfer.Stop();
            }
            Close();
        }

        public void UpdateStatus(string message)
        {
            OnUiThread(delegate { labelStatus.Text = message; });
        }

        public void UpdateProgress()
        {
            OnUiThread(delegate { progressBar1.PerformStep(); });
        }

        public void SetCancelState(bool state)
        {
            OnUiThread(delegate { buttonCancel.Enabled = state; });
        }

        /// <summary>
        /// Reports the result. A failure names the last step the transfer reached; where it
        /// reached none, its own last status line already tells what failed and stays.
        /// </summary>
        public void Finished()
        {
            OnUiThread(delegate
            {
                buttonStart.Enabled = true;
                buttonCancel.Enabled = true;
                if (transfer.SuccessfulTranser())
                {
                    labelStatus.Text = "Transfer complete.";
                }
                else if (transfer.GetLastLocation() != "")
                {
                    labelStatus.Text = "Transfer failed at: " + transfer.GetLastLocation();
                }
            });
        }

        private void OnUiThread(MethodInvoker action)
        {
            if (InvokeRequired)
            {
                // BeginInvoke posts without waiting, so the transfer thread does not block on the
                // UI, and the posted calls run in the order they were sent.
                BeginInvoke(action);
            }
            else
            {
                // Calls already on the UI thread, such as UpdateStatus from buttonStart_Click, run
                // at once.
                action();
            }
        }
    }
}
