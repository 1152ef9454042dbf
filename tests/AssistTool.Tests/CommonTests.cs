/*
 * Tests the status mapping, the request JSON, response parsing and error-message output; the
 * request is read back with JavaScriptSerializer to check the exact field names.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Script.Serialization;
using AssistTool.src.Command;
using AssistTool.src.Common;
using Xunit;

namespace AssistTool.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Both 404 and 500 map to ERR_SERVER_NOT_FOUND.
        /// </summary>
        [Theory]
        [InlineData(200, PortCheckResult.SUCCESS)]
        [InlineData(403, PortCheckResult.ERR_AUTHENTICATION)]
        [InlineData(404, PortCheckResult.ERR_SERVER_NOT_FOUND)]
        [InlineData(429, PortCheckResult.ERR_SERVER_ACCESS_LIMIT)]
        [InlineData(500, PortCheckResult.ERR_SERVER_NOT_FOUND)]
        public void HttpStatusMapsToResult(int code, PortCheckResult expected)
        {
            Assert.Equal(expected, ValueConverter.HttpStatusCodeToPortCheckResult((HttpStatusCode)code));
        }

        [Fact]
        public void RequestCarriesHostProtocolCertificateAndPorts()
        {
            // HttpSetting with its Certificate must be set, because building the request reads
            // PEMString and SignString from it; isUDP alone makes the protocol UDP.
            var info = new ConfigurationInfo
            {
                isUDP = true,
                HostName = "example.test",
                HttpSetting = new HttpSettings { Certificate = new CertificateInfo { PEMString = "MIIB", SignString = "0A1B" } }
            };
            var text = JsonUtility.CreateJsonTextRequestData(info, new Dictionary<int, string> { { 16000, "aa" }, { 16001, "bb" } });

            // JavaScriptSerializer reads JSON objects as Dictionary<string, object>, arrays as
            // ArrayList and small whole numbers as int, hence the casts below.
            var request = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(text);
            Assert.Equal("example.test", request["hostname"]);
            Assert.Equal("UDP", request["protocol"]);
            Assert.Equal("MIIB", request["certificate"]);
            Assert.Equal("0A1B", request["sign"]);
            var ports = (System.Collections.ArrayList)request["ports"];
            var second = (Dictionary<string, object>)ports[1];
            Assert.Equal(2, ports.Count);
            Assert.Equal(16001, second["port"]);
            Assert.Equal("bb", second["data"]);
        }

        [Fact]
        public void ResponseGivesMessageAndResults()
        {
            var response = JsonUtility.DeserializeJsonResponseData("{\"message\":\"m\",\"results\":[{\"port\":15000,\"status\":\"success\"}]}");
            Assert.Equal("m", response.message);
            Assert.Equal(15000, response.results[0].port);
            Assert.Equal("success", response.results[0].status);
        }

        /// <summary>
        /// The first two cases fail to parse, and the last two parse with the message missing or
        /// null and are filled in with the defaults.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("<html>Bad Gateway</html>")]
        [InlineData("{\"results\":[]}")]
        [InlineData("{\"message\":null,\"results\":null}")]
        public void UnreadableResponseGivesEmptyMessage(string text)
        {
            var response = JsonUtility.DeserializeJsonResponseData(text);
            Assert.Equal("", response.message);
            Assert.Empty(response.results);
        }

        [Fact]
        public void ErrorMessagesAreFormattedWithTheirParameters()
        {
            var param = new Dictionary<string, string> { { "hostName", "example.test" }, { "serverType", "CCM" }, { "remoteIP", "127.0.0.1" } };
            // Capture comes from PortCheckExcuterTests; the assembly-wide setting there runs no
            // tests in parallel, so swapping the console here is not disturbed.
            var output = PortCheckExcuterTests.Capture(() =>
            {
                OutputControl.OutputErrorMessage(PortCheckResult.ERR_INVALID_HOST_NAME, param);
                OutputControl.OutputErrorMessage(PortCheckResult.ERR_DIFF_CHECK_ADDRESS, param);
            });
            // The different-address message takes the server type and host, and the remote IP is
            // appended right after it with no separator; each message ends with a newline.
            Assert.Equal(string.Format(Properties.Resources.ErrMsgInvalidHostName, "example.test") + Environment.NewLine
                + string.Format(Properties.Resources.ErrMsgDifferentAddress, "CCM", "example.test") + "127.0.0.1" + Environment.NewLine, output);
        }
    }
}
