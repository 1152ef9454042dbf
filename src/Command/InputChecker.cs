/*
 * Decides whether a host string is usable before any server work is done. DNSCheck accepts an IPv4
 * or IPv6 literal as it is, or a DNS-style name that resolves. Empty, null, malformed or
 * unresolvable input returns false and logs the exception.
 */
using System;
using AssistTool.src.Common;

namespace AssistTool.src.Command
{
    class InputChecker
    {
        public static bool DNSCheck(string value)
        {
            bool retVal = false;
            if (value != "")
            {
                try
                {
                    var result = System.Uri.CheckHostName(value);
                    switch (result)
                    {
                        case UriHostNameType.Dns:
                            // Only the lookup's success matters: the addresses are discarded, and
                            // a failed lookup throws into the catch.
                            System.Net.Dns.GetHostAddresses(value);
                            break;
                        case UriHostNameType.IPv4:
                        case UriHostNameType.IPv6:
                            break;
                        default:
                            // Basic and Unknown host types, which include null input, are rejected
                            // through the catch.
                            throw new FormatException();
                    }
                    retVal = true;
                }
                catch (Exception ex)
                {
                    Logger.Error("DNSCheck Exception. msg:" + ex.Message);
                }
            }
            return retVal;
        }
    }
}
