/*
 * Drives each link protocol through ITransmitProtocol and compares its output, written as dashed
 * hex, with fixed expected frames. A static constructor sends every NLog level to one in-memory
 * target, and the instance constructor empties it, so each test reads only its own log lines. The
 * tests cover CRC check values, framing, reply unwrapping, rejection with an error log, LED
 * pass-through, port settings and timeouts, and per-port logger names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jaltelio.Common.Hardware.Interfaces.Protocols.TransmitProtocol;
using Jaltelio.Common.Utils.Crc16Ccitt;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace Jaltelio.Common.Hardware.Interfaces.Protocols.TransmitProtocol.Tests
{
    /// <summary>
    /// All tests sit in one class so that they run one at a time against the one NLog configuration.
    /// Expected frames were worked out apart from this code, with the CRC check values below.
    /// </summary>
    public class TransmitProtocolTests
    {
        /// <summary>
        /// Pipes split level, logger name and message, which the rejection test matches by prefix
        /// and the logging test matches whole.
        /// </summary>
        private static readonly MemoryTarget Log = new MemoryTarget { Layout = "${level}|${logger}|${message}" };

        /// <summary>
        /// Runs once before the class is first used, so every test shares this one configuration.
        /// </summary>
        static TransmitProtocolTests()
        {
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(Log);
            LogManager.Configuration = config;
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so this clears lines left by an earlier test.
        /// </summary>
        public TransmitProtocolTests() => Log.Logs.Clear();

        /// <summary>
        /// Any name but the three known ones gives LED, so a misspelt link silently tests LED.
        /// </summary>
        private static ITransmitProtocol Create(string link, string port) => link switch
        {
            "irda" => new IrdaTransmitProtocol(port),
            "uart" => new UartTransmitProtocol(port),
            "rfid" => new RfidTransmitProtocol(port),
            _ => new LedTransmitProtocol(port)
        };

        /// <summary>
        /// Unlike the example's Bytes, this has no empty-string branch, so each case gives at least
        /// one byte.
        /// </summary>
        private static byte[] Bytes(string hex) => hex.Split('-').Select(b => Convert.ToByte(b, 16)).ToArray();

        private static string Hex(List<byte> bytes) => BitConverter.ToString(bytes.ToArray());

        [Fact]
        public void CrcsGiveTheirCheckValues()
        {
            var check = Encoding.ASCII.GetBytes("123456789");
            // "123456789" is the usual CRC check input, and these are the check values of the two
            // variants named on the class.
            Assert.Equal(0x6F91, Crc16Ccitt.CalculateReversedLsb8408(check));
            Assert.Equal(0x29B1, Crc16Ccitt.CalculateMsb1021(check));
        }

        [Theory]
        [InlineData("irda", "9B-20-04-02-10-01-02-03-7E-8E")]
        [InlineData("uart", "5B-09-00-10-00-E4-8C-01-02-03")]
        [InlineData("rfid", "5B-09-00-10-00-69-BF-01-02-03")]
        public void FramesACommand(string link, string frame)
        {
            Assert.Equal(frame, Hex(Create(link, "COM1").DecodeDataForPhysicalLayer("t", 0x10, Bytes("01-02-03"))));
        }

        [Theory]
        [InlineData("irda", "9B-23-02-01-02-03-04-AA-52")]
        [InlineData("uart", "5B-0A-00-00-E9-FA-01-02-03-04")]
        public void FramesAUi1236Request(string link, string frame)
        {
            Assert.Equal(frame, Hex(Create(link, "COM1").DecodeDataForPhysicalLayerUI1236("t", Bytes("01-02-03-04"))));
        }

        [Theory]
        [InlineData("irda", "9B-61-03-03-AA-BB-CC-E0-1D", "AA-BB-CC")]
        [InlineData("irda", "9B-41-03-04-AA-BB-CC-A1-CF", "AA-BB-CC")] // wakeup header and id
        [InlineData("uart", "5B-09-00-10-00-E4-8C-01-02-03", "10-01-02-03")]
        [InlineData("rfid", "5B-09-00-10-00-69-BF-01-02-03", "10-01-02-03")]
        [InlineData("led", "01-02-03", "01-02-03")]
        public void UnwrapsAGoodReply(string link, string reply, string expected)
        {
            Assert.Equal(expected, Hex(Create(link, "COM1").DecodeDataForLogicLayer("t", Bytes(reply).ToList())));
        }

        [Theory]
        [InlineData("irda", "8B-61-03-03-AA-BB-CC-E0-1D")] // sync byte
        [InlineData("irda", "9B-20-03-03-AA-BB-CC-1A-1B")] // header
        [InlineData("irda", "9B-61-03-05-AA-BB-CC-7A-56")] // message id
        [InlineData("irda", "9B-61-04-03-AA-BB-CC-E0-1D")] // shorter than its length byte
        [InlineData("irda", "9B-61-03-03-AA-BB-CC-E0-1E")] // CRC
        [InlineData("uart", "4B-09-00-10-00-E4-8C-01-02-03")] // sync byte
        [InlineData("uart", "5B-09-00-10-00-E4-8C-01-02")] // shorter than its length byte
        [InlineData("uart", "5B-05-00-10-00-E4")] // shorter than the minimum frame
        [InlineData("uart", "5B-09-00-10-00-E4-8D-01-02-03")] // CRC
        public void RejectsABadReplyAndLogsAnError(string link, string reply)
        {
            // COM9 keeps this logger apart; since logs are cleared per test, the error line can
            // only come from this call.
            Assert.Empty(Create(link, "COM9").DecodeDataForLogicLayer("t", Bytes(reply).ToList()));
            Assert.Contains(Log.Logs, line => line.StartsWith("Error|") && line.Contains("Reply"));
        }

        [Fact]
        public void LedPassesTheReceivedBufferOnAndCannotSend()
        {
            var led = Create("led", "COM1");
            var received = new List<byte> { 1, 2, 3 };
            // Same proves LED hands back the very list it was given, not a copy.
            Assert.Same(received, led.DecodeDataForLogicLayer("t", received));
            Assert.Throws<ApplicationException>(() => led.DecodeDataForPhysicalLayer("t", 0x10, new byte[0]));
            Assert.Throws<ApplicationException>(() => led.DecodeDataForPhysicalLayerUI1236("t", new byte[0]));
        }

        [Theory]
        [InlineData("irda", "155|2|6|250|115200|1|False|63|8")]
        [InlineData("uart", "91|1|1|50|9600||True|63|8")]
        [InlineData("rfid", "91|1|1|1550|9600||False|63|8")]
        [InlineData("led", "||0|50|115200|1000|False|10|8")]
        public void GivesItsPortSettingsAndTimeouts(string link, string expected)
        {
            var protocol = Create(link, "COM1");
            var s = protocol.GetTransmitPortSettings();
            Assert.Equal(expected, $"{s.ProtSyncByte}|{s.ProtLengthIndex}|{s.ProtAddLength}|{s.ResponseTimeoutMs}|" +
                                   $"{s.BaudRate}|{s.ReceiveBufferFlushThreshold}|{s.DoubleSyncByte}|{(int) s.ParityChar}|{s.DataBitsValue}");
            // Setting 999 and then restoring proves SetDefaultResponseTimeout returns to the
            // link's first timeout, not to the last value set.
            protocol.SetResponseTimeout(999);
            Assert.Equal(999, protocol.GetTransmitPortSettings().ResponseTimeoutMs);
            protocol.SetDefaultResponseTimeout();
            Assert.Equal(s.ResponseTimeoutMs, protocol.GetTransmitPortSettings().ResponseTimeoutMs);
        }

        [Fact]
        public void LedTakesTheBaudRateItIsGiven()
        {
            // This overload takes the baud rate, where the plain call gives LED 115200.
            Assert.Equal(57600u, new LedTransmitProtocol("COM1").GetTransmitPortSettings(57600).BaudRate);
        }

        [Fact]
        public void LogsEachFrameUnderItsPortAndHidesDataWhenAsked()
        {
            // Logger names take the category-path-then-port shape that CreateOrGetMultiLogger
            // builds.
            const string path = "Info|COM.TransmitProtocol.COMBase.BaseTransmitProtocol.";
            Create("irda", "COM3").DecodeDataForPhysicalLayer("t", 0x10, Bytes("01-02-03"));
            // The extra true masks the data, so the logged message shows asterisks instead of
            // bytes.
            Create("irda", "COM4").DecodeDataForLogicLayer("t", Bytes("9B-61-03-03-AA-BB-CC-E0-1D").ToList(), true);
            // Comparing the whole collection requires exactly these two lines, in call order, with
            // nothing else logged.
            Assert.Equal(new[]
            {
                path + "COM3|t DecodeDataForPhysicalLayer PC->Cordonel(9B-20-04-02-10-01-02-03-7E-8E)",
                path + "COM4|t DecodeDataForLogicalLayer Cordonel->PC(*****)"
            }, Log.Logs);
        }
    }
}
