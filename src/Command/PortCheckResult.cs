namespace AssistTool.src.Command
{
    /// <summary>
    /// The outcome of each step of a port check. OutputControl prints the message for each error.
    /// </summary>
    public enum PortCheckResult
    {
        SUCCESS,
        ERR_AUTHENTICATION,
        ERR_CERTIFICATE,
        ERR_SERVER_ACCESS_LIMIT,
        ERR_SERVER_NOT_FOUND,
        ERR_TIMEOUT,
        ERR_DNS_RESOLUTION,
        ERR_NOT_FOUND_OPENVPN,
        ERR_INVALID_HOST_NAME,
        ERR_DIFF_CHECK_ADDRESS
    }
}
