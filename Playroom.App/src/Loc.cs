namespace Playroom.App;

/// <summary>textele interfeței, în limba aleasă</summary>
public static class Loc
{
    /// <summary>
    /// Romanian until the signed-in profile says otherwise.
    /// </summary>
    public static Lang Lang { get; set; } = Lang.Ro;

    public static string Pick(string ro, string en) => Lang == Lang.En ? en : ro;
}
