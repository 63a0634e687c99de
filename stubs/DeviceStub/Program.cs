// Stand-in for the ASE device, which can't be had here. It does the device's side for real:
// - bootloader mode, over a TCP port on 127.0.0.1 or a serial line given by its path: takes the
//   goto-boot, start-image, block and verify frames that ASESerialPort writes, answers each with
//   ACK or NAK, and writes the image it received to IMAGE-FILE;
// - ComCenter mode: answers the HTTP wake-up on 127.0.0.1:80, then takes the header and the file
//   on 127.0.0.1:10001 and writes the file it received to IMAGE-FILE.
// It prints each step.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStub
{
    static class Program
    {
        const byte ACK = 0x06;
        const byte NAK = 0x15;
        const int BLOCK_SIZE = 512;

        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: mono DeviceStub.exe IMAGE-FILE (TCP-PORT | SERIAL-PATH | comcenter)");
                return 2;
            }
            string imagePath = args[0];
            int tcpPort;
            if (args[1] == "comcenter")
            {
                ServeComCenter(imagePath);
            }
            else if (int.TryParse(args[1], out tcpPort))
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, tcpPort);
                listener.Start();
                Console.WriteLine("bootloader listening on 127.0.0.1:" + tcpPort);
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        Console.WriteLine("connected");
                        ServeBootloader(client.GetStream(), imagePath);
                    }
                }
            }
            else
            {
                SerialPort port = new SerialPort(args[1], 115200, Parity.None, 8, StopBits.One);
                port.Open();
                Console.WriteLine("bootloader listening on " + args[1]);
                ServeBootloader(port.BaseStream, imagePath);
            }
            return 0;
        }

        /// <summary>
        /// Reads frames (command byte, 2-byte big-endian length, payload) until the link closes.
        /// </summary>
        static void ServeBootloader(Stream link, string imagePath)
        {
            bool inBoot = false;
            MemoryStream image = null;
            int nextBlock = 0;
            ushort sum = 0;
            byte[] header = new byte[3];
            while (ReadFully(link, header, header.Length))
            {
                byte[] payload = new byte[header[1] << 8 | header[2]];
                if (!ReadFully(link, payload, payload.Length))
                {
                    break;
                }
                bool ok = false;
                switch (header[0])
                {
                    case 0x01:
                        string key = Encoding.ASCII.GetString(payload);
                        inBoot = ok = key == "DPL";
                        Console.WriteLine("goto-boot key " + key + (ok ? ": in bootloader" : ": refused"));
                        break;
                    case 0x02:
                        ok = inBoot && payload.Length == 15;
                        if (ok)
                        {
                            image = new MemoryStream();
                            nextBlock = 0;
                            sum = 0;
                            Console.WriteLine("start-image type {0} address 0x{1:X8} version {2}", payload[0],
                                (uint)BigEndian(payload, 1, 4), Encoding.ASCII.GetString(payload, 5, 10).TrimEnd('\0'));
                        }
                        break;
                    case 0x03:
                        int blockIndex = BigEndian(payload, 0, 2);
                        ok = image != null && blockIndex == nextBlock && payload.Length == 2 + BLOCK_SIZE;
                        if (ok)
                        {
                            image.Write(payload, 2, BLOCK_SIZE);
                            for (int i = 2; i < payload.Length; i++)
                            {
                                sum += payload[i];
                            }
                            nextBlock++;
                        }
                        Console.WriteLine("block " + blockIndex + (ok ? " taken" : " refused, expected " + nextBlock));
                        break;
                    case 0x04:
                        int checksum = BigEndian(payload, 0, 2);
                        ok = image != null && checksum == sum;
                        if (image != null)
                        {
                            File.WriteAllBytes(imagePath, image.ToArray());
                            Console.WriteLine("image of " + image.Length + " bytes written to " + imagePath);
                        }
                        Console.WriteLine("verify checksum {0:X4}, summed {1:X4}: {2}", checksum, sum, ok ? "ACK" : "NAK");
                        break;
                    default:
                        Console.WriteLine("unknown command " + header[0]);
                        break;
                }
                link.WriteByte(ok ? ACK : NAK);
                link.Flush();
            }
            Console.WriteLine("link closed");
        }

        static void ServeComCenter(string imagePath)
        {
            HttpListener http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:80/");
            http.Start();
            Thread httpThread = new Thread(delegate ()
            {
                while (true)
                {
                    HttpListenerContext context = http.GetContext();
                    bool wake = context.Request.Url.AbsolutePath == "/sms_send.htm" && context.Request.QueryString["CONNECT_ID"] == "101";
                    context.Response.StatusCode = wake ? 200 : 404;
                    context.Response.Close();
                    Console.WriteLine("GET " + context.Request.Url.PathAndQuery + (wake ? ": woken" : ": 404"));
                }
            });
            httpThread.IsBackground = true;
            httpThread.Start();

            TcpListener listener = new TcpListener(IPAddress.Loopback, 10001);
            listener.Start();
            Console.WriteLine("ComCenter listening on 127.0.0.1:80 and 127.0.0.1:10001");
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    Stream link = client.GetStream();
                    // a2 01, the type byte, the 4-byte big-endian size; the text runs up to the closing a2 01
                    byte[] start = new byte[7];
                    List<byte> text = new List<byte>();
                    if (!ReadFully(link, start, start.Length))
                    {
                        continue;
                    }
                    while (text.Count < 2 || text[text.Count - 2] != 0xa2 || text[text.Count - 1] != 0x01)
                    {
                        int b = link.ReadByte();
                        if (b < 0)
                        {
                            break;
                        }
                        text.Add((byte)b);
                    }
                    int size = BigEndian(start, 3, 4);
                    Console.WriteLine("header type {0} text {1} size {2}", start[2],
                        Encoding.ASCII.GetString(text.ToArray(), 0, Math.Max(0, text.Count - 2)), size);
                    link.WriteByte(1);

                    MemoryStream file = new MemoryStream();
                    byte[] block = new byte[BLOCK_SIZE];
                    for (int left = size; left > 0; left -= block.Length)
                    {
                        int count = Math.Min(block.Length, left);
                        if (!ReadFully(link, block, count))
                        {
                            break;
                        }
                        file.Write(block, 0, count);
                        link.WriteByte(1);
                    }
                    File.WriteAllBytes(imagePath, file.ToArray());
                    Console.WriteLine("file of " + file.Length + " bytes written to " + imagePath);
                }
            }
        }

        static bool ReadFully(Stream link, byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
            {
                n = link.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return false;
                }
            }
            return true;
        }

        static int BigEndian(byte[] buffer, int offset, int size)
        {
            int value = 0;
            for (int i = 0; i < size; i++)
            {
                value = value << 8 | buffer[offset + i];
            }
            return value;
        }
    }
}
