/*
 * Holds a link's serial settings as one immutable value: the constructor copies each argument into
 * a get-only property, so changing any setting means building a new instance. The sync byte,
 * length index and flush threshold are nullable so a link can leave them unset.
 */
using System;

namespace Jaltelio.Common.Hardware.Interfaces.Ports.PortCore
{
    /// <summary>
    /// The serial port settings that a transmit protocol hands to the port layer.
    /// </summary>
    public class TransmitPortSettings
    {
        /// <summary>
        /// The last three parameters are optional and default to a single sync byte, parity char
        /// '?' and 8 data bits.
        /// </summary>
        public TransmitPortSettings(byte? protSyncByte, UInt16? protLengthIndex, ushort protAddLength,
            int responseTimeoutMs, UInt32 baudRate, UInt32? receiveBufferFlushThreshold,
            bool doubleSyncByte = false, char parityChar = '?', int dataBitsValue = 8)
        {
            ProtSyncByte = protSyncByte;
            ProtLengthIndex = protLengthIndex;
            ProtAddLength = protAddLength;
            ResponseTimeoutMs = responseTimeoutMs;
            BaudRate = baudRate;
            ReceiveBufferFlushThreshold = receiveBufferFlushThreshold;
            DoubleSyncByte = doubleSyncByte;
            ParityChar = parityChar;
            DataBitsValue = dataBitsValue;
        }

        public byte? ProtSyncByte { get; }
        public UInt16? ProtLengthIndex { get; }
        public ushort ProtAddLength { get; }
        public int ResponseTimeoutMs { get; }
        public UInt32 BaudRate { get; }
        public UInt32? ReceiveBufferFlushThreshold { get; }
        public bool DoubleSyncByte { get; }
        public char ParityChar { get; }
        public int DataBitsValue { get; }
    }
}
