using AssistTool.src.Common;
using System.Collections.Generic;

namespace AssistTool.src.Command
{
    /// <summary>
    /// Checks TCP ports through the test server (server type CCM). The OpenVPN log is backed up
    /// first, so that HttpConnecter can confirm the first port's connection in it.
    /// </summary>
    class TCPChecker : IPortCheckCommand
    {
        protected ConfigurationInfo config_;

        public void Initialize(ConfigurationInfo config)
        {
            config_ = config;
        }

        public virtual PortCheckResult Execute(ref Dictionary<string, string> extraParam)
        {
            var sendData = SendDataCreator.createSendData(config_.PortBeginNumber, config_.PortCount);
            for (int i = 0; i < config_.PortCount; i++)
            {
                if (!OpenVPNChecker.LogFileBackUp(i))
                {
                    Logger.Error("openvpn logfile backup failed. index:" + i.ToString());
                    return PortCheckResult.ERR_NOT_FOUND_OPENVPN;
                }
            }

            return Connect(sendData, extraParam);
        }

        /// <summary>
        /// Sends the check request and copies what the connecter learned, such as the remote IP,
        /// into extraParam.
        /// </summary>
        protected PortCheckResult Connect(Dictionary<int, string> sendData, Dictionary<string, string> extraParam)
        {
            var connecter = new HttpConnecter(config_);
            var result = connecter.HttpConnect(sendData);
            foreach (var info in connecter.ExtraInformation)
            {
                extraParam[info.Key] = info.Value;
            }
            return result;
        }
    }
}
