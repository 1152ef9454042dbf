// Setup helper for this machine, not part of AssistTool: installs a PKCS#12 client certificate
// with its private key into Mono's LocalMachine "My" store, replacing any with the same subject.
// Mono's store finds a certificate's key in the machine key container named by the hex of its
// hash. Usage: mono InstallCertificate.exe FILE.pfx PASSWORD
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

class InstallCertificate
{
    static void Main(string[] args)
    {
        var certificate = new X509Certificate2(args[0], args[1], X509KeyStorageFlags.Exportable);
        var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
        store.Open(OpenFlags.ReadWrite);
        store.RemoveRange(store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, certificate.Subject, false));
        store.Add(certificate);
        store.Close();

        var container = new CspParameters
        {
            KeyContainerName = Mono.Security.Cryptography.CryptoConvert.ToHex(new Mono.Security.X509.X509Certificate(certificate.RawData).Hash),
            Flags = CspProviderFlags.UseMachineKeyStore
        };
        using (var key = new RSACryptoServiceProvider(container))
        {
            // Setting PersistKeyInCsp saves the key the container holds then, so it comes last.
            key.ImportParameters(((RSA)certificate.PrivateKey).ExportParameters(true));
            key.PersistKeyInCsp = true;
        }
    }
}
