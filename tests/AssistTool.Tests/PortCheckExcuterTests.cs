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

        [Theory]
        [InlineData("-t", "3", "(Count:3) cannot use this number. select between 1 to 2.")]
        [InlineData("-U", "21", "(Count:21) cannot use this number. select between 1 to 20.")]
        [InlineData("-u", "0", "(Count:0) cannot use this number. select between 1 to 20.")]
        [InlineData("-t", "two", "(Count:two) is invalid Number.")]
        public void CountIsLimitedByProtocol(string option, string count, string message)
        {
            Assert.Equal(message + Environment.NewLine, Run(-1, option, "localhost", "15000", count));
        }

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
    }
}
