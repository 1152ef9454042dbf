/*
 * Sends the ports and their tokens to the check server as one JSON POST and turns the reply into a
 * PortCheckResult and console lines. HttpConnect blocks on PostRequest, checks the server message
 * for host errors, then prints a result line for each port. For a successful TCP port it also
 * checks the local OpenVPN log through OpenVPNChecker. The ConfigurationInfo must already carry
 * HttpSetting from HttpSettingsCreator, because its cookies go on the request. Extra detail for
 * error text, such as the remote IP, is left in ExtraInformation for the caller.
 */
using AssistTool.src.Common;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace AssistTool.src.Command
{
    public class HttpConnecter
    {
        private readonly ConfigurationInfo confInfo;

        /// <summary>
        /// Filled only when the server reports an address mismatch. The key "remoteIP" is the one
        /// OutputControl reads for ERR_DIFF_CHECK_ADDRESS.
        /// </summary>
        public Dictionary<string, string> ExtraInformation
        {
            get
            {
                return extraInformation_;
            }
        }
        private Dictionary<string, string> extraInformation_ = new Dictionary<string, string>();

        public HttpConnecter(ConfigurationInfo info)
        {
            confInfo = info;
        }

        /// <summary>
        /// sendInfoList maps each port number to the token sent for it. The return value is the
        /// HTTP-level status, and per-port outcomes go only to the console.
        /// </summary>
        public PortCheckResult HttpConnect(Dictionary<int, string> sendInfoList)
        {
            // .Result blocks this thread until the POST completes. PostRequest catches its own
            // exceptions, so failures arrive as a status rather than a throw.
            var result = PostRequest(confInfo, sendInfoList).Result;
            var status = result.Item1;
            var responseText = result.Item2;

            Logger.Debug("POST response recieve. responseText :" + responseText);

            var responseData = JsonUtility.DeserializeJsonResponseData(responseText);

            // lookup error
            if (responseData.message == "dns lookup error" || responseData.message.StartsWith("lookup"))
            {
                return PortCheckResult.ERR_INVALID_HOST_NAME;
            }

            var diffLocalAddress = "host ip addresses does not include remote ip : ";
            if (responseData.message.StartsWith(diffLocalAddress))
            {
                var remoteIP = responseData.message.Substring(diffLocalAddress.Length, (responseData.message.Length-diffLocalAddress.Length));
                extraInformation_["remoteIP"] = remoteIP;
                return PortCheckResult.ERR_DIFF_CHECK_ADDRESS;
            }

            // The message checks above run before this status test, so a host error reported by
            // the server takes precedence over the HTTP status.
            if (status == PortCheckResult.SUCCESS && responseData != null)
            {
                foreach (ReslutData result_data in responseData.results)
                {
                    Logger.Debug("responseData.results. :" + result_data.port.ToString() + ", " + result_data.status);
                    // Only ports that were sent are reported; any other port in the reply is
                    // logged and skipped.
                    if (sendInfoList.ContainsKey(result_data.port))
                    {
                        // Any status other than "success" counts as NG.
                        var resultText = result_data.status == "success" ? "Success." : "NG.";
                        var protocol = confInfo.CheckProtocol;
                        // TCP check for log
                        if (resultText == "Success." && protocol == "TCP")
                        {
                            // The log index is the port's offset from the first port, so only the
                            // first port reads log index 0. For example, with a begin port of
                            // 50000, port 50001 gives index 1, and OpenVPNChecker returns true for
                            // it without reading the log.
                            var checkLogStatus = OpenVPNChecker.CheckLogFile(result_data.port - confInfo.PortBeginNumber);
                            if (checkLogStatus == false)
                            {
                                resultText = "NG.";
                            }
                        }

                        // Prints, for example, "-RESULT TCP 50000 Success."
                        OutputControl.OutputMessage("-RESULT " + confInfo.CheckProtocol + " " + result_data.port.ToString() + " " + resultText);
                    }
                    else
                    {
                        Logger.Warn("response is diffirence Post portnumber");
                    }
                }
            }
            return status;
        }


        /// <summary>
        /// Returns the mapped status together with the raw body. A non-200 code, an empty 200 body
        /// or any exception becomes a non-success status, and after an exception the body is empty.
        /// </summary>
        private async Task<Tuple<PortCheckResult, string>> PostRequest(ConfigurationInfo confInfo, Dictionary<int, string> sendInfoList)
        {
            string retText = "";
            var retStatus = PortCheckResult.SUCCESS;

            // Sets TLS 1.2 process-wide through ServicePointManager before the client is built.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // Automatic cookie handling is off and no proxy is used, so the auth cookies reach the
            // server only as the explicit headers added below.
            using (var handler = new HttpClientHandler()
            {
                UseCookies = false,
                UseProxy = false
            })

            using (var client = new System.Net.Http.HttpClient(handler))
            {
                var requestData = JsonUtility.CreateJsonTextRequestData(confInfo, sendInfoList);
                using (var content = new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(requestData)))
                {
                    try
                    {
                        Logger.Debug("POST start. jsonText:" + requestData);
                        // Each Set-Cookie value captured by GetSignWord is sent back as its own
                        // Cookie header, linking this POST to the signed auth exchange.
                        foreach (var cookie in confInfo.HttpSetting.CookieValue)
                        {
                            client.DefaultRequestHeaders.Add("Cookie", cookie);
                        }

                        using (var response = await client.PostAsync(confInfo.CheckURL, content))
                        {
                            retStatus = ValueConverter.HttpStatusCodeToPortCheckResult(response.StatusCode);
                            retText = await response.Content.ReadAsStringAsync();
                            if (retStatus == PortCheckResult.SUCCESS)
                            {
                                // A 200 reply with no body is treated as the server not being
                                // found.
                                if (retText == null || retText == "")
                                {
                                    Logger.Debug("response body is empty.");
                                    retStatus = PortCheckResult.ERR_SERVER_NOT_FOUND;
                                }
                            }
                            else
                            {
                                Logger.Error("POST response error. code:" + response.StatusCode.ToString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("POST request Exception. message:" + ex.Message);
                        // Network errors and timeouts both land here and are reported as
                        // ERR_SERVER_NOT_FOUND.
                        retStatus = PortCheckResult.ERR_SERVER_NOT_FOUND;
                    }
                }
            }

            return new Tuple<PortCheckResult, string>(retStatus, retText);
        }
    }
}
