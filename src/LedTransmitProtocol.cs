/*
 * Describes a receive-only streaming serial link. The port is given no sync byte, no length index
 * and no added frame length, and received bytes are passed up unchanged. Both send methods throw
 * ApplicationException, so callers must only read through this protocol. The response timeout
 * defaults to 50 ms and the flush threshold is 1000.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using Jaltelio.Common.Hardware.Interfaces.Ports.PortCore;

namespace Jaltelio.Common.Hardware.Interfaces.Protocols.TransmitProtocol
{
    public class LedTransmitProtocol : BaseTransmitProtocol
    {
        private const ushort ProtAddLength = 0;
        private const int DefaultResponseTimeoutMs = 50;
        private const UInt32 BaudRate = 115200;

        public override void SetResponseTimeout(int responseTimeoutMs)
        {
            _responseTimeoutMs = responseTimeoutMs;
        }

        public override void SetDefaultResponseTimeout()
        {
            _responseTimeoutMs = DefaultResponseTimeoutMs;
        }

        /// <summary>
        /// A null sync byte and a null length index leave the port with no frame marker or length
        /// field to look for.
        /// </summary>
        private readonly byte? _protSyncByte = null;
        private readonly UInt16? _protLengthIndex = null;
        private int _responseTimeoutMs = DefaultResponseTimeoutMs;

        private readonly UInt32? _receiveBufferFlushThreshold = 1000;

        public LedTransmitProtocol(string portName) : base(portName) { }

        public override TransmitPortSettings GetTransmitPortSettings()
        {
            return new TransmitPortSettings(_protSyncByte, _protLengthIndex, ProtAddLength, _responseTimeoutMs,
                BaudRate, _receiveBufferFlushThreshold, parityChar:'\n', dataBitsValue:8);
        }
        /// <summary>
        /// Gives the same settings as the parameterless overload, but with a baud rate chosen by
        /// the caller instead of 115200. It is not part of ITransmitProtocol, so callers need the
        /// concrete type.
        /// </summary>
        public TransmitPortSettings GetTransmitPortSettings(UInt32 baudRate)
        {
            return new TransmitPortSettings(_protSyncByte, _protLengthIndex, ProtAddLength, _responseTimeoutMs,
                baudRate, _receiveBufferFlushThreshold, parityChar: '\n', dataBitsValue: 8);
        }

        public override List<byte> DecodeDataForPhysicalLayer(string ident, byte command, byte[] payload,
            bool hideDataInLog = false)
        {
            throw new ApplicationException("Streaming port cannot send data");
        }

        public override List<byte> DecodeDataForLogicLayer(string ident, List<byte> rawData, bool hideDataInLog = false)
        {
            // Returns the same list instance it was given, with no checks.
            return rawData;
        }

        public override List<byte> DecodeDataForPhysicalLayerUI1236(string ident, byte[] payload,
            bool hideDataInLog = false)
        {
            throw new ApplicationException("Streaming port cannot send data");
        }
    }
}
