/*
 * Reuses the UART framing and decoding of UartTransmitProtocol for an RFID reader. It changes only
 * the CRC input, the response timeout and the port settings.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using Jaltelio.Common.Hardware.Interfaces.Ports.PortCore;

namespace Jaltelio.Common.Hardware.Interfaces.Protocols.TransmitProtocol
{
    public class RfidTransmitProtocol : UartTransmitProtocol
    {
        private const byte ProtSyncByte = 0x5B;
        private const ushort ProtAddLength = 0x01;
        /// <summary>
        /// The 1550 ms default is kept in this class's own field, which is why both timeout setters
        /// and GetTransmitPortSettings are overridden together.
        /// </summary>
        private const int DefaultResponseTimeoutMs = 1550;
        private const uint BaudRate = 9600;

        private readonly UInt32?
            _receiveBufferFlushThreshold; // no flush threshold, don't use flush mode just idle

        private readonly UInt16? _protLengthIndex = 0x01; // This is the index of the length in the buffer

        public override void SetResponseTimeout(int responseTimeoutMs)
        {
            _responseTimeoutMs = responseTimeoutMs;
        }

        public override void SetDefaultResponseTimeout()
        {
            _responseTimeoutMs = DefaultResponseTimeoutMs;
        }

        private int _responseTimeoutMs = DefaultResponseTimeoutMs;

        public RfidTransmitProtocol(string portName) : base(portName)
        {
        }

        /// <summary>
        /// Unlike the UART base class, it passes no double-sync-byte argument.
        /// </summary>
        public override TransmitPortSettings GetTransmitPortSettings()
        {
            return new TransmitPortSettings(ProtSyncByte, _protLengthIndex, ProtAddLength, _responseTimeoutMs,
                BaudRate, _receiveBufferFlushThreshold);
        }

        /// <summary>
        /// An empty list makes CrcCalc hash the header and the payload with nothing between them,
        /// instead of the base class's two zero bytes.
        /// </summary>
        public override List<byte> SpecificCrcCalc() // because CRC calc must be '0' 
        {
            return new List<byte> {};
        }
    }
}
