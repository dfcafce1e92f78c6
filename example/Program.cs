/*
 * Picks a link protocol by the first argument, builds it on the port named by the second, and runs
 * the verb named by the third on bytes parsed by Bytes, printing any bytes it gets back in the
 * same dashed hex form. The send verb frames one command byte plus an optional payload, and ui1236
 * frames a payload alone. The receive verb unwraps a reply and treats an empty result as
 * rejection, while settings may first set a timeout and then prints every settings property. Any
 * exception, including a missing argument, prints its message and the usage line and returns 1.
 */
using System;
using System.Linq;
using Jaltelio.Common.Hardware.Interfaces.Protocols.TransmitProtocol;

// Runs one job of a link on bytes written as BitConverter prints them (01-02-0A).
const string usage = "usage: <irda|uart|rfid|led> <port> send <command> [payload] | ui1236 <payload> | receive <frame> | settings [timeoutMs]";
// Passed as the first argument of every decode call; the tests show it at the start of each logged
// message.
const string ident = "example";
try
{
    ITransmitProtocol protocol = args[0] switch
    {
        "irda" => new IrdaTransmitProtocol(args[1]),
        "uart" => new UartTransmitProtocol(args[1]),
        "rfid" => new RfidTransmitProtocol(args[1]),
        "led" => new LedTransmitProtocol(args[1]),
        _ => throw new ArgumentException($"Unknown link '{args[0]}'.")
    };
    switch (args[2])
    {
        case "send":
            // Single() throws unless the command is exactly one byte: "10" passes, "10-11" throws;
            // with no payload, ElementAtOrDefault gives null and Bytes turns it into an empty
            // array.
            Console.WriteLine(BitConverter.ToString(protocol.DecodeDataForPhysicalLayer(ident, Bytes(args[3]).Single(),
                Bytes(args.ElementAtOrDefault(4))).ToArray()));
            break;
        case "ui1236":
            Console.WriteLine(BitConverter.ToString(protocol.DecodeDataForPhysicalLayerUI1236(ident, Bytes(args[3])).ToArray()));
            break;
        case "receive":
            var data = protocol.DecodeDataForLogicLayer(ident, Bytes(args[3]).ToList());
            Console.WriteLine(data.Count == 0 ? "Reply rejected." : BitConverter.ToString(data.ToArray()));
            break;
        case "settings":
            // Set before reading, so the printed ResponseTimeoutMs shows the new value.
            if (args.Length > 3) protocol.SetResponseTimeout(int.Parse(args[3]));
            var settings = protocol.GetTransmitPortSettings();
            foreach (var property in settings.GetType().GetProperties())
            {
                var value = property.GetValue(settings);
                // A char prints as its two-digit code, so '?' gives 0x3F; a null property, such as
                // an unset sync byte, prints "none".
                Console.WriteLine($"{property.Name}: {(value is char c ? $"0x{(int) c:X2}" : value ?? "none")}");
            }
            break;
        default:
            throw new ArgumentException($"Unknown verb '{args[2]}'.");
    }
    return 0;
}
catch (Exception ex)
{
    Console.Error.WriteLine(ex.Message);
    Console.Error.WriteLine(usage);
    return 1;
}

// Each dash-separated piece is read as base 16, so "01-02-0A" gives {1, 2, 10}; a piece above FF
// throws and lands in the catch.
static byte[] Bytes(string hex) =>
    string.IsNullOrEmpty(hex) ? new byte[0] : hex.Split('-').Select(b => Convert.ToByte(b, 16)).ToArray();
