// Stand-in for the licence server (a sign-in/billing service that cannot be had here) and for
// the update feed: it is not the real server. It listens on 127.0.0.1 and refuses every licence
// request: each key is invalid, no trial can be ended, no computer disconnected. It records what
// it was asked. Given a latest.json, it serves it as the update feed at /downloads/latest.json.
//
//   dotnet run --project stubs/LicenseServer -- [PORT] [LATEST.json]      (default 5089)
//   BRABEVO_LICENSE_SERVER=http://127.0.0.1:5089 dotnet run --project stubs/RevitHost -- ...
//   BRABEVO_UPDATE_FEED=http://127.0.0.1:5089/downloads/latest.json
using System.Net;
using System.Text;
using System.Text.Json;

namespace LicenseServerStandIn;

public sealed class RefusingLicenseServer : IDisposable
{
    private readonly HttpListener _listener = new();

    /// <summary>Each request's path and body, in order.</summary>
    public List<(string path, string body)> Requests { get; } = new();

    public string Url { get; }

    private readonly string _latestJson;

    public RefusingLicenseServer(int port, string latestJson = null)
    {
        _latestJson = latestJson;
        Url = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        _ = Task.Run(Loop);
    }

    private async Task Loop()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            string body = await new StreamReader(ctx.Request.InputStream).ReadToEndAsync();
            string path = ctx.Request.Url.AbsolutePath;
            lock (Requests) Requests.Add((path, body));
            object answer = path switch
            {
                "/v1/license/check" => new { status = "invalid_key", message = "Chave de licença não encontrada (servidor de teste)." },
                "/v1/trial/end" => new { ok = false, message = "Servidor de teste: nenhum teste é encerrado." },
                "/v1/device/disconnect" => new { ok = false, message = "Servidor de teste: nenhum computador é desconectado." },
                _ => null,
            };
            string text = path == "/downloads/latest.json" && _latestJson != null ? _latestJson
                : answer == null ? null : JsonSerializer.Serialize(answer);
            ctx.Response.StatusCode = text == null ? 404 : 200;
            ctx.Response.ContentType = "application/json";
            var bytes = Encoding.UTF8.GetBytes(text ?? JsonSerializer.Serialize(new { error = "not found" }));
            await ctx.Response.OutputStream.WriteAsync(bytes);
            ctx.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();

    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 5089;
        using var server = new RefusingLicenseServer(port, args.Length > 1 ? File.ReadAllText(args[1]) : null);
        Console.WriteLine($"Licence server stand-in on {server.Url} (refuses everything). Ctrl+C to stop.");
        Thread.Sleep(Timeout.Infinite);
    }
}
