// Stand-in for the update server that the program names (api.updates.example, down.updates.example).
// It listens on 127.0.0.1 only; the program reaches it through http_proxy=http://127.0.0.1:PORT.
// POST /api/app/VersionCheck answers the version info that data/apps.json holds for the app id;
// a GET of any other path answers the file at that path under data/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;

public static class UpdateServer
{
    public static void Main(string[] args)
    {
        Start(int.Parse(args[0]), Path.Combine(AppContext.BaseDirectory, "data")).WaitForShutdown();
    }

    public static WebApplication Start(int port, string dataFolder)
    {
        var app = WebApplication.Create();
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
        app.Urls.Add($"http://127.0.0.1:{port}");
        app.Start();
        return app;
    }
}
