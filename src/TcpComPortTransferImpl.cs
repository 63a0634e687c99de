/*
 * Flashes a firmware file through an ASETcpSerialPort on a background thread as a bootloader
 * exchange: go-to-boot, then start-image with a load address and version text, then numbered
 * 512-byte data blocks and a 16-bit checksum verify. Each step runs only if the previous one
 * returned true, and successfulTransfer carries that result to SuccessfulTranser. lastLocation
 * records the stage last reached, so a caller can tell where a failed run stopped. The file stream
 * is closed after one run, so an instance serves a single transfer.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace FensaTro
{
	class TcpComPortTransferImpl : ITransfer
	{
		private delegate void TransferFile();

		private ASETcpSerialPort tcpPort;

		private String				serverIP;
		private int					serverPort;
		private String				fname;
		private DeviceConfig		deviceConfig;
		private FileStream			fileStream;
		private const int			BUFFER_TRANSFER_SIZE	= 512;
		private const int			PAYLOAD_SIZE	= 512;
		private bool				fileError;
		private bool				successfulTransfer;
		private MainForm			parentForm;
		private int					firmwareType;

		private Logger		log			= Logger.instance();
		private String		lastLocation	= "";

		public TcpComPortTransferImpl(MainForm parentForm, DeviceConfig deviceConfig, int firmwareType, String serverIP,
			int port, String fname)
		{
			this.parentForm			= parentForm;
			this.deviceConfig		= deviceConfig;
			this.serverIP			= serverIP;
			this.serverPort			= port;
			this.fname				= fname;
			// firmwareType later selects the load address and the byte cap in transferFile.
			this.firmwareType		= firmwareType;
			
			try
			{
				// Opening in the constructor lets IsFileError report a bad file before Start
				// creates the thread.
				fileStream			= new FileStream(fname, FileMode.Open, FileAccess.Read);
				parentForm.progressBar1.Maximum = (int)this.fileStream.Length;
				parentForm.progressBar1.Step = BUFFER_TRANSFER_SIZE;
			}
			catch(System.Exception e)
			{
				log.LogError("Unable to open " + fname, e);
				fileError = true;
			}
		}

		public bool IsFileError()
		{
			return fileError;
		}

		public void Start()
		{
			if(fileError)
				return;

			Thread th = new Thread(new ThreadStart(this.transferFile));
			th.IsBackground = true;
			th.Start();
		}

		public void Stop()
		{
			
		}
	
		public void UpdateStatus(String message)
		{
			this.parentForm.UpdateStatus(message);
			this.Log(message);
		}

		public void Log(String msg)
		{
			log.LogMessageToFile("TcpPort::" + msg);
		}

		public void UpdateProgress()
		{
			this.parentForm.UpdateProgress();
		}

		public void Finished()
		{
			this.parentForm.Finished();
		}

		public String GetLastLocation()
		{
			return lastLocation;
		}

		public bool SuccessfulTranser()
		{
			return successfulTransfer;
		}
		public void SetCancelState(bool state)
		{
			this.parentForm.SetCancelState(state);
		}
		
		private void transferFile()
		{
			this.successfulTransfer		= false;

			try
			{
				UpdateStatus("Connecting to Device at " + this.serverIP + ":" + this.serverPort + "...");
				try
				{
					// A false return and an exception give the same message; on either early
					// return the finally block still disconnects.
					tcpPort		= new ASETcpSerialPort(serverIP, serverPort);
					if(tcpPort.Connect())
					{
						UpdateStatus("Found Device at " + this.serverIP + ":" + this.serverPort);
					}
					else
					{
						UpdateStatus("Unable to connect to the Device at: " + this.serverIP + ":" + this.serverPort);
						Finished();
						return;
					}
				}
				catch(Exception)
				{
					UpdateStatus("Unable to connect to the Device at: " + this.serverIP + ":" + this.serverPort);
					Finished();
					return;
				}
				SetCancelState(false);
				
				FileInfo fileInfo		= new FileInfo(fname);
				
				UpdateStatus("Initializing bootloader...");
				
				// lastLocation is set before each stage, so after a failure it names the stage
				// that was in progress.
				lastLocation = "Initializing bootloader";
				
				//GOTO BOOT
				successfulTransfer = tcpPort.ldrSendGotoBoot("DPL");
				if(successfulTransfer)
				{
					Thread.Sleep(500);
									
					//START IMAGE
					long startAddr = 0;
					long maxByteCount;

					maxByteCount = fileInfo.Length;
					// Types 0, 1 and 2 each get their own start address and byte cap, while any
					// other type keeps startAddr 0 and no cap; type 2 with a 20000-byte file sends
					// 23 full blocks (11776 bytes) and then a 511-byte block, after which the read
					// asks for 0 bytes and the loop ends.
					if(firmwareType == 0)
					{
						startAddr = 0x08003000;
						maxByteCount = (maxByteCount > 53247) ? 53247 : maxByteCount;
					}
					else if(firmwareType == 1)
					{
						startAddr = 0x0800E000;
						maxByteCount = (maxByteCount > 131071)  ? 131071 : maxByteCount;
					}
					else if(firmwareType == 2)
					{				
						startAddr = 0x08000000;
						maxByteCount = (maxByteCount > 12287)  ? 12287 : maxByteCount;
					}

					String fileVersion = deviceConfig.AppVersion;
					// Only the first 10 characters of the version are passed to start-image.
					if(fileVersion.Length > 10)
					{
						fileVersion = fileVersion.Substring(0, 10);
					}
					
					lastLocation = "Initializing transfer";
					UpdateStatus("Initializing transfer...");
					
					successfulTransfer = tcpPort.ldrSendStartImage(firmwareType, startAddr, fileVersion);
					if(successfulTransfer)
					{
						ushort checkSum = 0;
						int bytesRead;
						int bytesTransferred = 0;
						int blockNum = 0;
						byte[] dataBuffer = new byte[BUFFER_TRANSFER_SIZE];

						// The buffer starts all zeros and is cleared again after each block, which
						// supplies the zero padding of a short last block.
						for(int i = 0; i < BUFFER_TRANSFER_SIZE; i++)
						{
							dataBuffer[i] = 0;
						}

						UpdateStatus("Transfer in progress...");
						
						lastLocation =  "Transfer " 
							+ string.Format("{0:0,0}", bytesTransferred) 
							+ " of " 
							+ string.Format("{0:0,0}", fileStream.Length) 
							+ " bytes.";

						// Stops on the first failed block, at end of file or at the cap; a short last
						// block is sent padded with zeros.
						while (successfulTransfer && (bytesRead = this.fileStream.Read(dataBuffer, 0,  (int)Math.Min(dataBuffer.Length, maxByteCount - bytesTransferred))) != 0)
						{
							//SEND_DATA_BLOCK
							successfulTransfer = tcpPort.ldrSendDialCodeBlock(blockNum, dataBuffer);
							// Block numbers run from 0 to 511 and then wrap, so the 513th block is
							// sent as number 0.
							blockNum++;
							if(blockNum > 511)
								blockNum = 0;
							
							// This counts the bytes read from the file, not the padded block size,
							// so both progress and the cap use real file bytes.
							bytesTransferred += bytesRead;

							String status = "Transferred "
								+ string.Format("{0:0,0}", bytesTransferred)
								+ " of "
								+ string.Format("{0:0,0}", fileStream.Length)
								+ " bytes.";
							
							lastLocation =  "Transfer " 
								+ string.Format("{0:0,0}", bytesTransferred) 
								+ " of " 
								+ string.Format("{0:0,0}", fileStream.Length) 
								+ " bytes.";

							Console.WriteLine("bytesRead=" + bytesRead);
							UpdateStatus(status);
							UpdateProgress();
							Console.WriteLine(status);
							if(successfulTransfer == false)
							{
								Console.WriteLine("blockNum=" + blockNum);
							}
							//Compute checksum
							for(int i = 0; i < BUFFER_TRANSFER_SIZE; i++)
							{
								// Sums all 512 buffer bytes into a ushort that wraps modulo 65536;
								// padding zeros add nothing, so the result is the file bytes sent,
								// summed modulo 65536.
								checkSum += dataBuffer[i];
							}

							Console.WriteLine("blockNum=" + blockNum);
							Console.WriteLine(String.Format("crc={0:X}", checkSum));
							//Clear Block Buffer.
							for(int i = 0; i < BUFFER_TRANSFER_SIZE; i++)
							{
								dataBuffer[i] = 0;
							}
						}

						//CHECK_CRC
						//Send Checksum.		2 bytes
						if(successfulTransfer)
						{
							Console.WriteLine("Checking crc...");
							// Verification runs only after every block was accepted.
							successfulTransfer = tcpPort.ldrSendVerify(checkSum);
							Console.WriteLine("crc=" + successfulTransfer.ToString());
						}

					}
					else
					{
						Console.WriteLine("Failed to SendStartImage");
					}
				}
				else
				{
					Console.WriteLine("Failed to GotoBoot");
				}
			}
			catch(Exception e)
			{
				// Any exception marks the run as failed and shows the exception text as status.
				this.successfulTransfer = false;
				this.UpdateStatus(e.ToString());
			}
			finally 
			{
				if(this.fileStream != null)
				{
					this.fileStream.Close();
				}
				
				if(this.tcpPort != null)
				{
					this.tcpPort.Disconnect();
				}
			}

			// The early returns call Finished before returning, so each path calls it once.
			Finished();
		}
	}
}
