using AssistTool.src.Command;
using System.Net;

namespace AssistTool.src.Common
{
    class ValueConverter
    {
        /// <summary>
        /// Maps an HTTP status to a result. Only OK counts as success, and every unlisted code is
        /// treated as server not found.
        /// </summary>
        public static PortCheckResult HttpStatusCodeToPortCheckResult(HttpStatusCode code)
        {
            var status = PortCheckResult.SUCCESS;
            switch (code)
            {
                case HttpStatusCode.Forbidden:  // 403
                    status = PortCheckResult.ERR_AUTHENTICATION;
                    break;
                case HttpStatusCode.NotFound: // 404
                    status = PortCheckResult.ERR_SERVER_NOT_FOUND;
                    break;
                case HttpStatusCode.OK:
                    break;
                default:
                    // HttpStatusCode has no named member for 429 in .NET Framework, while Mono
                    // names it, so the number itself is compared.
                    if ((int)code == 429) // not defined in dotnet 4.5
                    {
                        status = PortCheckResult.ERR_SERVER_ACCESS_LIMIT;
                    }
                    else
                    {
                        status = PortCheckResult.ERR_SERVER_NOT_FOUND;
                    }
                    break;
            }
            return status;
        }
    }
}
