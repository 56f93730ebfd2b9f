using System.Windows;
using Playroom.App.Views;
using Playroom.Core;

namespace Playroom.App;

// Fereastra programului: ecranul de conectare, autentificarea, apoi mesajele serverului.
public partial class MainWindow : Window, IServerMessageHandler
{
    private readonly Announcer _announcer = new();
    private GameConnection? _conn;

    public MainWindow()
    {
        InitializeComponent();
        ShowChoice();
        Closed += async (_, _) => { if (_conn is not null) await _conn.DisposeAsync(); };
    }

    private void ShowChoice() => Content = new ConnectChoiceView(
        () => ShowAddress(Loc.Pick("Mod LAN", "LAN mode"),
            Loc.Pick("Adresa serverului de pe acest calculator sau din rețea.",
                "The address of the server on this computer or network."), "http://localhost:5000"),
        () => ShowAddress("Online", Loc.Pick("Lipește adresa tunelului.", "Paste the tunnel address."), ""),
        _announcer);

    private void ShowAddress(string title, string hint, string address)
    {
        Content = new ConnectAddressView(title, hint, address,
            value => Content = new SignInView((name, password) => SignInAsync(value, name, password), ShowChoice),
            ShowChoice);
        // The hint is a QuietTextBlock: it is spoken here instead of being read from the screen.
        _announcer.Announce(hint, false);
    }

    /// <summary>
    /// The socket needs the session cookie that sign-in stores, so it is opened only after a
    /// successful sign-in. Every outcome is spoken.
    /// </summary>
    private async Task SignInAsync(string address, string name, string password)
    {
        try
        {
            if (_conn is not null) await _conn.DisposeAsync();
            _conn = new GameConnection(address);
            var result = await _conn.LoginAsync(name, password);
            if (!result.Success)
            {
                _announcer.Announce(result.Message, true);
                return;
            }
            Loc.Lang = result.Language == "en" ? Lang.En : Lang.Ro;
            GameConnection.Language = result.Language;
            // The connection raises its events on the read thread; the UI is touched only on its own.
            _conn.MessageReceived += m => Dispatcher.BeginInvoke(() => OnServerMessage(m));
            _conn.ConnectionLost += reason => Dispatcher.BeginInvoke(() => _announcer.Announce(reason, true));
            _conn.Reconnected += () => Dispatcher.BeginInvoke(() =>
                _announcer.Announce(Loc.Pick("Reconectat.", "Reconnected."), true));
            await _conn.ConnectAsync();
        }
        catch (Exception e)
        {
            // A malformed address, a server that is not a game server, a refused socket.
            _announcer.Announce(e.Message, true);
        }
    }

    public void OnServerMessage(ServerMessage message)
    {
        if (message.Type == Protocol.Server.Hello)
            _announcer.Announce(Loc.Pick($"Conectat ca {_conn?.MyName}.", $"Connected as {_conn?.MyName}."), true);
        else if (message.Type == Protocol.Server.Error && message.GetString("message") is { } text)
            _announcer.Announce(text, true);
    }
}
