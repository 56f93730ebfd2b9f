namespace Playroom.App.Game;

/// <summary>
/// O intrare din meniul jocului: eticheta, dacă se poate alege, ce trimite la server,
/// un indiciu citit după ea și un id.
/// </summary>
public sealed record GameAction(
    string Label,
    bool CanChoose,
    IReadOnlyDictionary<string, object?>? Send,
    string? Hint,
    string Id);
