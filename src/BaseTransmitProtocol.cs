using NLog;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using Jaltelio.Common.Hardware.Interfaces.Ports.PortCore;
using Jaltelio.Common.Utils.Logging;

namespace Jaltelio.Common.Hardware.Interfaces.Protocols.TransmitProtocol
{
    /// <summary>
    /// This is a Protocol that deals with the physical/transmit layer. 
    /// This Base works with device data that does not use external header bytes when it transmits data.
    /// Protocols that inherit this class must have their own SyncByte, ProtLengthIndex and ProtAddLength.
    /// They will also have different HeaderLength values.
    /// </summary>
    public abstract class BaseTransmitProtocol : ITransmitProtocol
    {
        /// <summary>
        /// A constructor to set the NLog message logger
        /// </summary>
        /// <param name="port"></param>
        protected BaseTransmitProtocol(string port)
        {
            // Each port name gets its own logger, so derived protocols on different ports log
            // separately under the same category path.
            Logger = NLogHelper.CreateOrGetMultiLogger(port, "COM", "TransmitProtocol", "COMBase", "BaseTransmitProtocol");
        }


        /// <summary>
        /// This will return the PortSettings that relate to this protocol. This allows the serial port to be customised
        /// for communication with a specific protocol
        /// </summary>
        /// <returns>A set of TransmitPortSettings</returns>
        public abstract TransmitPortSettings GetTransmitPortSettings();


        /// <summary>
        /// This is used to change the timeout 
        /// </summary>
        /// <param name="responseTimeoutMs">Time in ms to resopond by</param>
        public abstract void SetResponseTimeout(int responseTimeoutMs);



        /// <summary>
        /// Restores the derived class's own default reply timeout, undoing any earlier
        /// SetResponseTimeout call.
        /// </summary>
        public abstract void SetDefaultResponseTimeout();

        /// <summary>
        /// Encodes data from logical layer ready to send from PC.
        /// </summary>
        /// <param name="ident">Logging prefix. Stands for identifier</param>
        /// <param name="command">Command being sent to the device</param>
        /// <param name="payload">Payload data associated with the command</param>
        /// <returns>The request message</returns>
        public abstract List<byte> DecodeDataForPhysicalLayer(string ident, byte command, byte[] payload,bool hideDataInLog = false);

        /// <summary>
        /// Decodes data from logical layer coming from the PC
        /// </summary>
        /// <param name="ident">Logging prefix. Stands for identifier</param>
        /// <param name="rawData">Buffer coming from the PC</param>
        /// <returns>List of bytes for the logical layer</returns>
        public abstract List<byte> DecodeDataForLogicLayer(string ident, List<byte> rawData,bool hideDataInLog = false); 


        /// <summary>
        /// Builds an outgoing frame from a payload alone, with no separate command byte.
        /// </summary>
        public abstract List<byte> DecodeDataForPhysicalLayerUI1236(string ident, byte[] payload,bool hideDataInLog = false);

        /// <summary>
        /// Shared by derived classes for their frame and error logging.
        /// </summary>
        public readonly NLog.ILogger Logger;
    }
}
