/*
 * Writes all user-facing console text. OutputMessage prints a line as given, and
 * OutputErrorMessage maps each failure code to its text from the resources. Two codes fill in
 * values from the param dictionary: ERR_INVALID_HOST_NAME uses hostName when param is given, and
 * ERR_DIFF_CHECK_ADDRESS requires hostName, remoteIP and serverType. SUCCESS and codes without a
 * case print nothing.
 */
using AssistTool.src.Command;

namespace AssistTool.src.Common
{
    class OutputControl
    {
        public static void OutputMessage(string message)
        {
            System.Console.WriteLine(message);
        }

        public static void OutputErrorMessage(PortCheckResult outputResult, System.Collections.Generic.Dictionary<string, string> param = null)
        {
            switch (outputResult)
            {
                case PortCheckResult.ERR_AUTHENTICATION:
                    System.Console.WriteLine(Properties.Resources.ErrMsgAuthentication);
                    break;
                case PortCheckResult.ERR_CERTIFICATE:
                    System.Console.WriteLine(Properties.Resources.ErrMsgCreateCertificate);
                    break;
                case PortCheckResult.ERR_SERVER_ACCESS_LIMIT:
                    System.Console.WriteLine(Properties.Resources.ErrMsgServerAccessLimit);
                    break;
                case PortCheckResult.ERR_SERVER_NOT_FOUND:
                    System.Console.WriteLine(Properties.Resources.ErrMsgConnectServer);
                    break;
                case PortCheckResult.ERR_TIMEOUT:
                    System.Console.WriteLine(Properties.Resources.ErrMsgServerTimeout);
                    break;
                case PortCheckResult.ERR_DNS_RESOLUTION:
                    System.Console.WriteLine(Properties.Resources.ErrMsgServerDNSResolution);
                    break;
                case PortCheckResult.ERR_NOT_FOUND_OPENVPN:
                    System.Console.WriteLine(Properties.Resources.ErrMsgNotFoundOpenVPNFile);
                    break;
                case PortCheckResult.ERR_INVALID_HOST_NAME:
                    // Without param the resource text is printed without formatting.
                    if (param == null)
                    {
                        System.Console.WriteLine(Properties.Resources.ErrMsgInvalidHostName);
                        break;
                    }
                    var hostName = param["hostName"];
                    System.Console.WriteLine(string.Format(Properties.Resources.ErrMsgInvalidHostName, hostName));
                    break;
                case PortCheckResult.ERR_DIFF_CHECK_ADDRESS:
                    // Requires param to hold all three keys; a missing key throws
                    // KeyNotFoundException.
                    var checkHostName = param["hostName"];
                    var checkRemoteIP = param["remoteIP"];
                    var checkServerType = param["serverType"];
                    // The remote IP is appended to the end of the resource text before formatting.
                    // Formatting then fills {0} with the server type and {1} with the host name.
                    System.Console.WriteLine(string.Format(Properties.Resources.ErrMsgDifferentAddress + checkRemoteIP, checkServerType, checkHostName));
                    break;
                case PortCheckResult.SUCCESS:
                    break;
                default:
                    break;
            }
        }
    }
}
