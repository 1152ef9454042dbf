/*
 * Carries one run's settings as settable properties and derives the port-count default, protocol
 * text and command type from the isTCP and isUDP flags; the two URLs are read from the embedded
 * resources.
 */
using AssistTool.src.Command;

namespace AssistTool.src.Common
{
    /// <summary>
    /// The settings of one run: what ParseArgs sets, the values derived from it, and the
    /// sign-in settings that HttpSettingsCreator stores.
    /// </summary>
    public class ConfigurationInfo
    {
        public bool isTCP { get; set; }
        public bool isUDP { get; set; }
        public string HostName { get; set; }
        public string ServerType { get; set; }
        public int PortCount { get; set; }
        public int PortBeginNumber { get; set; }
        public HttpSettings HttpSetting { get; set; }

        public int PortCountDefault
        {
            get { return isUDP ? 20 : 2; }
        }

        public string CheckProtocol
        {
            get { return isUDP ? "UDP" : "TCP"; }
        }

        /// <summary>
        /// isTCP is tested first, so with both flags set Type is TCP while CheckProtocol and
        /// PortCountDefault follow isUDP; with neither set it is UNKNOWN.
        /// </summary>
        public CommandType Type
        {
            get { return isTCP ? CommandType.TCP : (isUDP ? CommandType.UDP : CommandType.UNKNOWN); }
        }

        public string FQDN
        {
            get { return HostName; }
        }

        public string AuthURL
        {
            get { return Properties.Resources.AuthURL; }
        }

        public string CheckURL
        {
            get { return Properties.Resources.CheckURL; }
        }
    }
}
