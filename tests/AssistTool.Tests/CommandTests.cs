/*
 * Tests host-name checking, the port-to-token map and the OpenVPN log comparison; the log tests
 * write to the real OpenVPN log directory.
 */
using System.IO;
using System.Linq;
using AssistTool.src.Command;
using Xunit;

namespace AssistTool.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// The .invalid domain is reserved and never resolves, so it and the malformed name must
        /// give false.
        /// </summary>
        [Theory]
        [InlineData("", false)]
        [InlineData("127.0.0.1", true)]
        [InlineData("localhost", true)]
        [InlineData("no..such", false)]
        [InlineData("host.invalid", false)]
        public void DNSCheckAcceptsLiteralsAndResolvableNames(string value, bool expected)
        {
            Assert.Equal(expected, InputChecker.DNSCheck(value));
        }

        [Fact]
        public void SendDataHasConsecutivePortsWithHexTokens()
        {
            // Ports count up from the begin number, 5000 with 3 giving 5000 to 5002, each with its
            // own 64-character lowercase hex token.
            var sendData = SendDataCreator.createSendData(5000, 3);
            Assert.Equal(new[] { 5000, 5001, 5002 }, sendData.Keys.ToArray());
            Assert.All(sendData.Values, token => Assert.Matches("^[0-9a-f]{64}$", token));
            Assert.Equal(3, sendData.Values.Distinct().Count());
        }

        private static readonly string LogPath = Properties.Resources.OpenVPNLogDirectoryPath + "openvpn0.log";

        [Theory]
        [InlineData("TCP connection established with [AF_INET]127.0.0.1:40000\n", true)]
        [InlineData("TLS: Initial packet from [AF_INET]127.0.0.1:40000\n", false)]
        [InlineData("", false)]
        public void OpenVPNLogMustGrowWithAConnection(string added, bool expected)
        {
            Directory.CreateDirectory(Properties.Resources.OpenVPNLogDirectoryPath);
            // Appending nothing creates the log if it is missing without changing an existing one,
            // so the backup has a file to copy.
            File.AppendAllText(LogPath, "");
            Assert.True(OpenVPNChecker.LogFileBackUp(0));
            File.AppendAllText(LogPath, added);
            Assert.Equal(expected, OpenVPNChecker.CheckLogFile(0));
        }

        [Fact]
        public void OpenVPNLogIsOnlyCheckedForTheFirstPort()
        {
            // No log is created for index 1 here, yet both calls still return true.
            Assert.True(OpenVPNChecker.LogFileBackUp(1));
            Assert.True(OpenVPNChecker.CheckLogFile(1));
        }
    }
}
