/*
 * Runs one port check from the command line and returns the process exit code: 0 on success and -1
 * on any failure. PortCheckExecute parses the arguments into a ConfigurationInfo and checks that
 * the FQDN resolves. It then has HttpSettingsCreator attach the certificate, signature and
 * cookies, and runs the TCP or UDP checker from CommandFactory with that configuration. Each stage
 * stops the run on failure and reports through OutputControl; a parse failure has already printed
 * its own message. The order is required, because the checker's request uses the HTTP settings
 * created before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AssistTool.src.Command;
using AssistTool.src.Common;

namespace AssistTool.src
{
    class PortCheckExcuter
    {
        public PortCheckExcuter()
        {
        }

        /// <summary>
        /// Printed when the argument count or the protocol flag is wrong.
        /// </summary>
        private void Usage()
        {
            OutputControl.OutputMessage("Usage: .exe [-t|-u] HostName PortNumber {PortCount} ");
            OutputControl.OutputMessage(" [-t|-u]      : select protocol. (TCP or UDP) ");
            OutputControl.OutputMessage(" [HostName]   : external host name.");
            OutputControl.OutputMessage(" [PortNumber] : port check begin number.");
            OutputControl.OutputMessage(" {PortCount}  : range of port. (default TCP->2 UDP->20)");
        }

        public int PortCheckExecute(string[] args)
        {
            // Stays -1 unless the checker returns SUCCESS.
            var retVal = -1;
            var commandFactory = new CommandFactory();
            
            // null means the arguments were rejected and a message or the usage text was already
            // printed; the method then returns -1 with no further output.
            var config = ParseArgs(args);
            if (config != null)
            {
                OutputControl.OutputMessage("\nchecking...\n");
                OutputControl.OutputMessage("==============================================");
                Logger.Info("Parse Args. Testserver:" + config.CheckURL + ", Protocol:" + config.CheckProtocol + ", HostName:" + config.HostName + ", Portnumber:" + config.PortBeginNumber.ToString() + ", Count:" + config.PortCount.ToString());

                // The lookup runs on config.FQDN, while the log and error messages use
                // config.HostName.
                var dnsCheckResult = src.Command.InputChecker.DNSCheck(config.FQDN);
                if(dnsCheckResult == false)
                {
                    Logger.Error("DNS resolution error. fqdn:" + config.FQDN);
                    OutputControl.OutputErrorMessage(PortCheckResult.ERR_DNS_RESOLUTION);
                    return retVal;
                }

                var settingsCreator = new HttpSettingsCreator();
                // Attaches HttpSetting to config. This must happen before the checker runs,
                // because its POST sends the cookies gathered here.
                var createSettingsResult = settingsCreator.CreateSettings(ref config);
                if (createSettingsResult != PortCheckResult.SUCCESS)
                {
                    Logger.Error("create HttpSettings failed.");
                    OutputControl.OutputErrorMessage(createSettingsResult);
                    return retVal;
                }

                var checker = commandFactory.Create(config.Type);
                if (checker != null)
                {
                    checker.Initialize(config);
                    Logger.Info("checker execute start. countNum:" + config.PortCount.ToString());
                    // Whatever this dictionary holds after Execute is passed to the error text,
                    // with hostName and serverType added only on failure.
                    var checkExtraParam = new Dictionary<string, string>();
                    var result = checker.Execute(ref checkExtraParam);
                    if (result != PortCheckResult.SUCCESS)
                    {
                        Logger.Debug("checker execute break;");
                        checkExtraParam.Add("hostName", config.HostName);
                        checkExtraParam.Add("serverType", config.ServerType);
                        OutputControl.OutputErrorMessage(result, checkExtraParam);
                    }
                    else
                    {
                        retVal = 0;
                    }

                    // The closing rule and "-END " are printed whether the check succeeded or not.
                    OutputControl.OutputMessage("==============================================");
                    OutputControl.OutputMessage("-END ");
                    Logger.Info("PortCheckExecute END");
                }
                else
                {
                    Logger.Error("create checker failed.");
                    return retVal;
                }
            }
            commandFactory = null;
            return retVal;
        }

        /// <summary>
        /// Expects 3 or 4 arguments in the order flag, host, port and optional count. Each
        /// rejection prints a message and returns null.
        /// </summary>
        private ConfigurationInfo ParseArgs(string[] args)
        {
            ConfigurationInfo retVal = new ConfigurationInfo();

            var loopCounter = 0;
            if (args.Count() < 3 || 4 < args.Count())
            {
                Usage();
                return null;
            }

            var argOption = args[loopCounter++];

            // Only -t, -T, -u and -U are accepted; anything else shows the usage text.
            retVal.isTCP = (argOption == "-t" || argOption == "-T") ? true : false;
            retVal.isUDP = (argOption == "-u" || argOption == "-U") ? true : false;
            if (!retVal.isTCP && !retVal.isUDP)
            {
                Usage();
                return null;
            }

            retVal.HostName = args[loopCounter++];
            // The server type is stored for the address-mismatch message: CCM for TCP and RX for
            // UDP.
            if(retVal.isTCP){
                retVal.ServerType = "CCM";
            }
            if(retVal.isUDP){
                retVal.ServerType = "RX";
            }

            // The count is parsed before the port because the port's upper bound depends on it.
            // Without a fourth argument, the default count is used.
            int portCount = retVal.PortCountDefault;
            if(args.Count() == 4)
            {
                var isPortCountTryParse = int.TryParse(args[args.Count() - 1], out portCount);
                if(isPortCountTryParse == true)
                {
                    // Accepted counts run from 1 to the default, so the default is also the
                    // maximum.
                    if(portCount <= 0 || retVal.PortCountDefault < portCount)
                    {
                        OutputControl.OutputMessage("(Count:" + portCount + ") cannot use this number. select between 1 to " + retVal.PortCountDefault + ".");
                        return null;
                    }
                }
                else
                {
                    OutputControl.OutputMessage("(Count:" + args[args.Count() - 1] + ") is invalid Number.");
                    return null;
                }
            }
            retVal.PortCount = portCount;

            var checkPortNum = 0;
            var checkPortMin = 1024;
            // Keeps the whole range within 65535. For example, a count of 20 allows a start of at
            // most 65516, whose last port is 65535.
            var checkPortMax = 65535 - (retVal.PortCount - 1);

            // loopCounter is 2 here, so the port is always the third argument, even when a count
            // follows it.
            var isPortNumTryParse = int.TryParse(args[loopCounter++], out checkPortNum);
            if (isPortNumTryParse == true)
            {
                if (checkPortNum < checkPortMin || checkPortMax < checkPortNum)
                {
                    OutputControl.OutputMessage("(PortNumber:" + checkPortNum + ") cannot use this number. select between " + checkPortMin + " to " + checkPortMax + ".");
                    return null;
                }
            }
            else
            {
                // loopCounter was already advanced, so loopCounter-1 points at the port argument.
                OutputControl.OutputMessage("(PortNumber:" + args[loopCounter-1] + ") is invalid Number.");
                return null;
            }
            retVal.PortBeginNumber = checkPortNum;

            return retVal;
        }
    }
}
