/*
 * Routes every ldrSend frame over a TCP socket: Connect opens it and stores its network stream in
 * the inherited stream field that SendFrame writes to and reads from.
 */
using System.Net.Sockets;

namespace FensaTro
{
    /// <summary>
    /// The ASE bootloader protocol of ASESerialPort over a TCP serial link; only connecting
    /// differs.
    /// </summary>
    class ASETcpSerialPort : ASESerialPort
    {
        private string serverIP;
        private int serverPort;
        private TcpClient client;

        public ASETcpSerialPort(string serverIP, int serverPort)
            : base(serverIP + ":" + serverPort)
        {
            this.serverIP = serverIP;
            this.serverPort = serverPort;
        }

        public override bool Connect()
        {
            client = new TcpClient(serverIP, serverPort);
            client.NoDelay = true;
            // On a network stream a receive timeout surfaces as an IOException, which SendFrame
            // turns into false after 3000 ms.
            client.ReceiveTimeout = READ_TIMEOUT;
            stream = client.GetStream();
            return client.Connected;
        }

        public override void Disconnect()
        {
            if (client != null)
            {
                client.Close();
            }
        }
    }
}
