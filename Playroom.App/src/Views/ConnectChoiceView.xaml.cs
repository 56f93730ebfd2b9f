/*
 * Shows a two-entry menu that chooses between LAN and online connection, and each entry calls its
 * own callback. When the view loads, it announces the question and focuses the first entry.
 */
namespace Playroom.App.Views;

// Ecranul de conectare multiplayer: server pe acest calculator sau din rețea,
// ori departe, la adresa unui tunel.
public partial class ConnectChoiceView : QuietUserControl
{
    public ConnectChoiceView(Action onLan, Action onOnline, Announcer announcer)
    {
        InitializeComponent();
        // Menu entries take task-returning handlers, so each plain callback is wrapped to return a
        // completed task.
        Menu.SetItems([
            new MenuEntry(Loc.Pick("Mod LAN — server pe acest calculator sau din rețea",
                "LAN mode — server on this computer or network"),
                () => { onLan(); return Task.CompletedTask; }),
            new MenuEntry(Loc.Pick("Online — lipești adresa unui tunel",
                "Online — paste a tunnel address"),
                () => { onOnline(); return Task.CompletedTask; }),
        ], false);
        Loaded += (_, _) =>
        {
            announcer.Announce(Loc.Pick("Cum vrei să te conectezi?",
                "How do you want to connect?"), false);
            Menu.FocusFirst();
        };
    }
}
