/*
 * Sends a firmware file to a device in two phases on a background thread. First an HTTP GET asks
 * the device to start its update listener, then a TCP connection to serverPort carries a short
 * header and the file in 512-byte chunks. The constructor opens the file and sizes the form's
 * progress bar, and Start launches transferFile only if that open worked. transferFile reports
 * each step through UpdateStatus, closes the file and socket in its finally block and tells the
 * form it has finished. The file stream is closed after one run, so an instance performs a single
 * transfer.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Threading;

namespace FensaTro
{
	class TcpComCenterTransferImpl : ITransfer
	{
		private delegate void TransferFile();

		private String						fname;
		private String						serverIP				= "";
		/// <summary>
		/// No constructor argument sets this port; it is used only for the TCP phase, while the
		/// HTTP request goes to the URL's default port.
		/// </summary>
		private int							serverPort				= 10001;
		private TcpClient					tClient;
		private FileStream					fileStream;
		private const int					BUFFER_TRANSFER_SIZE	= 512;
		private bool						fileError;
		private bool						successfulTransfer;
		private MainForm					parentForm;
		
		private Logger		log			= Logger.instance();
		private String		lastLocation	= "";

		public TcpComCenterTransferImpl(MainForm parentForm, String serverIP, String fname)
		{
			this.parentForm			= parentForm;
			this.serverIP			= serverIP;
			this.fname				= fname;

			try
			{
				this.Log("fname=" + fname);
				// Opening here lets a missing or locked file be reported through IsFileError
				// before any thread starts; the bar's maximum is the file length in bytes and each
				// step is one buffer.
				this.fileStream		= new FileStream(fname, FileMode.Open, FileAccess.Read);
				parentForm.progressBar1.Maximum = (int)this.fileStream.Length;
				parentForm.progressBar1.Step = BUFFER_TRANSFER_SIZE;
			}
			catch(Exception e)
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

			// A background thread keeps the form responsive and does not hold the process open if
			// the transfer stalls.
			Thread th = new Thread(new ThreadStart(this.transferFile));
			th.IsBackground = true;
			th.Start();
		}

		public void Stop()
		{
			
		}

		public String GetLastLocation()
		{
			return lastLocation;
		}
	
		public void UpdateStatus(String message)
		{
			this.parentForm.UpdateStatus(message);
			this.Log(message);
		}

		public void Log(String msg)
		{
			log.LogMessageToFile("Tcp::" + msg);
		}

		public void UpdateProgress()
		{
			this.parentForm.UpdateProgress();
		}

		public void Finished()
		{
			this.parentForm.Finished();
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
				UpdateStatus("Locating device...." + serverIP);

				//connect with url param to signal initialization
				{
					bool initComplete = false;

					// Up to three GET attempts with no delay between them; an exception or a
					// non-OK status counts as a failed attempt.
					for(int i=0; i<3 && !initComplete; i++)
					{
						if(sendUrlGET("http://" + serverIP 
							+ "/sms_send.htm" + "?CONNECT_ID=101"))
						{
							initComplete = true;
						}
						else
						{
							UpdateStatus("Failed to find device.  Trying again...[" + i + "]");
						}
					}
					if(!initComplete)
					{
						UpdateStatus("Failed to find device at: " + serverIP + ":" + serverPort);
						Finished();
						return;
					}
				}
				UpdateStatus("Intializing device....");

				//put a wait here to wait until firmware updater network module is started.
				//connect tcp socket once it's up and running
				bool connectionEstablished = false;
				NetworkStream netStream = null;

				System.Threading.Thread.Sleep(4000);

				UpdateStatus("Connecting to "+ serverIP + ":" + serverPort);
				for(int i=0; i<5 && !connectionEstablished; i++)
				{
					try
					{
						// A client that is still connected is reused; after a failed attempt it is
						// closed, so the next pass builds a new one, with five attempts spaced one
						// second apart.
						if(tClient == null || !tClient.Connected)
						{
							tClient = new TcpClient(serverIP, serverPort);
							Console.WriteLine("tclient.connected=" + tClient.Connected.ToString());
						}
						netStream = tClient.GetStream();
						connectionEstablished = netStream.CanWrite;
						Console.WriteLine("netStream.connected=" + netStream.CanWrite.ToString());
					} 
					catch(Exception)
					{
						if(tClient != null)
						{
							try
							{
								tClient.Close();
							}catch(Exception){}
						}
						Console.WriteLine("waiting for device to initialize...[" + i + "]");
						UpdateStatus("waiting for device to initialize...[" + i + "]");
						//we will ignore this error and try again
						System.Threading.Thread.Sleep(1000);
					}
				}

				if(tClient == null || !tClient.Connected)
				{
					UpdateStatus("Unable to connect to the ASE Device at: " + serverIP + ":" + serverPort);
					Finished();
					return;
				}

				if (netStream != null && !netStream.CanWrite)
				{
					UpdateStatus("Unable to write to the ASE Device at: " + this.serverIP + ":" + this.serverPort);
					Finished();
					return;
				}
				UpdateStatus("Connected to "+ serverIP + ":" + serverPort);
				SetCancelState(false);

				byte[] dataBuff					= new byte[BUFFER_TRANSFER_SIZE];
				byte[] replyBuff				= new byte[1];
				int bytesTransferred			= 0;
				byte[] transferType				= new byte[1];
				byte[] timeout					= {0xa2, 0x01};
				String endingString				= "";
				// The text between the first '(' and the next ')' in the full path becomes
				// endingString, e.g. C:\fw\dial(AB12).bin gives AB12; a '(' at index 0 or a
				// missing ')' leaves it empty.
				int parenIndex					= fname.IndexOf('(');
				
				if(parenIndex > 0)
				{
					int endParenIndex			= fname.IndexOf(')', parenIndex);
					if(endParenIndex > 0)
					{
						endingString			= fname.Substring(parenIndex + 1, endParenIndex - parenIndex - 1);
					}
				}

				transferType[0]					= 0x00;
				String onlyFNameWithoutPath		= System.IO.Path.GetFileName(fname);
				// The type comes from the file name without its directory, compared
				// case-insensitively: a "boot" prefix gives 0x02, "dial" gives 0x01, and any other
				// name gives 0x00.
				if (onlyFNameWithoutPath.StartsWith("boot",System.StringComparison.CurrentCultureIgnoreCase)) 
				{
					transferType[0]				= 0x02;//boot
				}
				else if(onlyFNameWithoutPath.StartsWith("dial",System.StringComparison.CurrentCultureIgnoreCase))
				{
					transferType[0]				= 0x01;//dial
				}
				// Header order is the timeout bytes, the type byte, the 4-byte size, endingString
				// as ASCII, then the timeout bytes again; after the flush the code blocks on one
				// reply byte before sending data, and that byte's value is not examined.
				netStream.Write(timeout, 0, timeout.Length);
				netStream.Write(transferType, 0, 1);

				int filesize					= (int)this.fileStream.Length;
				WriteInt(netStream, filesize);
				netStream.Write(System.Text.Encoding.ASCII.GetBytes(endingString), 0, endingString.Length);
				netStream.Write(timeout, 0, timeout.Length);
				netStream.Flush();

				UpdateStatus("Transer ready....");
				netStream.Read(replyBuff, 0, 1);//wait for transfer approval....

				int bytesRead;

				UpdateStatus("Transfer in progress...");
				// Each chunk of up to 512 bytes is written and then one reply byte is read before
				// the next, so the device paces the transfer; a 1200-byte file goes as 512, 512
				// and 176 bytes.
				while ((bytesRead = this.fileStream.Read(dataBuff, 0, dataBuff.Length)) != 0)
				{
					bytesTransferred += bytesRead;
					netStream.Write(dataBuff, 0, bytesRead);
					netStream.Read(replyBuff, 0, 1);

					String status = "Transferred "
						+ string.Format("{0:0,0}", bytesTransferred)
						+ " of "
						+ string.Format("{0:0,0}", fileStream.Length)
						+ " bytes.";
					UpdateStatus(status);
					UpdateProgress();
				}

				successfulTransfer				= true;
				UpdateStatus("Transfer Complete");
				netStream.Close();
			}
			catch(Exception e)
			{
				// Any exception, such as a dropped connection mid-transfer, is shown as status
				// text, and the finally block still closes the file and the client.
				UpdateStatus(e.ToString());
			}
			finally 
			{
				if(this.fileStream != null)
				{
					this.fileStream.Close();
				}
				
				if(this.tClient != null)
				{
					this.tClient.Close();
				}
			}

			// The early returns above call Finished themselves, so each path calls it once.
			Finished();
		}

		private static void WriteInt(Stream stream, int n)
		{
			// Writes the int big-endian, most significant byte first: 1000 (0x000003E8) goes out
			// as 00 03 E8 preceded by 00.
			for (int i = 3; i >= 0; i--)
			{
				stream.WriteByte((byte)(n >> (i * 8)));
			}
		}

		private static bool sendUrlGET(String url)
		{
			// True only for status 200; any exception, including the WebException that GetResponse
			// raises for error statuses, leaves it false.
			bool success = false;
			try
			{
				Console.WriteLine("url={0}",url);
				System.Net.WebRequest req = System.Net.WebRequest.Create(url);
				req.Proxy = System.Net.WebRequest.DefaultWebProxy;
				System.Net.WebResponse resp = req.GetResponse();
				System.Net.HttpWebResponse webResp = (System.Net.HttpWebResponse)resp;
				if(webResp.StatusCode == System.Net.HttpStatusCode.OK)		
				{
					success = true;
				}
				resp.Close();
			}
			catch(Exception){/*just ignore and return false*/}

			return success;
		}
	}
}
