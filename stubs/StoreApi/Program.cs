// Stand-in of the store's web API: the host. Runs alone (`dotnet run --project stubs/StoreApi`, port from
// --port N, STORE_PORT or 5057) or in-process (StoreServer.Start), bound to 127.0.0.1, state fresh from seed.json.
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace StoreApi;

public sealed class StoreServer : IDisposable
{
    readonly WebApplication app;
    readonly Store store;

    public string BaseUrl { get; }

    StoreServer(WebApplication app, string baseUrl, Store store) { this.app = app; BaseUrl = baseUrl; this.store = store; }

    /// <summary>Test hook: the notification tokens the app saved (Notification/SaveToken): device id, user and token.</summary>
    public List<(string DeviceId, string UserId, string DeviceToken)> SavedTokens()
    {
        lock (store) return store.DeviceTokens.Select(t => (t.Key, t.Value.UserId, t.Value.DeviceToken)).ToList();
    }

    /// <summary>A store on the port (0: a free one); seed, where a test gives it, changes the seed first (e.g. a shorter token lifetime).</summary>
    public static StoreServer Start(int port = 0, Action<JsonNode> seed = null) => Start(port, null, seed);

    static StoreServer Start(int port, Action<string> log, Action<JsonNode> seed)
    {
        var dir = Path.GetDirectoryName(typeof(StoreServer).Assembly.Location);
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = dir, Args = Array.Empty<string>() });
        builder.Logging.ClearProviders();
        if (log != null) builder.Logging.AddSimpleConsole().SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
        builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(2));
        var app = builder.Build();
        var store = new Store(Path.Combine(dir, "seed.json"), seed);
        if (log != null) store.Log = log;
        string baseUrl = null;
        Func<string> baseOf = () => baseUrl;

        // A bearer token, where the client sends one, must be ours and unexpired.
        app.Use(async (ctx, next) =>
        {
            var auth = ctx.Request.Headers.Authorization.ToString();
            if (ctx.Request.Path.StartsWithSegments("/api") && auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                string user;
                lock (store) user = store.TokenUser(auth.Substring(7).Trim());
                if (user == null) { ctx.Response.StatusCode = 401; return; }
                ctx.Items["user"] = user;
            }
            await next();
        });
        Api.Map(app, store, baseOf);
        Outside.Map(app, store, baseOf);

        app.StartAsync().GetAwaiter().GetResult();
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        baseUrl = $"http://127.0.0.1:{new Uri(address).Port}/";
        return new StoreServer(app, baseUrl, store);
    }

    public void Dispose()
    {
        app.StopAsync().GetAwaiter().GetResult();
        ((IDisposable)app).Dispose();
    }

    public static void Main(string[] args)
    {
        int i = Array.IndexOf(args, "--port");
        int port = i >= 0 && i + 1 < args.Length ? int.Parse(args[i + 1])
            : int.TryParse(Environment.GetEnvironmentVariable("STORE_PORT"), out var p) ? p : 5057;
        using var server = Start(port, Console.WriteLine, null);
        Console.WriteLine($"StoreApi listening on {server.BaseUrl} (web API {server.BaseUrl}api/); Ctrl+C stops it.");
        server.app.WaitForShutdown();
    }
}

// One request as the handlers read it: route values, query string and the JSON body
// (a positional array, or an object).
class Req
{
    public HttpContext Ctx;
    public JsonElement Body;

    public string R(string key) => Ctx.Request.RouteValues[key]?.ToString();
    public string Q(string key) => Ctx.Request.Query[key].ToString();
    public int Count => Body.ValueKind == JsonValueKind.Array ? Body.GetArrayLength() : 0;

    public string A(int i)
    {
        if (i >= Count) return null;
        var e = Body[i];
        return e.ValueKind == JsonValueKind.String ? e.GetString() : e.ValueKind == JsonValueKind.Null ? null : e.GetRawText();
    }

    public string P(string name)
    {
        if (Body.ValueKind != JsonValueKind.Object) return null;
        foreach (var p in Body.EnumerateObject())
            if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                return p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.ValueKind == JsonValueKind.Null ? null : p.Value.GetRawText();
        return null;
    }

    public string TokenUser => Ctx.Items["user"] as string;

    public static IResult Json(object value, int status = 200) => Results.Json(value, Store.Json, statusCode: status);
    public static IResult Fail(int status, string message) => Results.Json(message, Store.Json, statusCode: status);
    public static IResult Ok() => Results.Json("OK", Store.Json);
}
