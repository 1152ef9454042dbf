/*
 * Builds the HTTP settings the check request needs: the client certificate, a signature over text
 * issued by the server, and the cookies from that exchange. CreateSettings first exports the
 * certificate found by subject name in the local machine's personal store. It then GETs the auth
 * URL, signs the returned text with the same certificate's private key and stores the hex
 * signature. Everything is written into one HttpSettings that is attached to the ConfigurationInfo
 * only when both steps succeed. Failures come back as PortCheckResult codes, and certificate
 * problems are reported as ERR_CERTIFICATE.
 */
using AssistTool.src.Common;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace AssistTool.src.Command
{
    /// <summary>
    /// Output of CreateSettings. CookieValue holds raw Set-Cookie values that HttpConnecter replays
    /// as Cookie headers.
    /// </summary>
    public class HttpSettings
    {
        public CertificateInfo Certificate { get; set; }
        public List<string> CookieValue { get; set; }
    }

    /// <summary>
    /// Both strings start empty; a value still empty after the certificate loops is how the helpers
    /// detect failure.
    /// </summary>
    public class CertificateInfo
    {
        public string PEMString;
        public string SignString;
    }

    public class HttpSettingsCreator
    {
        /// <summary>
        /// The order matters: the certificate is exported before signing, and either failure
        /// returns its code at once, leaving info.HttpSetting unchanged.
        /// </summary>
        public PortCheckResult CreateSettings(ref ConfigurationInfo info)
        {
            var retSettings = new HttpSettings() 
                              { 
                                Certificate = new CertificateInfo() { PEMString = "", SignString = "" }, 
                                CookieValue = new List<string>() 
                              };

            Logger.Debug("GetCertificateString start.");
            // Both steps look up the certificate by the same subject name, so the exported
            // certificate and the signing key come from matching searches.
            var certResult = GetCertificateString(ref retSettings, Properties.Resources.CertificateSubjectName);
            if (certResult != PortCheckResult.SUCCESS)
            {
                Logger.Error("GetCertificateString failed.");
                return certResult;
            }

            Logger.Debug("GetSignString start.");
            certResult = GetSignString(ref retSettings, Properties.Resources.CertificateSubjectName, info);
            if(certResult != PortCheckResult.SUCCESS)
            {
                Logger.Error("GetSignString failed.");
                return certResult;
            }

            // Assigned only after both steps succeed, so a partial result is never attached.
            info.HttpSetting = retSettings;
            return PortCheckResult.SUCCESS;
        }

        /// <summary>
        /// Searches LocalMachine\My for certificates matching subjectName and skips any outside
        /// their validity window. It stores the Base64 of the DER export in PEMString; when several
        /// valid certificates match, the last one in the collection overwrites the others.
        /// </summary>
        private PortCheckResult GetCertificateString(ref HttpSettings settings, string subjectName)
        {
            X509Store store = null;
            try
            {
                store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                // OpenExistingOnly makes a missing store throw, and the catch maps that to
                // ERR_CERTIFICATE.
                store.Open(OpenFlags.OpenExistingOnly);
                // The last argument, false, returns expired certificates too, so validity is
                // checked by hand below.
                var certificates = store.Certificates.Find(X509FindType.FindBySubjectName, subjectName, false);
                if (certificates.Count <= 0)
                {
                    Logger.Error("find Certificate. not available. FindBySubjectName:" + subjectName);
                    return PortCheckResult.ERR_CERTIFICATE;
                }

                foreach (var cert in certificates)
                {
                    if (certificates.Count > 1)
                    {
                        Logger.Warn("cert multiple found. this Issuer:" + cert.Issuer);
                    }

                    // Compared against local time; a certificate that is not yet valid or already
                    // expired is skipped.
                    if(cert.NotAfter < DateTime.Now || DateTime.Now < cert.NotBefore)
                    {
                        Logger.Warn("find expired certificate. expiration date:" + cert.NotBefore.ToString() + " to " + cert.NotAfter.ToString());
                        continue;   // If skip and find the next certificate. 
                    }
                    settings.Certificate.PEMString = Convert.ToBase64String(cert.Export(X509ContentType.Cert));
                }

                // Still empty means every match was skipped as out of date.
                if (settings.Certificate.PEMString == "")
                {
                    Logger.Error("export pem is empty.");
                    return PortCheckResult.ERR_CERTIFICATE;
                }

                return PortCheckResult.SUCCESS;
            }
            catch (Exception ex)
            {
                Logger.Error("create certificate Exception. message:" + ex.Message);
                return PortCheckResult.ERR_CERTIFICATE;
            }
            finally
            {
                // Closing the store in finally releases it on every return path, including the
                // early not-found one.
                if (store != null)
                { 
                    store.Close();
                }
            }
        }


        /// <summary>
        /// Fetches the challenge text and cookies first. Only on SUCCESS does it look up the
        /// certificate again, with the same filters as GetCertificateString, and sign the challenge
        /// with that certificate's private key.
        /// </summary>
        private PortCheckResult GetSignString(ref HttpSettings settings, string subjectName, ConfigurationInfo info)
        {
            var getSignWordTask = GetSignWord(info.AuthURL);
            var status = getSignWordTask.Result.Item1;
            var signWord = getSignWordTask.Result.Item2;
            // The cookies are stored before the status check, so they are kept even when the fetch
            // failed.
            settings.CookieValue = getSignWordTask.Result.Item3;

            if (status != PortCheckResult.SUCCESS)
            {
                return status;
            }

            X509Store store = null;
            try
            {
                // The signed bytes are the UTF-8 encoding of the response body plus the suffix
                // that GetSignWord appends.
                byte[] sendData = Encoding.UTF8.GetBytes(signWord);

                store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.OpenExistingOnly);
                var certificates = store.Certificates.Find(X509FindType.FindBySubjectName, subjectName, false);
                if (certificates.Count <= 0)
                {
                    Logger.Error("find Certificate. not available. FindBySubjectName:" + subjectName);
                    return PortCheckResult.ERR_CERTIFICATE;
                }

                foreach (var cert in certificates)
                {
                    if (certificates.Count > 1)
                    {
                        Logger.Warn("cert multiple found. this Issuer:" + cert.Issuer);
                    }

                    if (cert.NotAfter < DateTime.Now || DateTime.Now < cert.NotBefore)
                    {
                        Logger.Warn("find expired certificate. expiration date:" + cert.NotBefore.ToString() + " to " + cert.NotAfter.ToString());
                        continue;   // If skip and find the next certificate. 
                    }
                    // A private key that is not a CSP RSA key fails this cast, and the exception
                    // is reported as ERR_CERTIFICATE.
                    using (RSACryptoServiceProvider oldrsa = (RSACryptoServiceProvider)cert.PrivateKey)
                    {
                        // The key is reopened under provider type 24 because the CSP it was stored
                        // with may not support SHA-256 signatures. The container name, key number
                        // and machine-store flag point the new provider at the same key.
                        CspParameters cp = new CspParameters();
                        cp.ProviderType = 24; //PROV_RSA_AES
                        cp.KeyContainerName = oldrsa.CspKeyContainerInfo.KeyContainerName;
                        cp.KeyNumber = (int)oldrsa.CspKeyContainerInfo.KeyNumber;
                        if (oldrsa.CspKeyContainerInfo.MachineKeyStore)
                        {
                            cp.Flags = CspProviderFlags.UseMachineKeyStore;
                        }
                        // UseExistingKey makes the open fail if the container is not found, rather
                        // than creating a new key.
                        cp.Flags = cp.Flags | CspProviderFlags.UseExistingKey;

                        // A key with no container name (as Mono returns) can't be reopened,
                        // so it signs by itself.
                        using (var newrsa = string.IsNullOrEmpty(cp.KeyContainerName) ? oldrsa : new RSACryptoServiceProvider(cp))
                        {
                            // Sign with SHA256
                            var signedData = newrsa.SignData(sendData, "SHA256");
                            // BitConverter gives uppercase pairs joined by dashes, such as
                            // "0A-1B", which become "0A1B". A 2048-bit key would give 256
                            // signature bytes, or 512 hex characters.
                            settings.Certificate.SignString = BitConverter.ToString(signedData).Replace("-", string.Empty);
                        }
                    }
                }

                if(settings.Certificate.SignString  == "")
                {
                    Logger.Error("sign is empty.");
                    return PortCheckResult.ERR_CERTIFICATE;
                }

                // status is SUCCESS here, carried over from the challenge fetch.
                return status;
            }
            catch (Exception ex)
            {
                Logger.Error("create certificate Exception. message:" + ex.Message);
                return PortCheckResult.ERR_CERTIFICATE;
            }
            finally
            {
                if (store != null)
                {
                    store.Close();
                }
            }
        }

        /// <summary>
        /// Returns the status, the challenge text with a fixed suffix appended, and the Set-Cookie
        /// values. On a non-200 code, an empty body or an exception, the text and the cookie list
        /// stay empty.
        /// </summary>
        private async Task<Tuple<PortCheckResult, string, List<string>>> GetSignWord(string authURL)
        {
            string retText = "";
            var retStatus = PortCheckResult.SUCCESS;
            var retCookieList = new List<string>();

            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            using (var handler = new HttpClientHandler()
            {
                    UseCookies = false,
                    UseProxy = false
            })

            using (var client = new System.Net.Http.HttpClient(handler))
            {
                try
                {
                    // No request headers are set, so this GET carries no cookies or certificate.
                    using (var response = await client.GetAsync(authURL))
                    {
                        retStatus = ValueConverter.HttpStatusCodeToPortCheckResult(response.StatusCode);
                        if (retStatus == PortCheckResult.SUCCESS)
                        {
                            retText = await response.Content.ReadAsStringAsync();
                            if(retText == null || retText == "")
                            {
                                Logger.Debug("response body is empty.");
                                retStatus = PortCheckResult.ERR_SERVER_NOT_FOUND;
                            }
                            else
                            {
                                // The signature covers the body with this fixed suffix, not the
                                // body alone.
                                retText += "XDCAMair";

                                // GetValues throws when the response has no Set-Cookie header, and
                                // the catch then turns that into ERR_SERVER_NOT_FOUND.
                                var recieveCookie = response.Headers.GetValues("Set-Cookie");
                                foreach (string c in recieveCookie)
                                {
                                    retCookieList.Add(c);
                                }
                            }
                        }
                        else
                        {
                            Logger.Error("GET auth response error. code:" + response.StatusCode.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("GET /portcheck/auth Exception. message:" + ex.Message);
                    retStatus = PortCheckResult.ERR_SERVER_NOT_FOUND;
                }
            }
            return new Tuple<PortCheckResult, string, List<string>>(retStatus, retText, retCookieList);
        }
    }
}
