namespace Playroom.App.Game;

/// <summary>
/// Denumirile felurilor de dublă la remi.
/// </summary>
public static class RemiSwap
{
    /// <summary>
    /// An unknown kind comes back unchanged, so callers always get displayable text even for kinds
    /// not listed here.
    /// </summary>
    public static string NumeFel(string fel) => fel switch
    {
        "mica" => Loc.Pick("dublă mică", "small double"),
        "mare" => Loc.Pick("dublă mare", "big double"),
        "unu" => Loc.Pick("dublă de 1", "double of ones"),
        _ => fel,
    };
}
