// Stand-in for the app's backend (an Azure Mobile App with custom APIs and push installations), in
// memory: /.auth/login/aad takes an id token that the sign-in service issued and
// opens a session; every /api route and the push installations need its token in X-ZUMO-AUTH. Bodies
// are JSON as the app's Newtonsoft writes them (C# property names), matched case-insensitively.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Ralsalio.Server;

public static class Backend
{
    static readonly JsonNodeOptions CaseInsensitive = new() { PropertyNameCaseInsensitive = true };
    static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);
    static readonly IResult Null = Results.Content("null", "application/json");

    /// <summary>The filter the app posts to Profile/GetUsers (its Models/Setting.cs).</summary>
    record Setting(bool ShowVegans, bool ShowVegetarians, bool ShowGenderMale, bool ShowGenderFemale, bool ShowGenderOther,
        int MinAge, int MaxAge, bool ShowGayOrienatation, bool ShowStraightOrientation, bool ShowLesbianOrienatation,
        bool ShowBiOrientation, bool ShowOtherOrienation, int MinDistance, int MaxDistance, bool IsMetricSystemUsed);

    public static void Map(WebApplication app, State state)
    {
        async ValueTask<object> SignedIn(EndpointFilterInvocationContext c, EndpointFilterDelegate next) =>
            state.UserIdOf(c.HttpContext.Request) == null ? Results.Unauthorized() : await next(c);

        // The backend user id is stable for the signed-in identity (its oid).
        app.MapPost("/.auth/login/aad", async (HttpRequest r) =>
        {
            var body = await JsonNode.ParseAsync(r.Body, CaseInsensitive);
            if (!state.IdTokens.TryGetValue(body?["access_token"]?.ToString() ?? "", out var claims))
                return Results.Unauthorized();
            string userId = "sid:" + Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(claims["oid"].ToString())));
            string token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            state.Sessions[token] = userId;
            state.Identities[userId] = claims;
            return Results.Json(new { authenticationToken = token, user = new { userId } });
        });

        var api = app.MapGroup("/api").AddEndpointFilter(SignedIn);
        api.MapGet("/UserId", (HttpRequest r) => Results.Json(state.UserIdOf(r)));

        api.MapPost("/Profile/AddOrUpdateProfile", async (HttpRequest r) =>
        {
            if (await JsonNode.ParseAsync(r.Body, CaseInsensitive) is not JsonObject profile)
                return Results.BadRequest();
            string me = state.UserIdOf(r);
            profile["id"] = me;
            state.Profiles[me] = profile;
            return Results.Json(true);
        });

        api.MapGet("/Profile/GetProfile", (string profileId) =>
            state.Profiles.TryGetValue(profileId ?? "", out var profile) ? Results.Json(profile) : Null);

        // Everyone whose profile matches the filter and whose last position lies in the distance range
        // (km or miles as the filter says) from the query position, but not those the caller blocked;
        // nearest first, with the caller first of all.
        api.MapPost("/Profile/GetUsers", async (HttpRequest r, string longitude, string latitude, string showTestUsers) =>
        {
            var setting = await r.ReadFromJsonAsync<Setting>(Web);
            if (setting == null || Number(latitude) is not double lat || Number(longitude) is not double lon)
                return Results.BadRequest();
            string me = state.UserIdOf(r);
            double unit = setting.IsMetricSystemUsed ? 1000 : 1609.344;
            bool testUsers = bool.TryParse(showTestUsers, out bool show) && show;
            var blocked = state.Blocks.Where(b => b.ReporterUserId == me).Select(b => b.UserId).ToHashSet();
            var rows = from p in state.Profiles
                       let distance = state.Locations.TryGetValue(p.Key, out var at) ? Metres(lat, lon, at.Latitude, at.Longitude) : (double?)null
                       where p.Key == me || (distance >= setting.MinDistance * unit && distance <= setting.MaxDistance * unit
                           && !blocked.Contains(p.Key) && Matches(setting, p.Value) && (testUsers || !(p.Value["TestUser"] is JsonValue t && t.TryGetValue(out bool test) && test)))
                       orderby p.Key != me, distance
                       select new { userId = p.Key, distance, profile = p.Value };
            return Results.Json(rows.ToList(), Web);
        });

        api.MapPost("/Location/UserLocation", (HttpRequest r, string longitude, string latitude) =>
        {
            if (Number(latitude) is not double lat || Number(longitude) is not double lon)
                return Results.BadRequest();
            state.Locations[state.UserIdOf(r)] = (lat, lon);
            return Results.Json(true);
        });

        // Only a social network's profile data (gender, birthdate, picture claims) counts: an identity
        // without any, such as a B2C local account, has none.
        api.MapGet("/UserInfo/GetUserInfo", (HttpRequest r) =>
        {
            string me = state.UserIdOf(r);
            if (!state.Identities.TryGetValue(me, out var claims) || claims["gender"] == null && claims["birthdate"] == null && claims["picture"] == null)
                return Null;
            return Results.Json(new
            {
                Id = me, Name = claims["name"]?.ToString(), Email = claims["emails"]?[0]?.ToString(),
                Gender = claims["gender"]?.ToString(), Birthday = claims["birthdate"]?.ToString(), ImageUri = claims["picture"]?.ToString()
            });
        });

        api.MapGet("/Profile/BlockUser", (HttpRequest r, string userId) =>
        {
            state.Blocks.Enqueue((state.UserIdOf(r), userId, DateTime.UtcNow));
            return Results.Json(true);
        });
        api.MapGet("/Profile/ReportUser", (HttpRequest r, string userId) =>
        {
            state.Reports.Enqueue((state.UserIdOf(r), userId, DateTime.UtcNow));
            return Results.Json(true);
        });

        api.MapGet("/Profile/RemoveUser", (string objectId) =>
        {
            var removed = state.Profiles.Where(p => Guid.TryParse(objectId, out var wanted)
                    && Guid.TryParse(p.Value["ObjectId"]?.ToString(), out var id) && id == wanted)
                .Select(p => p.Key).ToList();
            foreach (string userId in removed)
            {
                state.Profiles.TryRemove(userId, out _);
                state.Locations.TryRemove(userId, out _);
            }
            return Results.Json(removed.Count > 0);
        });

        api.MapPost("/Notify/Clear", (HttpRequest r) =>
        {
            state.NotificationsCleared[state.UserIdOf(r)] = DateTime.UtcNow;
            return Results.Json(true);
        });

        var installations = app.MapGroup("/push/installations").AddEndpointFilter(SignedIn);
        installations.MapPut("/{id}", async (HttpRequest r, string id) =>
        {
            if (await JsonNode.ParseAsync(r.Body, CaseInsensitive) is not JsonObject installation)
                return Results.BadRequest();
            installation["userId"] = state.UserIdOf(r);
            state.Installations[id] = installation;
            return Results.NoContent();
        });
        installations.MapDelete("/{id}", (string id) =>
        {
            state.Installations.TryRemove(id, out _);
            return Results.NoContent();
        });
    }

    static long pushes;

    /// <summary>
    /// Sends a push through FCM to each push installation registered for the user: FCM holds it in the
    /// folder of that installation's device token until the phone with that token takes it (the Android
    /// stand-in's FirebaseCloudMessaging), oldest first.
    /// </summary>
    public static void Push(State state, string userId, Dictionary<string, string> data)
    {
        foreach (var installation in state.Installations.Values.Where(i => i["userId"]?.ToString() == userId))
        {
            string folder = Path.Combine(state.FcmFolder, installation["pushChannel"].ToString());
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, $"{DateTime.UtcNow:yyyyMMddHHmmssfffffff}-{Interlocked.Increment(ref pushes):D10}");
            File.WriteAllText(file + ".tmp", JsonSerializer.Serialize(new { From = "backend", Data = data }));
            File.Move(file + ".tmp", file + ".json");
        }
    }

    static bool Matches(Setting s, JsonObject p) =>
        (p["Diet"]?.ToString() switch { "Vegan" => s.ShowVegans, "Vegetarian" => s.ShowVegetarians, _ => false })
        && (p["Gender"]?.ToString() switch { "Male" => s.ShowGenderMale, "Female" => s.ShowGenderFemale, "Other" => s.ShowGenderOther, _ => false })
        && (p["Orientation"]?.ToString() switch
        {
            "Straight" => s.ShowStraightOrientation, "Gay" => s.ShowGayOrienatation, "Lesbian" => s.ShowLesbianOrienatation,
            "Bi" => s.ShowBiOrientation, "Other" => s.ShowOtherOrienation, _ => false
        })
        && p["Age"] is JsonValue a && a.TryGetValue(out int age) && age >= s.MinAge && age <= s.MaxAge;

    /// <summary>A number as the app writes it (double.ToString in its culture).</summary>
    static double? Number(string s) =>
        double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)
        || double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out d) ? d : null;

    /// <summary>Great-circle (haversine) distance in metres.</summary>
    static double Metres(double lat1, double lon1, double lat2, double lon2)
    {
        static double Rad(double degrees) => degrees * Math.PI / 180;
        double h = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2)
            + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lon2 - lon1) / 2), 2);
        return 2 * 6371000 * Math.Asin(Math.Sqrt(h));
    }
}
