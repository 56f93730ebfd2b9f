using System.Text.Json;
using System.Windows.Input;
namespace Playroom.App.Game;
/// <summary>
/// Cine stă pe locul tău, dacă e cineva. Locul e indexul jucătorului în state.players.
/// -1 = privitor. null de la MyPlayer: pe acest loc nu e niciun jucător.
/// </summary>
public static class Seats
{
    public static int MySeatOf(JsonElement state)
    {
        // A missing or non-numeric mySeat counts as watching, since -1 never indexes a player.
        return (state.TryGetProperty("mySeat", out JsonElement v) && v.ValueKind == JsonValueKind.Number) ? v.GetInt32() : -1;
    }
    public static JsonElement? MyPlayer(JsonElement state, int mySeat)
    {
        if (!state.TryGetProperty("players", out JsonElement p) || p.ValueKind != JsonValueKind.Array) return null;
        // A seat past the end of players also gives null, so a stale seat reads as watching
        // instead of throwing.
        if (mySeat < 0 || mySeat >= p.GetArrayLength()) return null;
        return p[mySeat];
    }
    /// <summary>jucătorul de pe locul dat de mySeat din state (null = privitor)</summary>
    public static JsonElement? MyPlayer(JsonElement state) => MyPlayer(state, MySeatOf(state));
    /// <summary>
    /// Watching only when no player sits on the given seat; a seat number alone does not decide it.
    /// </summary>
    public static bool Watching(JsonElement state, int mySeat) => MyPlayer(state, mySeat) is null;
}
/// <summary>
/// Ce taste merg la joc, ca un simplu predicat: cele apăsate fără Alt și fără Ctrl.
/// </summary>
public static class ShellKeys
{
    public static bool CatreJoc(Key key, ModifierKeys mods)
    {
        // Shift alone still goes to the game; any Alt or Ctrl combination stays with the shell,
        // whatever the key.
        return (mods & (ModifierKeys.Alt | ModifierKeys.Control)) == 0;
    }
}
/// <summary>Ce vede cel care nu e la rând (și privitorul): eticheta de așteptare, urmată de ce poate citi.</summary>
public static class WaitingMenu
{
    public static List<GameAction> Build(string waitingLabel,
        List<GameAction> deCitit)
    {
        // The hint is attached only when there are tiles to read, so an empty list gives a bare
        // label.
        GameAction label = new GameAction(waitingLabel, false, null,
            deCitit.Count > 0 ? Loc.Pick("Nu e rândul tău. Piesele tale sunt mai jos, le poți citi oricând.",
                "Not your turn. Your tiles are below, you can read them anytime.") : null, "wait");
        List<GameAction> all = new List<GameAction> { label };
        all.AddRange(deCitit);
        return all;
    }
}
