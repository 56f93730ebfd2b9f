/*
 * Runs GameConnection end to end against the GameServer from Playroom.Stubs, which is started in
 * process on a loopback port and shared by every test in the class. Each test signs up a new
 * account under a unique name, and every connection it creates is disposed after that test. Next
 * and Event turn the connection's events into tasks that fail after ten seconds. They must be set
 * up before the call that raises the event, because a handler sees only later events.
 */
using Microsoft.AspNetCore.Builder;
using Playroom.Stubs;

namespace Playroom.Core.Tests;

/// <summary>The stand-in game server, started by the tests on a loopback port.</summary>
public sealed class StandInServer : IAsyncLifetime
{
    public const string Code = "424242";
    /// <summary>
    /// Port 0 lets the system pick a free port. The --code value becomes the registration code that
    /// the server accepts.
    /// </summary>
    private readonly WebApplication _app = GameServer.Build(["--urls", "http://127.0.0.1:0", "--code", Code]);
    /// <summary>
    /// Read only after InitializeAsync has started the app, when the list holds the address that
    /// was actually bound.
    /// </summary>
    public string Url => _app.Urls.First();

    public Task InitializeAsync() => _app.StartAsync();
    public async Task DisposeAsync() => await _app.DisposeAsync();
}

public class GameConnectionTests(StandInServer server) : IClassFixture<StandInServer>, IAsyncLifetime
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Static, because xUnit builds a new instance for each test while the server keeps its
    /// accounts for the whole class. A repeated name would be refused with 409. The first call
    /// gives jucător1.
    /// </summary>
    private static int _accounts;
    /// <summary>
    /// Disposed in DisposeAsync, so a connection that is still retrying stops when its test ends.
    /// </summary>
    private readonly List<GameConnection> _open = [];

    public Task InitializeAsync() => Task.CompletedTask;
    public async Task DisposeAsync()
    {
        foreach (var conn in _open) await conn.DisposeAsync();
    }

    private GameConnection New()
    {
        var conn = new GameConnection(server.Url);
        _open.Add(conn);
        return conn;
    }

    /// <summary>A new account, registered with the mailed code and so signed in.</summary>
    private async Task<(GameConnection Conn, string Name)> RegisteredAsync()
    {
        var name = $"jucător{Interlocked.Increment(ref _accounts)}";
        var conn = New();
        var result = await conn.RegisterAsync(name, "parola", $"{name}@example.com", StandInServer.Code);
        Assert.True(result.Success, result.Message);
        return (conn, name);
    }

    private static Task<ServerMessage> Next(GameConnection conn, string type)
    {
        // RunContinuationsAsynchronously keeps the test's continuation off the thread that raises
        // the event. TrySetResult ignores later messages of the same type.
        var next = new TaskCompletionSource<ServerMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
        conn.MessageReceived += m => { if (m.Type == type) next.TrySetResult(m); };
        return next.Task.WaitAsync(Wait);
    }

    /// <summary>
    /// Fits the string events ConnectionLost and Closed: the caller adds the handler it is given to
    /// the event.
    /// </summary>
    private static Task<string> Event(Action<Action<string>> subscribe)
    {
        var raised = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        subscribe(reason => raised.TrySetResult(reason));
        return raised.Task.WaitAsync(Wait);
    }

    [Fact]
    public async Task SignIn_GivesTheStoredProfile_OrTheRefusalInTheInterfaceLanguage()
    {
        var (conn, name) = await RegisteredAsync();
        Assert.True(await conn.UpdateLanguageAsync("en"));
        Assert.True(await conn.UpdateVolumeAsync(0.8));

        // A new connection has no session, so the language and volume it gets can come only from
        // the profile stored on the server.
        Assert.Equal(AuthResult.Ok(name, "en", 0.8), await New().LoginAsync(name, "parola"));

        // GameConnection.Language is static and is put back to "ro" in the finally block. The
        // refusal is expected in English while it is "en".
        GameConnection.Language = "en";
        try { Assert.Equal(AuthResult.Fail("Wrong name or password."), await New().LoginAsync(name, "greșită")); }
        finally { GameConnection.Language = "ro"; }
    }

    [Fact]
    public async Task SignIn_WithNoServer_SaysItCouldNotContactIt()
    {
        // No server is expected on loopback port 1. The failed contact comes back as a Fail
        // result, not as an exception.
        await using var conn = new GameConnection("http://127.0.0.1:1");
        var result = await conn.LoginAsync("ana", "parola");
        Assert.Equal(AuthResult.Fail("Nu am putut contacta serverul. Verifică dacă e pornit."), result);
    }

    [Fact]
    public async Task Register_WithAWrongCode_IsRefused()
    {
        var result = await New().RegisterAsync("intrus", "parola", "intrus@example.com", "000000");
        Assert.False(result.Success);
        Assert.Equal("Codul nu e cel trimis pe mail.", result.Message);
        // The failed login shows that the wrong code created no account.
        Assert.False((await New().LoginAsync("intrus", "parola")).Success);
    }

    [Fact]
    public async Task Logout_EndsTheSession_SoTheProfileIsNoLongerStored()
    {
        var (conn, _) = await RegisteredAsync();
        Assert.True(await conn.LogoutAsync());
        // Logout removed the session behind the cookie, so the server refuses the profile change
        // and the call gives false.
        Assert.False(await conn.UpdateVolumeAsync(0.2));
    }

    [Fact]
    public async Task Socket_SaysWhoIAm_AndAnswersPing()
    {
        var (conn, name) = await RegisteredAsync();
        var hello = Next(conn, Protocol.Server.Hello);
        var pong = Next(conn, Protocol.Server.Pong);
        // Before ConnectAsync there is no socket, so sending gives false.
        Assert.False(await conn.SendAsync(Protocol.Client.Ping));

        await conn.ConnectAsync();
        await hello;
        Assert.Equal(name, conn.MyName);
        // The server numbers accounts from 1.
        Assert.True(conn.MyUserId > 0);
        Assert.True(await conn.SendAsync(Protocol.Client.Ping));
        await pong;
    }

    [Fact]
    public async Task Socket_JoinsAMessageOver16KB_WithoutBreakingItsLetters()
    {
        var (conn, _) = await RegisteredAsync();
        var chat = Next(conn, Protocol.Server.Chat);
        await conn.ConnectAsync();
        // Three bytes a sign, and 16 KB is not a multiple of three: the reads end inside signs.
        var text = new string('€', 12_000);
        Assert.True(await conn.SendAsync(Protocol.Client.ChatSend, new Dictionary<string, object?> { ["text"] = text }));
        // The server sends each chat line to every open socket, the sender's included, so the
        // sender gets its own text back whole.
        Assert.Equal(text, (await chat).GetString("text"));
    }

    [Fact]
    public async Task Socket_GoesOnReading_WhenAHandlerThrows()
    {
        var (conn, _) = await RegisteredAsync();
        // This handler throws on hello. The test expects HandlerFailed with that type, and a pong
        // afterwards shows that reading went on.
        conn.MessageReceived += m => { if (m.Type == Protocol.Server.Hello) throw new InvalidOperationException("handler"); };
        var failed = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        conn.HandlerFailed += (type, _) => failed.TrySetResult(type);
        var pong = Next(conn, Protocol.Server.Pong);

        await conn.ConnectAsync();
        Assert.Equal(Protocol.Server.Hello, await failed.Task.WaitAsync(Wait));
        await conn.SendAsync(Protocol.Client.Ping);
        await pong;
    }

    [Theory]
    [InlineData("nu e JSON")]
    [InlineData("[1,2]")]
    [InlineData("""{"t":5}""")]
    [InlineData("""{"text":"fără tip"}""")]
    public void Parse_SkipsBrokenText(string text) => Assert.Null(ServerMessage.Parse(text));

    [Fact]
    public async Task Reconnect_AfterADrop_WithTheKeptSessionCookie()
    {
        var (conn, name) = await RegisteredAsync();
        var lost = Event(h => conn.ConnectionLost += h);
        var reconnected = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        conn.Reconnected += () => reconnected.TrySetResult();
        await conn.ConnectAsync();

        // Signing out closes the socket; signing in again gives the cookie that the retry uses.
        Assert.True(await conn.LogoutAsync());
        await lost;
        Assert.True((await conn.LoginAsync(name, "parola")).Success);
        await reconnected.Task.WaitAsync(Wait);
        Assert.True(await conn.SendAsync(Protocol.Client.Ping));
    }

    [Fact]
    public async Task Dispose_RaisesClosed_AlsoWhileRetrying()
    {
        // The first case disposes an open connection. The second disposes one that is retrying
        // after its socket was dropped by logout. Closed is expected in both.
        var (open, _) = await RegisteredAsync();
        var closed = Event(h => open.Closed += h);
        await open.ConnectAsync();
        await open.DisposeAsync();
        await closed;

        var (retrying, _) = await RegisteredAsync();
        var lost = Event(h => retrying.ConnectionLost += h);
        closed = Event(h => retrying.Closed += h);
        await retrying.ConnectAsync();
        await retrying.LogoutAsync();
        await lost;
        await retrying.DisposeAsync();
        await closed;
    }
}
