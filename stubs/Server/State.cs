// Shared in-memory state of the stand-in servers (see Program.cs).
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace Ralsalio.Server;

public class State
{
    /// <summary>Backend session token (X-ZUMO-AUTH) -> backend user id.</summary>
    public ConcurrentDictionary<string, string> Sessions { get; } = new();

    /// <summary>Id tokens the sign-in service issued -> their claims.</summary>
    public ConcurrentDictionary<string, JsonObject> IdTokens { get; } = new();

    /// <summary>Backend user id -> the claims of the identity that signed in to the backend as that user.</summary>
    public ConcurrentDictionary<string, JsonObject> Identities { get; } = new();

    /// <summary>Backend user id -> that person's profile, as the app sent it (names match case-insensitively).</summary>
    public ConcurrentDictionary<string, JsonObject> Profiles { get; } = new();

    /// <summary>Backend user id -> that person's last uploaded position.</summary>
    public ConcurrentDictionary<string, (double Latitude, double Longitude)> Locations { get; } = new();

    /// <summary>Blocks (Profile/BlockUser) and reports (Profile/ReportUser): who filed them, about whom, when.</summary>
    public ConcurrentQueue<(string ReporterUserId, string UserId, DateTime When)> Blocks { get; } = new();
    public ConcurrentQueue<(string ReporterUserId, string UserId, DateTime When)> Reports { get; } = new();

    /// <summary>Push installation id -> the registration (installationId, platform, pushChannel, userId).</summary>
    public ConcurrentDictionary<string, JsonObject> Installations { get; } = new();

    /// <summary>The FCM stand-in's folder: a folder per device token holds the pushes FCM has not yet handed to that phone.</summary>
    public string FcmFolder { get; init; }

    /// <summary>Backend user id -> when that person last cleared their notifications (Notify/Clear).</summary>
    public ConcurrentDictionary<string, DateTime> NotificationsCleared { get; } = new();

    /// <summary>The backend user id of a request's X-ZUMO-AUTH token, or null when it carries none that is valid.</summary>
    public string UserIdOf(HttpRequest request) =>
        request.Headers.TryGetValue("X-ZUMO-AUTH", out var token) && Sessions.TryGetValue(token.ToString(), out var userId)
            ? userId : null;
}
