/*
 * Frames requests for an IrDA link and unframes its replies. An outgoing frame is sync byte 0x9B,
 * a header, a length byte, an identifier, the command and the payload, then a CRC-16 from
 * Crc16Ccitt.CalculateReversedLsb8408 over everything after the sync byte, low byte first. A reply
 * is checked for size, sync byte, header and message id, and then for its CRC. The payload between
 * the four leading bytes and the two CRC bytes is handed up, and any failure is logged and yields
 * an empty list. GetTransmitPortSettings gives the port the sync byte, the length-byte index and
 * the six framing bytes so it can find where a frame ends.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using Jaltelio.Common.Hardware.Interfaces.Ports.PortCore;
using Jaltelio.Common.Utils.Crc16Ccitt;
// ReSharper disable InconsistentNaming
// ReSharper disable BuiltInTypeReferenceStyle

namespace Jaltelio.Common.Hardware.Interfaces.Protocols.TransmitProtocol
{
    public class IrdaTransmitProtocol : BaseTransmitProtocol
    {
        private const byte IrdaSyncByte = 0x9B;
        private const byte IrdaSendHeader = 0x20;
        private const byte IrdaReceiveHeader = 0x61;
        private const byte IrdaWakeupHeader = 0x41;
        private const byte IrdaReceiveHeaderMask = 0xC7;
        private const byte IrdaCommand = 0x02;
        private const byte IrdaMessageId = 0x03;
        private const byte IrdaWakeupId = 0x04;
        /// <summary>
        /// Six framing bytes surround the payload: sync, header, length, message id and two CRC
        /// bytes, so a reply with length byte 3 is 9 bytes long.
        /// </summary>
        private const int IrdaProtocolFrameLength = 6;
        private const int IrdaSyncByteIndex = 0;
        private const int IrdaHeaderIndex = 1;
        private const int IrdaPayLoadLengthIndex = 2;
        private const int IrdaMessageIndex = 3;
        private const int IrdaPayLoadIndex = 4;
        /// <summary>
        /// This is passed to the port as the count added to the length byte, the same six that
        /// DecodeDataForLogicLayer adds when it checks a reply's size.
        /// </summary>
        private const ushort ProtAddLength = IrdaProtocolFrameLength;
        private const int DefaultResponseTimeoutMs = 250;
        private const UInt32 BaudRate = 115200;

        /// <summary>
        /// This only stores the value, which reaches the port through the next
        /// GetTransmitPortSettings call.
        /// </summary>
        public override void SetResponseTimeout(int responseTimeoutMs)
        {
            _responseTimeoutMs = responseTimeoutMs;
        }

        public override void SetDefaultResponseTimeout()
        {
            _responseTimeoutMs = DefaultResponseTimeoutMs;
        }

        /// <summary>
        /// Starts at 250 ms and is reset to that value by SetDefaultResponseTimeout.
        /// </summary>
        private int _responseTimeoutMs = DefaultResponseTimeoutMs;

        private readonly UInt32? _receiveBufferFlushThreshold = 1;

        public IrdaTransmitProtocol(string portName) : base(portName) { }

        public override TransmitPortSettings GetTransmitPortSettings()
        {
            return new TransmitPortSettings(IrdaSyncByte, IrdaPayLoadLengthIndex, ProtAddLength, _responseTimeoutMs,
                BaudRate, _receiveBufferFlushThreshold);
        }

        public override List<byte> DecodeDataForLogicLayer(string ident, List<byte> irdaRecord, bool hideDataInLog = false)
        {
            Logger.Info(hideDataInLog
                ? $"{ident} DecodeDataForLogicalLayer Cordonel->PC(*****)"
                : $"{ident} DecodeDataForLogicalLayer Cordonel->PC({BitConverter.ToString(irdaRecord.ToArray())})");

            // A record shorter than the six framing bytes is rejected before any index is read.
            // The header passes if it equals the wakeup header outright, or if its masked bits
            // (0xC7) equal it.
            if ((irdaRecord.Count < IrdaProtocolFrameLength) ||
                (irdaRecord.Count < IrdaProtocolFrameLength + irdaRecord[IrdaPayLoadLengthIndex]) ||
                (IrdaSyncByte != irdaRecord[IrdaSyncByteIndex]) ||
                (((irdaRecord[IrdaHeaderIndex] & IrdaReceiveHeaderMask) != IrdaWakeupHeader) &&
                 (irdaRecord[IrdaHeaderIndex] != IrdaWakeupHeader)) ||
                ((irdaRecord[IrdaMessageIndex] != IrdaMessageId) &&
                 (irdaRecord[IrdaMessageIndex] != IrdaWakeupId)))
            {
                var ex = new ApplicationException(
                    $"{ident} Reply from IrDA is invalid.");
                Logger.Error(ex.Message, ex);
                return new List<byte>();
            }

            // The CRC is the last two bytes, low byte first, so 0x34 followed by 0x12 reads as
            // 0x1234.
            UInt16 packetCrc =
                (UInt16) ((irdaRecord[irdaRecord.Count - 1] << 8) + irdaRecord[irdaRecord.Count - 2]);

            // The CRC covers index 1 up to the byte before the CRC: Count - 3 bytes leaves out the
            // sync byte and the two CRC bytes, so for an 8-byte record it covers indices 1 to 5.
            UInt16 calculatedCrc =
                Crc16Ccitt.CalculateReversedLsb8408(irdaRecord.GetRange(IrdaHeaderIndex, irdaRecord.Count - 3).ToArray());
            if (packetCrc != calculatedCrc)
            {
                var ex = new ApplicationException(
                    $"{ident} Reply CRC failure. Decoding of transmit layer failed.");
                Logger.Error(ex.Message, ex);
                return new List<byte>();
            }

            // Strips the four leading bytes and the two trailing CRC bytes, so an 8-byte record
            // with length 2 yields indices 4 and 5.
            return irdaRecord.GetRange(IrdaPayLoadIndex, irdaRecord.Count - IrdaProtocolFrameLength);
        }

        public override List<byte> DecodeDataForPhysicalLayer(string ident, byte requestProtocolCommand,
            byte[] requestProtocolPayload, bool hideDataInLog = false)
        {
            // The length counts the command byte plus the payload, not the fixed IrdaCommand byte,
            // so two payload bytes give 3 and the full frame is 6 + 3 = 9 bytes.
            List<byte> subList = new List<byte>
            {
                IrdaSendHeader, 
                (byte)(requestProtocolPayload.Length + 1), 
                IrdaCommand,
                requestProtocolCommand
            };
            subList.AddRange(requestProtocolPayload);
            // The CRC is taken before the sync byte is prepended, so the sync byte is not part of
            // it.
            UInt16 protCrc = Crc16Ccitt.CalculateReversedLsb8408(subList.ToArray());
            List<byte> ret = new List<byte> {IrdaSyncByte};
            ret.AddRange(subList);
            // The CRC goes out low byte first, which matches how DecodeDataForLogicLayer reads it
            // back.
            ret.Add((byte) (protCrc & 0xff));
            ret.Add((byte) (protCrc >> 8));
            Logger.Info(hideDataInLog
                ? $"{ident} DecodeDataForPhysicalLayer PC->Cordonel(*****)"
                : $"{ident} DecodeDataForPhysicalLayer PC->Cordonel({BitConverter.ToString(ret.ToArray())})");
            return ret;
        }

        public override List<byte> DecodeDataForPhysicalLayerUI1236(string ident, byte[] requestProtocolPayload,
            bool hideDataInLog = false)
        {
            // This request has no command or identifier byte, only header 0x23 and a length in
            // 16-bit words. Because of integer division an odd payload count rounds down, so 5
            // bytes give length 2.
            List<byte> subList = new List<byte>
            {
                0x23, //  Header    1 Byte    Indicated a request message
                (byte) (requestProtocolPayload.Length /
                        2) //  Length    1 Byte    Length of the IRDA-Request in 16-Bit Words
            };
            subList.AddRange(requestProtocolPayload);
            // Same CRC and byte order as DecodeDataForPhysicalLayer, taken over the header, the
            // length and the payload.
            UInt16 protCrc = Crc16Ccitt.CalculateReversedLsb8408(subList.ToArray());
            List<byte> ret = new List<byte> {IrdaSyncByte};
            ret.AddRange(subList);
            ret.Add((byte) (protCrc & 0xff));
            ret.Add((byte) (protCrc >> 8));
            Logger.Info(hideDataInLog
                ? $"{ident} DecodeDataForPhysicalLayerUI1236 PC->Cordonel(*****)"
                : $"{ident} DecodeDataForPhysicalLayerUI1236 PC->Cordonel({BitConverter.ToString(ret.ToArray())})");
            return ret;
        }
    }
}
