// Stand-in for the app's chat hub (an ASP.NET SignalR 2 hub named "ChatHub" on the backend): the
// SignalR 2 wire protocol that Microsoft.AspNet.SignalR.Client 2.4.2 speaks over server-sent events.
// A connection belongs to the backend user of its X-ZUMO-AUTH session token.
// Client -> hub: Send(toUserId, message, imageName) answers whether it reached a live connection of
// the recipient, and when it reached none the backend pushes it to the recipient's devices (message:
// the text, or "Media" for a photo, as the app stores it; senderUserId); hub -> client:
// ReceiveMessage(fromUserId, message, imageName).
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using Microsoft.AspNetCore.WebUtilities;

namespace Ralsalio.Server;

public static class ChatHub
{
    const string Hub = "ChatHub";
    static readonly JsonSerializerOptions AsDeclared = new();

    class Connection
    {
        public string UserId;
        public int MessageId;
        public readonly Channel<string> Frames = Channel.CreateUnbounded<string>();
        /// <summary>Ends the open connect/reconnect stream; null while none is open (not live).</summary>
        public CancellationTokenSource Stream;
    }

    public static void Map(WebApplication app, State state)
    {
        var connections = new ConcurrentDictionary<string, Connection>(); // by connection token
        Connection Find(HttpContext c) =>
            connections.TryGetValue(c.Request.Query["connectionToken"].ToString(), out var conn)
            && conn.UserId == state.UserIdOf(c.Request) ? conn : null;

        app.MapGet("/signalr/negotiate", (HttpContext c) =>
        {
            string userId = state.UserIdOf(c.Request);
            if (userId == null)
                return Results.Unauthorized();
            string token = Guid.NewGuid().ToString("N");
            connections[token] = new Connection { UserId = userId };
            return Results.Json(new
            {
                Url = "/signalr", ConnectionToken = token, ConnectionId = token, KeepAliveTimeout = 20.0,
                DisconnectTimeout = 30.0, ConnectionTimeout = 110.0, TransportConnectTimeout = 5.0, TryWebSockets = false,
                ProtocolVersion = c.Request.Query["clientProtocol"].ToString(), LongPollDelay = 0.0
            }, AsDeclared);
        });
        app.MapGet("/signalr/connect", c => Stream(c, Find(c), true));
        app.MapGet("/signalr/reconnect", c => Stream(c, Find(c), false));
        app.MapGet("/signalr/start", (HttpContext c) =>
            Find(c) == null ? Results.StatusCode(403) : Results.Json(new { Response = "started" }, AsDeclared));
        app.MapPost("/signalr/abort", (HttpContext c) =>
        {
            if (Find(c) == null || !connections.TryRemove(c.Request.Query["connectionToken"].ToString(), out var conn))
                return Results.StatusCode(403);
            conn.Stream?.Cancel();
            return Results.Ok();
        });

        // The client posts "data=<invocation>" form-encoded without a Content-Type: read the raw body.
        app.MapPost("/signalr/send", async (HttpContext c) =>
        {
            var from = Find(c);
            if (from == null)
                return Results.StatusCode(403);
            string body = await new StreamReader(c.Request.Body).ReadToEndAsync();
            var call = JsonNode.Parse(QueryHelpers.ParseQuery(body)["data"].ToString());
            string id = call["I"]?.ToString(), hub = call["H"]?.ToString(), method = call["M"]?.ToString();
            var args = call["A"]?.AsArray();
            if (!Hub.Equals(hub, StringComparison.OrdinalIgnoreCase) || !"Send".Equals(method, StringComparison.OrdinalIgnoreCase)
                || args?.Count != 3)
                return Results.Json(new { I = id, E = $"'{method}' method with {args?.Count ?? 0} argument(s) could not be resolved on hub '{hub}'." }, AsDeclared);

            bool delivered = false;
            foreach (var to in connections.Values.Where(x => x.UserId == args[0]?.ToString() && x.Stream != null))
            {
                var frame = new JsonObject
                {
                    ["C"] = Interlocked.Increment(ref to.MessageId).ToString(),
                    ["M"] = new JsonArray(new JsonObject
                    {
                        ["H"] = Hub, ["M"] = "ReceiveMessage",
                        ["A"] = new JsonArray(from.UserId, args[1]?.DeepClone(), args[2]?.DeepClone())
                    })
                };
                delivered |= to.Frames.Writer.TryWrite(frame.ToJsonString());
            }
            if (!delivered)
                Backend.Push(state, args[0]?.ToString(), new Dictionary<string, string>
                {
                    ["message"] = string.IsNullOrEmpty(args[2]?.ToString()) ? args[1]?.ToString() : "Media",
                    ["senderUserId"] = from.UserId
                });
            return Results.Json(new { I = id, R = delivered }, AsDeclared);
        });
    }

    /// <summary>
    /// One server-sent-events stream of a connection: the init frame (connect) or "{}" (reconnect), then
    /// each frame for it and "{}" every 10 s, until the client leaves or aborts, a newer stream opens or
    /// the server stops.
    /// </summary>
    static async Task Stream(HttpContext c, Connection conn, bool connect)
    {
        if (conn == null)
        {
            c.Response.StatusCode = 403;
            return;
        }
        var stream = CancellationTokenSource.CreateLinkedTokenSource(c.RequestAborted,
            c.RequestServices.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping);
        Interlocked.Exchange(ref conn.Stream, stream)?.Cancel();
        c.Response.ContentType = "text/event-stream";
        try
        {
            // The client counts a reconnect as done at the first data, so a reconnect starts with a keep-alive.
            await Write(c, connect ? "{\"C\":\"" + Interlocked.Increment(ref conn.MessageId) + "\",\"S\":1,\"M\":[]}" : "{}");
            while (true)
            {
                using var keepAlive = CancellationTokenSource.CreateLinkedTokenSource(stream.Token);
                keepAlive.CancelAfter(TimeSpan.FromSeconds(10));
                string frame;
                try
                {
                    frame = await conn.Frames.Reader.ReadAsync(keepAlive.Token);
                }
                catch (OperationCanceledException) when (!stream.IsCancellationRequested)
                {
                    frame = "{}";
                }
                await Write(c, frame);
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            Interlocked.CompareExchange(ref conn.Stream, null, stream);
        }
    }

    static async Task Write(HttpContext c, string frame)
    {
        await c.Response.WriteAsync("data: " + frame + "\n\n");
        await c.Response.Body.FlushAsync();
    }
}
