using System;
using System.Collections.Generic;
using Jaltelio.Common.Hardware.Interfaces.Ports.PortCore;

namespace Jaltelio.Common.Hardware.Interfaces.Protocols.TransmitProtocol
{
    /// <summary>
    /// Contract between the serial port layer and a link's framing. Each implementation supplies
    /// port settings, timeouts, outgoing framing and incoming unwrapping.
    /// </summary>
    public interface ITransmitProtocol
    {
      

        /// <summary>
        /// This will return the PortSettings that relate to this protocol. This allows the serial port to be customised
        /// for communication with a specific protocol
        /// </summary>
        /// <returns>A set of TransmitPortSettings</returns>
        TransmitPortSettings GetTransmitPortSettings();
    

        /// <summary>
        /// This is used to change the timeout 
        /// </summary>
        /// <param name="responseTimeoutMs">Time in ms to resopond by</param>
        void SetResponseTimeout(int responseTimeoutMs);


        /// <summary>
        /// Resets the timeout to the implementation's own default value.
        /// </summary>
        void SetDefaultResponseTimeout();

               /// <summary>
        /// Decodes data from logical layer from UI1236 PC application (no equipmnent id)
        /// </summary>
        /// <param name="ident">Logging prefix. Stands for identifier</param>
        /// <param name="payload">Payload data associated with the command</param>
        /// <returns>The request message</returns>
        List<byte> DecodeDataForPhysicalLayerUI1236(string ident, byte[] payload,bool hideDataInLog = false); 


        /// <summary>
        /// Decodes data and header from logical layer coming from PC
        /// </summary>
        /// <param name="ident">Logging prefix. Stands for identifier</param>
        /// <param name="command">Command from the PC</param>
        /// <param name="payload">Payload from the PC</param>
        /// <returns>Request message</returns>
        List<byte> DecodeDataForPhysicalLayer(string ident, byte command, byte[] payload,
             bool hideDataInLog = false);


        /// <summary>
        /// Decodes data from logical layer coming from the PC
        /// </summary>
        /// <param name="ident">Logging prefix. Stands for identifier</param>
        /// <param name="rawData">Buffer coming from the PC</param>
        /// <returns>List of bytes for the logical layer</returns>
        List<byte> DecodeDataForLogicLayer(string ident, List<byte> rawData, bool hideDataInLog = false);
    }
}
