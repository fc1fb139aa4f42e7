// Stand-in for the update server that the program names (api.updates.example, down.updates.example).
// It listens on 127.0.0.1 only; the program reaches it through https_proxy=http://127.0.0.1:PORT, which
// tunnels each CONNECT to the server's https port. The server's certificate (UpdateServer.cer beside the
// program, made on the first start) has to be trusted by the machine that runs the program.
// POST /api/app/VersionCheck answers the version info that data/apps.json holds for the app id;
// a GET of any other path answers the file at that path under data/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;

public static class UpdateServer
{
    public static readonly X509Certificate2 Certificate = LoadCertificate(Path.Combine(AppContext.BaseDirectory, "UpdateServer"));

    public static void Main(string[] args)
    {
        Start(int.Parse(args[0]), Path.Combine(AppContext.BaseDirectory, "data")).WaitForShutdown();
    }

    public static WebApplication Start(int port, string dataFolder)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, 0, listen => listen.UseHttps(Certificate)));
        var app = builder.Build();
        app.MapPost("/api/app/VersionCheck", async (HttpRequest request) =>
        {
            var body = await request.ReadFromJsonAsync<Dictionary<string, string>>();
            var apps = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(Path.Combine(dataFolder, "apps.json")));
            return apps.TryGetValue(body["appid"], out var versionInfo)
                ? Results.Json(new { code = 200, message = "ok", data = versionInfo })
                : Results.Json(new { code = 404, message = "unknown app id" });
        });
        app.MapGet("/{**path}", (string path) =>
        {
            string file = Path.Combine(dataFolder, path ?? "");
            return File.Exists(file) ? Results.File(file, "application/octet-stream") : Results.NotFound();
        });
        app.Start();
        var tunnel = new TcpListener(IPAddress.Loopback, port);
        tunnel.Start();
        app.Lifetime.ApplicationStopping.Register(tunnel.Stop);
        _ = Tunnel(tunnel, new Uri(app.Urls.First()).Port);
        return app;
    }

    /// <summary>
    /// Answers each CONNECT request and then passes its bytes both ways to the https port.
    /// </summary>
    private static async Task Tunnel(TcpListener tunnel, int httpsPort)
    {
        while (true)
        {
            var client = await tunnel.AcceptTcpClientAsync();
            _ = Task.Run(async () =>
            {
                using (client)
                using (var server = new TcpClient())
                {
                    var clientStream = client.GetStream();
                    var head = new StringBuilder();
                    while (!head.ToString().EndsWith("\r\n\r\n"))
                    {
                        int next = clientStream.ReadByte();
                        if (next < 0) return;
                        head.Append((char)next);
                    }
                    await server.ConnectAsync(IPAddress.Loopback, httpsPort);
                    await clientStream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                    var serverStream = server.GetStream();
                    await Task.WhenAny(clientStream.CopyToAsync(serverStream), serverStream.CopyToAsync(clientStream));
                }
            });
        }
    }

    /// <summary>
    /// Loads the server's certificate for both host names, or makes it (.pfx with its key, .cer to trust) on the first start.
    /// </summary>
    private static X509Certificate2 LoadCertificate(string path)
    {
        if (!File.Exists(path + ".pfx"))
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=updates.example", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("api.updates.example");
            names.AddDnsName("down.updates.example");
            request.CertificateExtensions.Add(names.Build());
            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(5));
            File.WriteAllBytes(path + ".pfx", certificate.Export(X509ContentType.Pfx));
            File.WriteAllBytes(path + ".cer", certificate.Export(X509ContentType.Cert));
        }
        return X509CertificateLoader.LoadPkcs12FromFile(path + ".pfx", null);
    }
}
