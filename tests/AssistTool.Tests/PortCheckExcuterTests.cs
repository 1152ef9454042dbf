/*
 * Runs PortCheckExecute end to end with console output captured, checking its return code and
 * printed text for bad arguments, DNS failure, and real TCP and UDP checks against the test
 * server.
 */
using System;
using System.IO;
using AssistTool.src;
using Xunit;

// The tests share the console, the OpenVPN log and its temp copies, so none run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AssistTool.Tests
{
    public class PortCheckExcuterTests
    {
        /// <summary>
        /// The original writer is restored in finally, so a throwing action leaves the console
        /// intact; the exception still propagates and the captured text is lost.
        /// </summary>
        internal static string Capture(Action action)
        {
            var original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(original);
            }
            return output.ToString();
        }

        /// <summary>
        /// Asserts the return code before returning the output: -1 for each error case here and 0
        /// for a completed check, even one with an NG port.
        /// </summary>
        private static string Run(int expected, params string[] args)
        {
            var rc = 0;
            var output = Capture(() => rc = new PortCheckExcuter().PortCheckExecute(args));
            Assert.Equal(expected, rc);
            return output;
        }

        [Theory]
        [InlineData("-t", "localhost")]
        [InlineData("-x", "localhost", "15000")]
        public void WrongArgumentsPrintUsage(params string[] args)
        {
            Assert.StartsWith("Usage: .exe [-t|-u] HostName PortNumber {PortCount}", Run(-1, args));
        }

        /// <summary>
        /// The count limit depends on the protocol, 1 to 2 for TCP and 1 to 20 for UDP, and -U
        /// shows the option is accepted in upper case.
        /// </summary>
        [Theory]
        [InlineData("-t", "3", "(Count:3) cannot use this number. select between 1 to 2.")]
        [InlineData("-U", "21", "(Count:21) cannot use this number. select between 1 to 20.")]
        [InlineData("-u", "0", "(Count:0) cannot use this number. select between 1 to 20.")]
        [InlineData("-t", "two", "(Count:two) is invalid Number.")]
        public void CountIsLimitedByProtocol(string option, string count, string message)
        {
            Assert.Equal(message + Environment.NewLine, Run(-1, option, "localhost", "15000", count));
        }

        /// <summary>
        /// The upper bound keeps the last port at most 65535: it is 65535 minus count plus 1, so
        /// count 2 gives 65534 and count 20 gives 65516, rejecting 65517 whose last port would be
        /// 65536.
        /// </summary>
        [Theory]
        [InlineData("1023", "2", "(PortNumber:1023) cannot use this number. select between 1024 to 65534.")]
        [InlineData("65517", "20", "(PortNumber:65517) cannot use this number. select between 1024 to 65516.")]
        [InlineData("port", "1", "(PortNumber:port) is invalid Number.")]
        public void BeginPortKeepsLastPortInRange(string port, string count, string message)
        {
            Assert.Equal(message + Environment.NewLine, Run(-1, "-u", "localhost", port, count));
        }

        [Fact]
        public void UnresolvableHostStopsBeforeSignIn()
        {
            var output = Run(-1, "-t", "no..such", "15000");
            Assert.EndsWith(Properties.Resources.ErrMsgServerDNSResolution + Environment.NewLine, output);
        }

        // The tests below need the setup of stubs/setup.sh: the test server, the certificate and
        // OpenVPN on port 15000, with nothing on 15001.
        [Fact]
        public void TcpCheckConfirmsTheFirstPortInTheOpenVPNLog()
        {
            // With no count the TCP default of 2 applies, so 15001 is checked too and reported NG
            // while the run still returns 0.
            var output = Run(0, "-t", "localhost", "15000");
            Assert.Contains("-RESULT TCP 15000 Success." + Environment.NewLine + "-RESULT TCP 15001 NG." + Environment.NewLine, output);
        }

        [Fact]
        public void UdpCheckAnswersEveryPort()
        {
            var output = Run(0, "-u", "localhost", "16000", "3");
            Assert.Contains("-RESULT UDP 16000 Success." + Environment.NewLine + "-RESULT UDP 16001 Success." + Environment.NewLine
                + "-RESULT UDP 16002 Success." + Environment.NewLine, output);
        }

        [Fact]
        public void HostOfAnotherAddressGivesTheRemoteIP()
        {
            var output = Run(-1, "-t", "127.0.0.2", "15000");
            Assert.Contains(string.Format(Properties.Resources.ErrMsgDifferentAddress, "CCM", "127.0.0.2") + "127.0.0.1" + Environment.NewLine, output);
        }
    }
}
