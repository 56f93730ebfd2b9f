using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;

namespace Playroom.Core;

/// Conexiunea cu serverul: autentificare prin HTTP și mesaje pe WebSocket.
/// MessageReceived e invocat pe firul de citire; cine atinge interfața trebuie să treacă singur pe firul ei.
/// Când soclul se rupe, se reconectează singur.
public sealed class GameConnection : IAsyncDisposable
{
    /// Limba interfeței, trimisă în antetul cererilor de autentificare.
    public static string Language { get; set; } = "ro";
    private readonly Uri _baseUri;
    private readonly HttpClient _http;
    private ClientWebSocket? _ws;
    /// <summary>
    /// The session cookie stored here by login is also handed to the WebSocket, so a socket opened
    /// after sign-in is sent the same session.
    /// </summary>
    private readonly CookieContainer _cookies = new();
    private CancellationTokenSource? _cts;
    /// <summary>
    /// The retry pause doubles after each failed attempt, up to the cap: 1, 2, 4, 8, 16, then 30 s
    /// for every later try.
    /// </summary>
    private const int PrimaPauzaMs = 1000;
    private const int PauzaMaximaMs = 30000;
    /// <summary>
    /// Set only by DisposeAsync. It decides whether a dropped socket is retried or reported through
    /// Closed.
    /// </summary>
    private bool _renunt;

    public event Action<ServerMessage>? MessageReceived;
    public event Action<string>? Closed;
    /// Soclul s-a rupt, dar încercăm refacerea — UI-ul ar trebui să arate că jocul e dezactivat.
    public event Action<string>? ConnectionLost;
    /// Soclul e din nou deschis — UI-ul ar trebui să reia.
    public event Action? Reconnected;

    public Uri BaseUri => _baseUri;
    public int MyUserId { get; private set; }
    public string? MyName { get; private set; }


    public GameConnection(string baseUrl)
    {
        _baseUri = new Uri(baseUrl, UriKind.Absolute);
        _http = new HttpClient(new HttpClientHandler { CookieContainer = _cookies, UseCookies = true });
    }

    /// Loghează-te. Cookie-ul de sesiune ajunge singur în CookieContainer.
    public async Task<AuthResult> LoginAsync(string username, string password, CancellationToken ct = default)
        => await AuthAsync("/api/login", new { username, password }, username, ct);

    /// Înregistrează un cont cu codul trimis la mail și loghează-te imediat.
    public async Task<AuthResult> RegisterAsync(string username, string password, string email, string code, CancellationToken ct = default)
        => await AuthAsync("/api/register", new { username, password, email, code }, username, ct);

    private async Task<AuthResult> AuthAsync(string path, object payload, string username, CancellationToken ct)
    {
        try
        {
            var json = JsonSerializer.Serialize(payload);
            using var content = new StringContent(json, Encoding.UTF8, "application/json");
            content.Headers.Add("X-Playroom-Lang", Language);
            using var res = await _http.PostAsync(new Uri(_baseUri, path), content, ct);
            // The body is parsed as JSON before the status is checked. Only HttpRequestException
            // becomes a Fail result; other errors reach the caller.
            using var doc = JsonDocument.Parse(await res.Content.ReadAsStringAsync(ct));

            if (res.IsSuccessStatusCode)
            {
                // On success, "user.profile" must exist, or GetProperty throws.
                var profile = doc.RootElement.GetProperty("user").GetProperty("profile");
                var name = profile.GetProperty("displayName").GetString();
                var language = profile.TryGetProperty("language", out var l) ? l.GetString() : null;
                // A missing or non-numeric volume becomes 0.5. A missing language becomes "ro",
                // and a missing name becomes the typed username.
                var volume = profile.TryGetProperty("soundVolume", out var v) && v.ValueKind == JsonValueKind.Number
                    ? v.GetDouble() : 0.5;
                return AuthResult.Ok(name ?? username, language ?? "ro", volume);
            }

            var message = doc.RootElement.TryGetProperty("message", out var m) ? m.GetString() : null;
            return AuthResult.Fail(message ?? "Autentificare eșuată.");
        }
        catch (HttpRequestException)
        {
            return AuthResult.Fail("Nu am putut contacta serverul. Verifică dacă e pornit.");
        }
    }

    /// Schimbă limba din profilul utilizatorului curent.
    public async Task<bool> UpdateLanguageAsync(string language, CancellationToken ct = default)
        => await PatchProfileAsync(new { language }, ct);

    /// Volumul jocurilor, 0–1.
    public async Task<bool> UpdateVolumeAsync(double soundVolume, CancellationToken ct = default)
        => await PatchProfileAsync(new { soundVolume }, ct);

    /// Închide sesiunea pe server.
    public async Task<bool> LogoutAsync(CancellationToken ct = default)
    {
        try
        {
            using var content = new StringContent("{}", Encoding.UTF8, "application/json");
            using var res = await _http.PostAsync(new Uri(_baseUri, "/api/logout"), content, ct);
            return res.IsSuccessStatusCode;
        }
        catch (HttpRequestException) { return false; }
    }

    private async Task<bool> PatchProfileAsync(object payload, CancellationToken ct)
    {
        try
        {
            var json = JsonSerializer.Serialize(payload);
            using var content = new StringContent(json, Encoding.UTF8, "application/json");
            using var res = await _http.PatchAsync(new Uri(_baseUri, "/api/profile"), content, ct);
            return res.IsSuccessStatusCode;
        }
        catch (HttpRequestException) { return false; }
    }

    /// Se deschide soclul și pleacă firul de citire; după asta trimiți cu SendAsync.
    public async Task ConnectAsync(CancellationToken ct = default)
    {
        // https maps to wss and any other scheme to ws. The base path is replaced by /ws.
        var builder = new UriBuilder(_baseUri)
        {
            Scheme = _baseUri.Scheme == "https" ? "wss" : "ws",
            Path = "/ws",
        };

        // The socket of the last drop or failed try, and the last read loop's token source, are released.
        _ws?.Dispose();
        _ws = new ClientWebSocket();
        _ws.Options.Cookies = _cookies;
        await _ws.ConnectAsync(builder.Uri, ct);

        _cts?.Dispose();
        _cts = new CancellationTokenSource();
        // The call returns once the socket is open. Reading continues in the background and does
        // not wait for hello.ok.
        _ = Task.Run(() => ReceiveLoopAsync(_cts.Token));
    }

    /// Un handler a aruncat la un mesaj; citirea merge mai departe.
    public event Action<string, Exception>? HandlerFailed;

    private async Task ReceiveLoopAsync(CancellationToken ct)
    {
        var buffer = new ArraySegment<byte>(new byte[16 * 1024]);
        // Un mesaj poate depăși 16 KB; adună bucățile până la EndOfMessage.
        var acc = new MemoryStream();
        var reason = "Conexiunea s-a închis.";
        try
        {
            while (_ws!.State == WebSocketState.Open && !ct.IsCancellationRequested)
            {
                // The accumulator is cleared before each message, so fragments of one message are
                // never mixed with the next.
                acc.SetLength(0);
                WebSocketReceiveResult result;
                do
                {
                    result = await _ws.ReceiveAsync(buffer, ct);
                    // A Close frame ends the fragment loop. The check below then ends the read
                    // loop too.
                    if (result.MessageType == WebSocketMessageType.Close) { reason = "Serverul a închis conexiunea."; break; }
                    acc.Write(buffer.Array!, buffer.Offset, result.Count);
                } while (!result.EndOfMessage);

                if (result.MessageType == WebSocketMessageType.Close) break;

                // GetBuffer can return a longer array than the data, so the decode is bounded by
                // Length. Decoding only the whole message keeps UTF-8 characters split across
                // frames intact.
                var text = Encoding.UTF8.GetString(acc.GetBuffer(), 0, (int)acc.Length);
                // Unparseable text or text without "t" is skipped, and the loop keeps reading.
                if (ServerMessage.Parse(text) is { } msg)
                {
                    // hello.ok precizează cine suntem.
                    if (msg.Type == Protocol.Server.Hello
                        && msg.Body.TryGetProperty("user", out var me))
                    {
                        // The id is kept from the previous hello when absent, but the name is
                        // reset to null.
                        if (me.TryGetProperty("id", out var id)) MyUserId = id.GetInt32();
                        MyName = me.TryGetProperty("name", out var n) ? n.GetString() : null;
                    }

                    // Un handler care aruncă nu trebuie să calce soclul în picioare — citirea trebuie să meargă mai
                    // departe.
                    try { MessageReceived?.Invoke(msg); }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine($"[conexiune] excepție la mesajul {msg.Type}: {e}");
                        HandlerFailed?.Invoke(msg.Type, e);
                    }
                }
            }
        }
        catch (OperationCanceledException) { reason = "Deconectat."; }
        catch (WebSocketException) { reason = "Conexiunea s-a întrerupt."; }

        // Every exit from the loop reconnects unless the object is being disposed.
        if (!_renunt)
            _ = Task.Run(() => RevinoAsync(reason));
        else
            Closed?.Invoke(reason);
    }

    /// Deschide soclul iar și iar, cu pauză exponențială de la o secundă la treizeci.
    private async Task RevinoAsync(string motiv)
    {
        // Raised once per drop, before the first 1 s wait.
        ConnectionLost?.Invoke(motiv);
        var pauza = PrimaPauzaMs;
        while (!_renunt)
        {
            // DisposeAsync cancels the last read loop's token, which also ends this pause.
            try { await Task.Delay(pauza, _cts!.Token); } catch { break; }
            if (_renunt) break;
            try
            {
                // No new login is done. The new socket relies on the cookie still held in
                // _cookies. A later drop starts this cycle again from the new read loop.
                await ConnectAsync();
                Reconnected?.Invoke();
                return;
            }
            catch
            {
                pauza = Math.Min(pauza * 2, PauzaMaximaMs);
            }
        }
        // Disposed while retrying: no read loop is left to report it, so it is reported here.
        Closed?.Invoke(motiv);
    }

    /// Trimite un mesaj în forma {t, ...fields} și întoarce adevărat, dar numai dacă soclul e deschis.
    public async Task<bool> SendAsync(string type, IReadOnlyDictionary<string, object?>? fields = null, CancellationToken ct = default)
    {
        // Returns false instead of throwing when there is no socket, including during reconnect
        // pauses.
        if (_ws is null || _ws.State != WebSocketState.Open) return false;

        // A field named "t" in fields overwrites the type.
        var payload = new Dictionary<string, object?> { ["t"] = type };
        if (fields is not null)
            foreach (var (key, value) in fields)
                payload[key] = value;

        var json = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(payload));
        await _ws.SendAsync(new ArraySegment<byte>(json), WebSocketMessageType.Text, endOfMessage: true, ct);
        return true;
    }

    public async ValueTask DisposeAsync()
    {
        // Set before cancelling, so the read loop that ends raises Closed instead of scheduling a
        // reconnect.
        _renunt = true;
        _cts?.Cancel();
        if (_ws is { State: WebSocketState.Open })
        {
            try { await _ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None); }
            catch { }
        }
        _ws?.Dispose();
        _http.Dispose();
    }
}

/// Ce iese din login: la succes, Message e numele afișat.
public readonly record struct AuthResult(bool Success, string Message, string Language = "ro", double SoundVolume = 0.5)
{
    /// <summary>
    /// On success, Message carries the display name rather than a message.
    /// </summary>
    public static AuthResult Ok(string displayName, string language, double soundVolume) => new(true, displayName, language, soundVolume);
    public static AuthResult Fail(string message) => new(false, message);
}

/// Un envelope primit de la server: același {t, ...} ca și la trimitere, cu tot cu body-ul lui.
public sealed class ServerMessage
{
    public required string Type { get; init; }
    public required JsonElement Body { get; init; }

    /// Întoarce null când textul nu e JSON valid sau nu are tipul „t”; un pachet stricat
    /// trebuie să ocolească firul de citire, nu să-l omoare.
    public static ServerMessage? Parse(string text)
    {
        try
        {
            using var doc = JsonDocument.Parse(text);
            if (!doc.RootElement.TryGetProperty("t", out var t) || t.GetString() is not { } type)
                return null;
            // The document is disposed on return, so Body must be a clone to stay readable.
            return new ServerMessage { Type = type, Body = doc.RootElement.Clone() };
        }
        catch (Exception e) when (e is JsonException or InvalidOperationException) { return null; }
    }

    /// <summary>
    /// Returns null both for an absent property and for a non-string value.
    /// </summary>
    public string? GetString(string property) =>
        Body.TryGetProperty(property, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
}
