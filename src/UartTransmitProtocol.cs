/*
 * Frames and unframes messages for a 9600-baud UART link. A frame is sync byte 0x5B, a length byte
 * counting everything after the sync byte, equipment id, command, auth id, a two-byte CRC stored
 * low byte first, and then the payload. The CRC is a Crc16Ccitt.CalculateMsb1021 value over the
 * four header bytes, then the bytes from SpecificCrcCalc that stand in for the CRC field, then the
 * payload. Subclasses change only that middle part, by overriding SpecificCrcCalc.
 * DecodeDataForLogicLayer returns the command byte followed by the payload, or logs and returns an
 * empty list when the size, sync byte or CRC is wrong.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using Jaltelio.Common.Hardware.Interfaces.Ports.PortCore;
using Jaltelio.Common.Utils.Crc16Ccitt;
using Jaltelio.Common.Utils.Logging;
// ReSharper disable BuiltInTypeReferenceStyle

namespace Jaltelio.Common.Hardware.Interfaces.Protocols.TransmitProtocol
{
    /// <summary>
    /// This is a Protocol that deals with the physical/transmit layer. 
    /// This Base works with device data that does not use external header bytes when it transmits data.
    /// Protocols that inherit this class must have their own SyncByte, ProtLengthIndex and ProtAddLength.
    /// They will also have different HeaderLength values.
    /// </summary>
    public class UartTransmitProtocol : BaseTransmitProtocol

    {
        private const int UartSyncByteIndex = 0;
        private const int UartLengthIndex = 1;
        /// <summary>
        /// Index 2 holds the equipment id and index 4 the auth id, and DecodeDataForLogicLayer
        /// returns neither of them.
        /// </summary>
        private const int UartCommandIndex = 3;
        private const int UartCrcIndex = 5;
        private const int UartPayloadIndex = 7;

        private const int UartSyncByteLength = 1;
        private const int UartHeaderLength = 4;
        private const int UartCrcLength = 2;
        /// <summary>
        /// The smallest valid frame is the sync byte, four header bytes and two CRC bytes, with no
        /// payload.
        /// </summary>
        private const int UartProtocolFrameLength = 7;
        private const byte UartSyncByte = 0x5B;

        private const int DefaultResponseTimeoutMs = 50;

        /// <summary>
        /// The port adds this one sync byte to the length byte to get the whole frame size, the
        /// same +1 used when checking a reply.
        /// </summary>
        private const ushort ProtAddLength = UartSyncByteLength;

        private const uint BaudRate = 9600;

        private readonly UInt32?
            _receiveBufferFlushThreshold; // no flush threshold, don't use flush mode just idle


        public override void SetResponseTimeout(int responseTimeoutMs)
        {
            _responseTimeoutMs = responseTimeoutMs;
        }

        public override void SetDefaultResponseTimeout()
        {
            _responseTimeoutMs = DefaultResponseTimeoutMs;
        }

        /// <summary>
        /// Defaults to 50 ms and is read only when GetTransmitPortSettings builds settings.
        /// </summary>
        private int _responseTimeoutMs = DefaultResponseTimeoutMs;
        private const bool UartDoubleSyncByte = true;

        public UartTransmitProtocol(string portName) : base(portName) { }

        public override TransmitPortSettings GetTransmitPortSettings()
        {
            return new TransmitPortSettings(UartSyncByte, UartLengthIndex, ProtAddLength, _responseTimeoutMs,
                BaudRate, _receiveBufferFlushThreshold, UartDoubleSyncByte);
        }

        public override List<byte> DecodeDataForLogicLayer(string ident, List<byte> uartRecord,
            bool hideDataInLog = false)
        {
            // The length byte excludes the sync byte, hence the +1. For example, length 10 needs
            // at least 11 bytes. A record shorter than the minimum frame is rejected first.
            if ((uartRecord.Count < UartProtocolFrameLength) ||
                (uartRecord.Count < (uartRecord[UartLengthIndex] +
                                     UartSyncByteLength)) || (UartSyncByte != uartRecord[UartSyncByteIndex]))
            {
                var ex = new ApplicationException(
                    $"{ident} Reply from UART is invalid. Decoding of transmit layer failed.");
                Logger.Error(ex.Message, ex);
                return new List<byte>();
            }

            // The header is indices 1 to 4 (length, equipment id, command, auth id), and the
            // payload runs from index 7 to the end of the record, so any trailing bytes are hashed
            // too.
            UInt16 crcCalculated = CrcCalc(uartRecord.GetRange(UartLengthIndex, UartHeaderLength), uartRecord.GetRange(UartPayloadIndex, uartRecord.Count - UartPayloadIndex));
           
            // The stored CRC is little endian, so 0x34 at index 5 and 0x12 at index 6 read as
            // 0x1234.
            UInt16 crcInPacket = (UInt16)((uartRecord[UartCrcIndex + 1] << 8) + uartRecord[UartCrcIndex]);
            if (crcInPacket != crcCalculated)
            {
                var ex = new ApplicationException(
                    $"{ident} Reply CRC failure. Decoding of transmit layer failed.");
                Logger.Error(ex.Message, ex);
                return new List<byte>();
            }

            // The length, equipment id and auth id are dropped, so the caller gets the command as
            // element 0 followed by the payload.
            var decodedUart = new List<byte> { uartRecord[UartCommandIndex] };
            decodedUart.AddRange(uartRecord.GetRange(UartPayloadIndex, uartRecord.Count - UartPayloadIndex));
            return decodedUart;
        }


        /// <summary>
        /// Two zero bytes take the place of the CRC field during calculation, so the checksum is
        /// taken as if that field were zero.
        /// </summary>
        public virtual List<byte> SpecificCrcCalc()
        {
            return new List<byte> { 0x00, 0x00 };
        }

        /// <summary>
        /// The order matters: header, then the SpecificCrcCalc bytes, then the payload, which
        /// matches where they sit in the frame.
        /// </summary>
        public ushort CrcCalc(List<byte> header, List<byte> payload) 
        {
            List<byte> subList = new List<byte>();           
            subList.AddRange(header);
            subList.AddRange(SpecificCrcCalc());
            subList.AddRange(payload);
            return Crc16Ccitt.CalculateMsb1021(subList.ToArray());
        }

        public override List<byte> DecodeDataForPhysicalLayer(string ident, byte requestProtocolCommand,
            byte[] requestProtocolPayload, bool hideDataInLog = false)
        {
            var subList = new List<byte>();
            var buffLst = requestProtocolPayload.ToList();
            var ret = new List<byte>();

            // The length byte is the payload plus 4 header bytes and 2 CRC bytes, so a 3-byte
            // payload gives 9, and the frame is 10 bytes once the sync byte is added.
            subList.Add((byte) (requestProtocolPayload.Length + UartHeaderLength + UartCrcLength));
            subList.Add(0x00); // equ Id
            subList.Add(requestProtocolCommand);
            subList.Add(0x00); // auth id

            // The CRC is computed before the sync byte is added, so the sync byte is not part of
            // it.
            var crcRet = CrcCalc(subList, buffLst);

            ret.Add(UartSyncByte);
            ret.AddRange(subList);
            // The CRC sits between the header and the payload, low byte first, which is where
            // DecodeDataForLogicLayer reads it.
            ret.Add((byte) (crcRet & 0xff));
            ret.Add((byte) (crcRet >> 8));
            ret.AddRange(buffLst);
            return ret;
        }

        public override List<byte> DecodeDataForPhysicalLayerUI1236(string ident, byte[] requestProtocolPayload,
            bool hideDataInLog = false)
        {
            var subList = new List<byte>();
            var buffLst = requestProtocolPayload.ToList();
            var ret = new List<byte>();

            // Uses the same length formula as DecodeDataForPhysicalLayer, but only three bytes go
            // into the header: the length and two zero bytes.
            subList.Add((byte) (requestProtocolPayload.Length + UartHeaderLength + UartCrcLength));
            subList.Add(0x00); // NO EQU ID RQWD TO FIND ELSEWHERE
            subList.Add(0x00); // NO COMMAND RQWD TO FIND ELSEWHERE

            var crcRet = CrcCalc(subList, buffLst);

            ret.Add(UartSyncByte);
            ret.AddRange(subList);
            ret.Add((byte) (crcRet & 0xff));
            ret.Add((byte)(crcRet >> 8));
            ret.AddRange(buffLst);
            return ret;
        }
    }
}
