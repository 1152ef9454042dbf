using AssistTool.src.Common;
using System.Collections.Generic;

namespace AssistTool.src.Command
{
    public enum CommandType
    {
        UNKNOWN,
        TCP,
        UDP
    }

    /// <summary>
    /// A checker that CommandFactory creates for one protocol.
    /// </summary>
    interface IPortCheckCommand
    {
        void Initialize(ConfigurationInfo config);

        /// <summary>
        /// Checks every port of the configuration. Extra values for the error message, such as the
        /// remote IP, are added to extraParam.
        /// </summary>
        PortCheckResult Execute(ref Dictionary<string, string> extraParam);
    }
}
