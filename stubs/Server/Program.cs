// Stand-in servers for the app on this machine (no Azure here): the app's backend (Azure Mobile
// App: /.auth/login/aad, /api/..., push installations), its chat hub (SignalR 2 wire protocol) and
// the sign-in service (Azure AD B2C), all in memory, writing one line per request it answers to stdout.
// See README.md.
using System.Security.Cryptography.X509Certificates;

namespace Ralsalio.Server;

public static class ServerHost
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>
    /// Builds the servers. Settings (arguments --name=value or environment variables):
    /// httpPort / RALSALIO_SERVER_HTTP_PORT (backend and chat hub, default 5080),
    /// httpsPort / RALSALIO_SERVER_HTTPS_PORT (sign-in service, default 5443),
    /// certFile / RALSALIO_SERVER_CERT and keyFile / RALSALIO_SERVER_KEY (PEM files for https),
    /// fcmFolder / RALSALIO_FCM_FOLDER (where FCM holds the pushes for each device token, default .run/fcm).
    /// </summary>
    public static WebApplication Build(params string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.ClearProviders();
        string Setting(string name, string env, string fallback) =>
            builder.Configuration[name] ?? Environment.GetEnvironmentVariable(env) ?? fallback;
        int httpPort = int.Parse(Setting("httpPort", "RALSALIO_SERVER_HTTP_PORT", "5080"));
        int httpsPort = int.Parse(Setting("httpsPort", "RALSALIO_SERVER_HTTPS_PORT", "5443"));
        string certFile = Setting("certFile", "RALSALIO_SERVER_CERT", null);
        string keyFile = Setting("keyFile", "RALSALIO_SERVER_KEY", null);
        builder.WebHost.ConfigureKestrel(k =>
        {
            k.Listen(System.Net.IPAddress.Loopback, httpPort);
            if (certFile != null)
                k.Listen(System.Net.IPAddress.Loopback, httpsPort, o =>
                    o.UseHttps(X509Certificate2.CreateFromPemFile(certFile, keyFile)));
        });

        var state = new State { FcmFolder = Setting("fcmFolder", "RALSALIO_FCM_FOLDER", Path.Combine(".run", "fcm")) };
        builder.Services.AddSingleton(state);
        var app = builder.Build();
        app.Use(async (c, next) =>
        {
            await next(c);
            Console.WriteLine($"{c.Request.Method} {c.Request.Path} {c.Response.StatusCode}");
        });
        SignInService.Map(app, state);
        Backend.Map(app, state);
        ChatHub.Map(app, state);
        return app;
    }
}
