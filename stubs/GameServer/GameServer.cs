// Stand-in for the game server, which is not part of this project: a plain replacement written
// from what Playroom.Core's GameConnection sends and reads, so that its jobs can run here.
// Accounts and sessions live in memory. Default address http://localhost:5000, another with
// --urls; the mailed registration code is the setting --code (123456 when not given).
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;
using Playroom.Core;

namespace Playroom.Stubs;

public static class GameServer
{
    private const string Cookie = "playroom.session";
    // Letters go out as UTF-8, not as \u escapes, as a real server's text would.
    private static readonly JsonSerializerOptions Json = new() { Encoder = JavaScriptEncoder.Create(UnicodeRanges.All) };

    private sealed class Account(int id, string name, string password)
    {
        public int Id { get; } = id;
        public string Name { get; } = name;
        public string Password { get; } = password;
        public string Language { get; set; } = "ro";
        public double SoundVolume { get; set; } = 0.5;
    }

    /// <summary>A signed-in account and the sockets it opened, each with the lock of its sends.</summary>
    private sealed record Session(Account Account, ConcurrentDictionary<WebSocket, SemaphoreSlim> Sockets);

    private sealed record Credentials(string? Username, string? Password, string? Email, string? Code);
    private sealed record ProfilePatch(string? Language, double? SoundVolume);

    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var code = app.Configuration["code"] ?? "123456";
        var accounts = new ConcurrentDictionary<string, Account>();
        var sessions = new ConcurrentDictionary<string, Session>();
        var nextId = 0;

        Session? Current(HttpContext c) =>
            c.Request.Cookies.TryGetValue(Cookie, out var token) && sessions.TryGetValue(token, out var s) ? s : null;

        IResult SignIn(HttpContext c, Account a)
        {
            var token = Guid.NewGuid().ToString("N");
            sessions[token] = new Session(a, new());
            c.Response.Cookies.Append(Cookie, token, new CookieOptions { HttpOnly = true, Path = "/" });
            return Results.Json(new { user = new { profile = new { displayName = a.Name, language = a.Language, soundVolume = a.SoundVolume } } });
        }

        app.UseWebSockets();

        app.MapPost("/api/register", (Credentials body, HttpContext c) =>
        {
            if (body.Code != code) return Refuse(c, 400, "Codul nu e cel trimis pe mail.", "The code is not the one that was mailed.");
            if (string.IsNullOrWhiteSpace(body.Username) || string.IsNullOrEmpty(body.Password) || string.IsNullOrWhiteSpace(body.Email))
                return Refuse(c, 400, "Numele, parola și adresa de mail sunt obligatorii.", "Name, password and email are required.");
            var account = new Account(Interlocked.Increment(ref nextId), body.Username, body.Password);
            return accounts.TryAdd(body.Username, account)
                ? SignIn(c, account)
                : Refuse(c, 409, "Numele e deja luat.", "That name is taken.");
        });

        app.MapPost("/api/login", (Credentials body, HttpContext c) =>
            body.Username is not null && accounts.TryGetValue(body.Username, out var a) && a.Password == body.Password
                ? SignIn(c, a)
                : Refuse(c, 401, "Nume sau parolă greșită.", "Wrong name or password."));

        app.MapPatch("/api/profile", (ProfilePatch body, HttpContext c) =>
        {
            if (Current(c) is not { } s) return Refuse(c, 401, "Nu ești autentificat.", "You are not signed in.");
            if (body.Language is not null) s.Account.Language = body.Language;
            if (body.SoundVolume is { } volume) s.Account.SoundVolume = volume;
            return Results.NoContent();
        });

        app.MapPost("/api/logout", async (HttpContext c) =>
        {
            if (!c.Request.Cookies.TryGetValue(Cookie, out var token) || !sessions.TryRemove(token, out var s))
                return Refuse(c, 401, "Nu ești autentificat.", "You are not signed in.");
            foreach (var (ws, gate) in s.Sockets)
            {
                await gate.WaitAsync();
                try { await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "logout", CancellationToken.None); }
                catch (WebSocketException) { }
                finally { gate.Release(); }
                // The client does not answer the close; aborting ends this socket's read here.
                ws.Abort();
            }
            c.Response.Cookies.Delete(Cookie);
            return Results.NoContent();
        });

        app.Map("/ws", async (HttpContext c) =>
        {
            if (!c.WebSockets.IsWebSocketRequest || Current(c) is not { } s)
            {
                c.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
            using var ws = await c.WebSockets.AcceptWebSocketAsync();
            var gate = new SemaphoreSlim(1, 1);
            s.Sockets[ws] = gate;
            try
            {
                await SendAsync(ws, gate, new { t = Protocol.Server.Hello, user = new { id = s.Account.Id, name = s.Account.Name } });
                while (await ReceiveAsync(ws) is { } text)
                {
                    var msg = ServerMessage.Parse(text);
                    if (msg?.Type == Protocol.Client.Ping)
                        await SendAsync(ws, gate, new { t = Protocol.Server.Pong });
                    else if (msg?.Type == Protocol.Client.ChatSend)
                    {
                        var chat = new { t = Protocol.Server.Chat, from = s.Account.Name, text = msg.GetString("text") };
                        foreach (var (other, otherGate) in sessions.Values.SelectMany(o => o.Sockets))
                            await SendAsync(other, otherGate, chat);
                    }
                    else
                    {
                        var en = s.Account.Language == "en";
                        await SendAsync(ws, gate, new { t = Protocol.Server.Error,
                            message = en ? $"Unknown message: {msg?.Type}" : $"Mesaj necunoscut: {msg?.Type}" });
                    }
                }
                if (ws.State == WebSocketState.CloseReceived)
                    await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None);
            }
            catch (WebSocketException) { }
            catch (OperationCanceledException) { }
            finally { s.Sockets.TryRemove(ws, out _); }
        });

        return app;
    }

    /// <summary>A refusal as {message}, in the language of the X-Playroom-Lang header.</summary>
    private static IResult Refuse(HttpContext c, int status, string ro, string en) =>
        Results.Json(new { message = c.Request.Headers["X-Playroom-Lang"] == "en" ? en : ro }, Json, statusCode: status);

    private static async Task SendAsync(WebSocket ws, SemaphoreSlim gate, object message)
    {
        var bytes = JsonSerializer.SerializeToUtf8Bytes(message, Json);
        await gate.WaitAsync();
        try
        {
            if (ws.State == WebSocketState.Open)
                await ws.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch (WebSocketException) { }
        finally { gate.Release(); }
    }

    /// <summary>One whole text message, its fragments joined; null when the client closes.</summary>
    private static async Task<string?> ReceiveAsync(WebSocket ws)
    {
        var buffer = new byte[4096];
        using var acc = new MemoryStream();
        WebSocketReceiveResult result;
        do
        {
            result = await ws.ReceiveAsync(buffer, CancellationToken.None);
            if (result.MessageType == WebSocketMessageType.Close) return null;
            acc.Write(buffer, 0, result.Count);
        } while (!result.EndOfMessage);
        return Encoding.UTF8.GetString(acc.GetBuffer(), 0, (int)acc.Length);
    }
}
