using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

namespace AssistTool.src.Common
{
    class ResponseData
    {
        public string message { get; set; } = "";
        public List<ReslutData> results { get; set; } = new List<ReslutData>();
    }

    class ReslutData
    {
        public int port { get; set; }
        public string status { get; set; }
    }

    class JsonUtility
    {
        /// <summary>
        /// Builds the check request: the host, the protocol, the certificate and signature from
        /// the sign-in, and each port with its token.
        /// </summary>
        public static string CreateJsonTextRequestData(ConfigurationInfo info, Dictionary<int, string> sendInfoList)
        {
            var request = new
            {
                hostname = info.HostName,
                protocol = info.CheckProtocol,
                certificate = info.HttpSetting.Certificate.PEMString,
                sign = info.HttpSetting.Certificate.SignString,
                ports = sendInfoList.Select(p => new { port = p.Key, data = p.Value }).ToList()
            };
            return new JavaScriptSerializer().Serialize(request);
        }

        /// <summary>
        /// Empty or unreadable text, such as an error page, gives an empty message and no results,
        /// and so does a message or results sent as null.
        /// </summary>
        public static ResponseData DeserializeJsonResponseData(string text)
        {
            try
            {
                var data = new JavaScriptSerializer().Deserialize<ResponseData>(text) ?? new ResponseData();
                return new ResponseData { message = data.message ?? "", results = data.results ?? new List<ReslutData>() };
            }
            catch (Exception ex)
            {
                Logger.Warn("response is not json. msg:" + ex.Message);
                return new ResponseData();
            }
        }
    }
}
