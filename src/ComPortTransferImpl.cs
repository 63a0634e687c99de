/*
 * Sends a firmware image file to a device over a serial port on a background thread, and reports
 * progress and the outcome back to a MainForm. The constructor opens the file and sizes the form's
 * progress bar. Start then runs transferFile, but only if that open succeeded. transferFile
 * connects, asks the device to enter its loader, starts an image at an address chosen by
 * firmwareType, streams the file in 512-byte blocks while keeping a running byte sum, and finally
 * asks the device to verify that sum. The worker thread writes successfulTransfer and
 * lastLocation, which are read back through SuccessfulTranser and GetLastLocation.
 */
using System;
using System.Windows.Forms;


namespace FensaTro
{
    class ComPortTransferImpl : ITransfer
    {
        //Device Config
        private DeviceConfig deviceConfig;

        //SerialPort to use
        private ASESerialPort serialPort;

        //File Parameters
        private string fname;
        System.IO.FileStream fileStream;

        //Delegates for asynchornous flash functions
        delegate void TransferFile();

        //File state flag
        private bool fileError;

        //Buffer state variables
        private const int BUFFER_TRANSFER_SIZE = 512;
        /// <summary>
        /// This is also the size of every block sent: a short final read is still sent as a full
        /// 512-byte buffer padded with zeros.
        /// </summary>
        private const int PAYLOAD_SIZE = 512;

        //Connection parameters
        private string comPort = "";

        //Tracks if the firmware is successfully updated
        private bool successfulTransfer;

        //Logger
        private Logger log = Logger.instance();

        //Program status flags
        private string lastLocation = "";

        //Parant Form
        private MainForm parentForm;

        //Firmware Type
        private int firmwareType;

        /// <summary>
        /// The file is opened here so a caller can test IsFileError before calling Start; the
        /// stream stays open until transferFile closes it in its finally block.
        /// </summary>
        public ComPortTransferImpl(MainForm parentForm, DeviceConfig deviceConfig, int firmwareType, string comPort, string fname)
        {
            this.parentForm = parentForm;
            this.deviceConfig = deviceConfig;
            this.comPort = comPort;
            this.fname = fname;
            this.firmwareType = firmwareType;

            //Check to the see if file is openable
            try
            {
                fileStream = new System.IO.FileStream(fname, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                parentForm.progressBar1.Maximum = (int)fileStream.Length;
                // Step is set to the block size so the bar can advance by one block per step.
                parentForm.progressBar1.Step = BUFFER_TRANSFER_SIZE;
            }
            catch (Exception e)
            {
                log.LogError("Unable to open " + fname, e);
                // On failure fileStream stays null and Start does nothing, so no thread runs and
                // this class never calls Finished.
                fileError = true;
            }
        }

        public bool IsFileError()
        {
            return fileError;
        }

        public void Start()
        {
            if (!fileError)
            {
                //Kick of the flash program thread
                System.Threading.Thread thread = new System.Threading.Thread(this.transferFile);
                // As a background thread it does not keep the process alive if the application
                // exits during a transfer.
                thread.IsBackground = true;
                thread.Start();
            }
        }

        public void Stop()
        {

        }

        public void UpdateStatus(string message)
        {
            parentForm.UpdateStatus(message);
            Log(message);
        }

        public void Log(string msg)
        {
            log.LogMessageToFile("ComPort::" + msg);
        }

        public void UpdateProgress()
        {
            parentForm.UpdateProgress();
        }

        public void Finished()
        {
            parentForm.Finished();
        }

        public string GetLastLocation()
        {
            return lastLocation;
        }

        public bool SuccessfulTranser()
        {
            return successfulTransfer;
        }

        public void SetCancelState(bool state)
        {
            parentForm.SetCancelState(state);
        }

        /// <summary>
        /// Runs on the worker thread started by Start. The two connection-failure returns call
        /// Finished themselves; the other paths call it after the finally block has closed the file
        /// and disconnected the port.
        /// </summary>
        private void transferFile()
        {
            // Cleared first so that a failure before the loader command leaves the result false.
            successfulTransfer = false;

            try
            {
                UpdateStatus("Connecting to ASE Device at " + comPort + "...");

                try
                {
                    //Connect to ASE
                    serialPort = new ASESerialPort(comPort);

                    //Look for a connection to the board
                    if (serialPort.Connect())
                    {
                        UpdateStatus("Found ASE Device at " + comPort);
                    }
                    else
                    {
                        UpdateStatus("Unable to connect to the ASE Device at: " + comPort);
                        // Finished is called here because the return skips the call at the end of
                        // the method; the finally block still closes the file and disconnects the
                        // port if it was created.
                        Finished();
                        return;
                    }
                }
                catch (Exception)
                {
                    // Probably couldn't find serial port
                    UpdateStatus("Unable to connect to the ASE Device at: " + comPort);
                    Finished();
                    return;
                }

                //Disable cancelling
                SetCancelState(false);

                long flashAddress = 0;

                //Go to the bootloader
                UpdateStatus("Initializing bootloader...");

                // lastLocation names the step in progress, so after a failure GetLastLocation
                // tells which step stopped.
                lastLocation = "Initializing bootloader";

                successfulTransfer = serialPort.ldrSendGotoBoot("DPL");

                if (successfulTransfer)
                {
                    System.Threading.Thread.Sleep(500);

                    // Only firmware types 0, 1 and 2 get a flash address and a size cap. Any other
                    // value is sent with address 0 and no cap.
                    long maxByteCount = fileStream.Length;
                    if (firmwareType == 0)
                    {
                        flashAddress = 0x08003000;
                        maxByteCount = Math.Min(maxByteCount, 53247);
                    }
                    else if (firmwareType == 1)
                    {
                        flashAddress = 0x0800E000;
                        maxByteCount = Math.Min(maxByteCount, 131071);
                    }
                    else if (firmwareType == 2)
                    {
                        flashAddress = 0x08000000;
                        maxByteCount = Math.Min(maxByteCount, 12287);
                    }

                    // The version sent with the start-image command is cut to at most 10
                    // characters, e.g. "1.2.3-beta-build" becomes "1.2.3-beta".
                    string version = deviceConfig.AppVersion;
                    if (version.Length > 10)
                    {
                        version = version.Substring(0, 10);
                    }

                    lastLocation = "Initializing transfer";
                    UpdateStatus("Initializing transfer...");
                    successfulTransfer = serialPort.ldrSendStartImage(firmwareType, flashAddress, version);

                    if (successfulTransfer)
                    {
                        // crc is a 16-bit sum of every byte sent. buf is zeroed before the first
                        // read and after each block, so a short last read leaves zeros rather than
                        // the previous block's bytes in both the block sent and the sum.
                        byte[] buf = new byte[PAYLOAD_SIZE];
                        ushort crc = 0;
                        int bytesRead;
                        int totalBytes = 0;
                        int blockIndex = 0;

                        // Zero the payload buffer
                        for (int i = 0; i < PAYLOAD_SIZE; ++i)
                        {
                            buf[i] = 0;
                        }

                        UpdateStatus("Transfer in progress...");

                        lastLocation = String.Format("Transfer {0:0,0} of {1:0,0} bytes.", totalBytes, fileStream.Length);

                        //Read from file, up to the cap, and send to device
                        while (successfulTransfer && (bytesRead = fileStream.Read(buf, 0, (int)Math.Min(buf.Length, maxByteCount - totalBytes))) != 0)
                        {
                            // Each pass reads at most 512 bytes and never past maxByteCount. For
                            // firmwareType 2 and a 20,000-byte file, after 23 full blocks
                            // totalBytes is 11,776 and the next read asks for 511 bytes. Math.Min
                            // then gives 0, Read returns 0, and the loop ends after 24 blocks. A
                            // false result from the device also ends the loop, after this block's
                            // progress has been reported.
                            successfulTransfer = serialPort.ldrSendDialCodeBlock(blockIndex, buf);
                            blockIndex++;

                            //Update progress bar
                            totalBytes += bytesRead;
                            string message = String.Format("Transferred {0:0,0} of {1:0,0} bytes.", totalBytes, fileStream.Length);
                            lastLocation = String.Format("Transfer {0:0,0} of {1:0,0} bytes.", totalBytes, fileStream.Length);
                            System.Console.WriteLine("bytesRead=" + bytesRead);
                            UpdateStatus(message);
                            UpdateProgress();

                            System.Console.WriteLine(message);
                            if (!successfulTransfer)
                            {
                                System.Console.WriteLine("blockNum=" + blockIndex);
                            }

                            for (int i = 0; i < PAYLOAD_SIZE; ++i)
                            {
                                // ushort addition wraps: bytes 0xFF and 0x01 add up to 0x100, and
                                // a sum reaching 0x10000 goes back to 0. Zero padding adds
                                // nothing.
                                crc += buf[i];
                            }

                            System.Console.WriteLine("blockNum=" + blockIndex);
                            System.Console.WriteLine("crc={0:X}", crc);

                            // Zero the payload buffer
                            for (int i = 0; i < PAYLOAD_SIZE; ++i)
                            {
                                buf[i] = 0;
                            }
                        }

                        //Verify The CRC
                        if (successfulTransfer)
                        {
                            // Verification runs only if every block was accepted, and its result
                            // becomes the final success value.
                            System.Console.WriteLine("Checking crc...");
                            successfulTransfer = serialPort.ldrSendVerify(crc);
                            System.Console.WriteLine("crc=" + successfulTransfer);
                        }
                    }
                    else
                    {
                        System.Console.WriteLine("Failed to SendStartImage");
                    }
                }
                else
                {
                    System.Console.WriteLine("Failed to GotoBoot");
                }
            }
            catch (Exception e)
            {
                // Any exception from the serial or file calls marks the transfer as failed and
                // shows the full exception text as the status.
                successfulTransfer = false;
                UpdateStatus(e.ToString());
            }
            finally
            {
			    // Both resources are released whatever the outcome, including the early returns
			    // after a failed connection.
			    if (fileStream != null)
			    {
			        fileStream.Close();
			    }
                if (serialPort != null)
                {
                    serialPort.Disconnect();
                }
            }

            //Re-enable cancelling
            Finished();
        }
    }
}
