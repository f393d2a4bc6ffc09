// Starts the app once for all tests, as stubs/AndroidHost does (HostSetup), with the stand-in servers
// in-process on free ports, the app's files folder in a new temporary home, and azurite on 127.0.0.1:10000
// (started by tests/run.sh).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Ralsalio.AndroidHost;
using Ralsalio.Server;
using Xamarin.Forms;
using Xunit;

namespace Ralsalio.Tests
{
    /// <summary>
    /// Ties the "App" collection name to AppFixture: xUnit creates one fixture for every class in
    /// the collection and disposes it after the last test.
    /// </summary>
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }

    public sealed class AppFixture : IDisposable
    {
        public WebApplication Server { get; }

        /// <summary>
        /// The server's State singleton, taken from its DI container, so tests read and change the
        /// same object the server's handlers use.
        /// </summary>
        public State State { get; }

        public string Home { get; }

        /// <summary>The pages that came on screen, in order.</summary>
        public List<Page> Appeared { get; } = new List<Page>();

        public AppFixture()
        {
            // Each run gets a new temporary home. HOME is set to it before the app starts, so the
            // app's files folder lands there and not in the real home.
            Home = Directory.CreateTempSubdirectory("ralsalio-home-").FullName;
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("RALSALIO_FCM_FOLDER", Path.Combine(Home, "fcm"));

            // Three free ports: HTTP and HTTPS for the server, and a third used only for the login
            // redirect URI.
            int http = FreePort(), https = FreePort(), redirect = FreePort();
            Server = ServerHost.Build($"--httpPort={http}", $"--httpsPort={https}",
                "--certFile=" + Environment.GetEnvironmentVariable("RALSALIO_SERVER_CERT"),
                "--keyFile=" + Environment.GetEnvironmentVariable("RALSALIO_SERVER_KEY"));
            Server.Start();
            State = Server.Services.GetRequiredService<State>();

            // The B2C authority URLs point at the server's HTTPS port; the sign-in and
            // password-reset flows differ only in their last path segment.
            var authority = $"https://127.0.0.1:{https}/tfp/ralsalio.test/";
            // These variables are set before HostSetup.Start, so the app finds them when it
            // starts.
            Environment.SetEnvironmentVariable("RALSALIO_APPLICATION_URL", $"http://127.0.0.1:{http}");
            Environment.SetEnvironmentVariable("RALSALIO_AUTHORITY", authority + "B2C_1_WithApple");
            Environment.SetEnvironmentVariable("RALSALIO_AUTHORITY_PASSWORD_RESET", authority + "B2C_1_Password_Reset");
            Environment.SetEnvironmentVariable("RALSALIO_REDIRECT_URI", $"http://localhost:{redirect}");

            // Records every page that comes on screen. The lock guards the list, because pages are
            // added from the app's side while tests may read it.
            HostSetup.Start(page =>
            {
                lock (Appeared)
                    Appeared.Add(page);
            });
        }

        /// <summary>
        /// Binding to port 0 lets the operating system choose a free port; the listener is stopped
        /// right away so the server can bind to that port.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Blocks until the server has stopped.
            Server.StopAsync().GetAwaiter().GetResult();
        }
    }
}
