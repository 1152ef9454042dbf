// Stand-in for the test server that AssistTool signs in to, which can't be had here. It listens
// on http://localhost:18080/ (the addresses in Properties/Resources.resx), hands out a sign word
// and a session cookie, checks the request's signature against its certificate, and then really
// reaches each port at the address the request came from.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;

// AssistTool appends this suffix to the sign word before it signs it.
const string SignSuffix = "XDCAMair";
var signWords = new ConcurrentDictionary<string, string>();

var listener = new HttpListener();
listener.Prefixes.Add("http://localhost:18080/");
listener.Start();
while (true)
{
    var context = await listener.GetContextAsync();
    _ = Task.Run(() => Handle(context));
}

async Task Handle(HttpListenerContext context)
{
    var request = context.Request;
    try
    {
        if (request.HttpMethod == "GET" && request.Url.AbsolutePath == "/portcheck/auth")
        {
            var session = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            var signWord = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            signWords[session] = signWord;
            context.Response.AddHeader("Set-Cookie", "session=" + session);
            await Answer(context, 200, signWord);
        }
        else if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/portcheck/check")
        {
            var check = (await JsonDocument.ParseAsync(request.InputStream)).RootElement;
            var cookie = request.Headers["Cookie"] ?? "";
            var session = cookie.StartsWith("session=") ? cookie.Substring("session=".Length) : "";
            if (!signWords.TryRemove(session, out var signWord) || !Verify(check, signWord))
            {
                await Answer(context, 403, "");
                return;
            }
            await Answer(context, 200, await Check(check, request.RemoteEndPoint.Address));
        }
        else
        {
            await Answer(context, 404, "");
        }
    }
    catch (Exception ex)
    {
        Console.Error.WriteLine(ex);
        await Answer(context, 500, "");
    }
}

static bool Verify(JsonElement check, string signWord)
{
    try
    {
        using var certificate = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(check.GetProperty("certificate").GetString()));
        using var key = certificate.GetRSAPublicKey();
        var sign = Convert.FromHexString(check.GetProperty("sign").GetString());
        return key != null && key.VerifyData(Encoding.UTF8.GetBytes(signWord + SignSuffix), sign, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    }
    catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
    {
        return false;
    }
}

static async Task<string> Check(JsonElement check, IPAddress remote)
{
    IPAddress[] addresses;
    try
    {
        addresses = await Dns.GetHostAddressesAsync(check.GetProperty("hostname").GetString());
    }
    catch (SocketException)
    {
        return JsonSerializer.Serialize(new { message = "dns lookup error", results = new object[0] });
    }
    if (!addresses.Contains(remote))
    {
        return JsonSerializer.Serialize(new { message = "host ip addresses does not include remote ip : " + remote, results = new object[0] });
    }

    var isUDP = check.GetProperty("protocol").GetString() == "UDP";
    var results = await Task.WhenAll(check.GetProperty("ports").EnumerateArray().Select(async p =>
    {
        var port = p.GetProperty("port").GetInt32();
        var reached = isUDP ? await ReachUdp(remote, port, p.GetProperty("data").GetString()) : await ReachTcp(remote, port);
        return new { port, status = reached ? "success" : "failure" };
    }));
    return JsonSerializer.Serialize(new { message = "", results });
}

static async Task<bool> ReachTcp(IPAddress address, int port)
{
    // OpenVPN listens again about a second after each connection closes, so a refused connect is
    // tried again for two seconds.
    for (var tries = 0; ; tries++)
    {
        using var client = new TcpClient(address.AddressFamily);
        try
        {
            await client.ConnectAsync(address, port).WaitAsync(TimeSpan.FromSeconds(3));
            // Held a moment, so the listener has logged the connection before the answer: OpenVPN
            // accepts and logs it up to about half a second after the connect.
            await Task.Delay(1500);
            return true;
        }
        catch (SocketException) when (tries < 10)
        {
            await Task.Delay(200);
        }
        catch (Exception ex) when (ex is SocketException || ex is TimeoutException)
        {
            return false;
        }
    }
}

static async Task<bool> ReachUdp(IPAddress address, int port, string data)
{
    using var client = new UdpClient(address.AddressFamily);
    var token = Encoding.UTF8.GetBytes(data);
    try
    {
        await client.SendAsync(token, token.Length, new IPEndPoint(address, port));
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(1));
        while (true)
        {
            var received = await client.ReceiveAsync(timeout.Token);
            if (received.Buffer.AsSpan().SequenceEqual(token))
            {
                return true;
            }
        }
    }
    catch (Exception ex) when (ex is SocketException || ex is OperationCanceledException)
    {
        return false;
    }
}

static async Task Answer(HttpListenerContext context, int status, string body)
{
    var bytes = Encoding.UTF8.GetBytes(body);
    context.Response.StatusCode = status;
    await context.Response.OutputStream.WriteAsync(bytes);
    context.Response.Close();
}
