using System;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace FensaTro
{
    /// <summary>
    /// The ASE bootloader protocol over a serial port (115200 baud, 8N1). Each ldrSend writes one
    /// frame (a command byte, a 2-byte big-endian payload length, the payload) and waits for the
    /// device's one-byte answer: ACK gives true; NAK, a timeout or a closed link give false.
    /// </summary>
    class ASESerialPort
    {
        private const byte CMD_GOTO_BOOT = 0x01;
        private const byte CMD_START_IMAGE = 0x02;
        private const byte CMD_DATA_BLOCK = 0x03;
        private const byte CMD_VERIFY = 0x04;
        private const byte ACK = 0x06;
        private const int VERSION_SIZE = 10;
        protected const int READ_TIMEOUT = 3000;

        private string portName;
        private SerialPort port;

        //The open link that frames are written to and answers read from
        protected Stream stream;

        public ASESerialPort(string portName)
        {
            this.portName = portName;
        }

        public virtual bool Connect()
        {
            port = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One);
            port.ReadTimeout = READ_TIMEOUT;
            port.Open();
            stream = port.BaseStream;
            return port.IsOpen;
        }

        public virtual void Disconnect()
        {
            if (port != null)
            {
                port.Close();
            }
        }

        public bool ldrSendGotoBoot(string key)
        {
            return SendFrame(CMD_GOTO_BOOT, Encoding.ASCII.GetBytes(key));
        }

        /// <summary>
        /// Payload: the type byte, the 4-byte big-endian address, the version as 10 ASCII bytes
        /// padded with zeros.
        /// </summary>
        public bool ldrSendStartImage(int firmwareType, long flashAddress, string version)
        {
            byte[] payload = new byte[1 + 4 + VERSION_SIZE];
            payload[0] = (byte)firmwareType;
            PutBigEndian(payload, 1, 4, flashAddress);
            Encoding.ASCII.GetBytes(version, 0, version.Length, payload, 5);
            return SendFrame(CMD_START_IMAGE, payload);
        }

        public bool ldrSendDialCodeBlock(int blockIndex, byte[] block)
        {
            byte[] payload = new byte[2 + block.Length];
            PutBigEndian(payload, 0, 2, blockIndex);
            block.CopyTo(payload, 2);
            return SendFrame(CMD_DATA_BLOCK, payload);
        }

        public bool ldrSendVerify(ushort checksum)
        {
            byte[] payload = new byte[2];
            PutBigEndian(payload, 0, 2, checksum);
            return SendFrame(CMD_VERIFY, payload);
        }

        private bool SendFrame(byte command, byte[] payload)
        {
            byte[] frame = new byte[3 + payload.Length];
            frame[0] = command;
            PutBigEndian(frame, 1, 2, payload.Length);
            payload.CopyTo(frame, 3);
            try
            {
                stream.Write(frame, 0, frame.Length);
                stream.Flush();
                return stream.ReadByte() == ACK;
            }
            catch (IOException)
            {
                return false;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }

        private static void PutBigEndian(byte[] buffer, int offset, int size, long value)
        {
            for (int i = 0; i < size; i++)
            {
                buffer[offset + i] = (byte)(value >> (8 * (size - 1 - i)));
            }
        }
    }
}
