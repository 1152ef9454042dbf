/*
 * Maps each CommandType to a constructor delegate, so Create returns a new TCPChecker or
 * UDPChecker on every call. UNKNOWN, and any value missing from the map, gives null, which the
 * caller treats as failure.
 */
using System;

namespace AssistTool.src.Command
{
    class CommandFactory
    {
        private System.Collections.Generic.Dictionary<CommandType, Func<IPortCheckCommand> > command_map_;

        public CommandFactory()
        {
            command_map_ = new System.Collections.Generic.Dictionary<CommandType, Func<IPortCheckCommand>>
            {
                { CommandType.TCP,      () => new TCPChecker() },
                { CommandType.UDP,      () => new UDPChecker() },
                { CommandType.UNKNOWN,  () => null }
            };
        }

        public IPortCheckCommand Create(CommandType type)
        {
            IPortCheckCommand retVal = null;
            Func<IPortCheckCommand> creater = null;
            if (command_map_.TryGetValue(type, out creater))
            {
                retVal = creater();
            }
            return retVal;
        }
    }
}
