/*
 * Unit tests for app helpers that need no server: reading the player's seat from a game-state
 * JSON, building the waiting menu, naming doubles in the interface language, and checking the
 * version string against the assembly. They read only the values passed in, except the RemiSwap
 * test, which sets the static Loc.Lang.
 */
using System.Text.Json;
using Playroom.App.Game;
using Playroom.App.Update;

namespace Playroom.App.Tests;

public class AppTests
{
    /// <summary>
    /// Prefixes the given seat property to two players, so State("\"mySeat\":1,") gives
    /// {"mySeat":1,"players":[Ana, Ion]}, and State("") gives a state with no seat at all.
    /// </summary>
    private static JsonElement State(string seat) =>
        JsonDocument.Parse($$"""{{{seat}}"players":[{"name":"Ana"},{"name":"Ion"}]}""").RootElement;

    [Fact]
    public void Seats_ReadTheSeatFromTheState()
    {
        var seated = State("\"mySeat\":1,");
        Assert.Equal(1, Seats.MySeatOf(seated));
        Assert.Equal("Ion", Seats.MyPlayer(seated)!.Value.GetProperty("name").GetString());
        Assert.False(Seats.Watching(seated, 1));

        Assert.True(Seats.Watching(State("\"mySeat\":-1,"), -1));
        // A stale seat past the end reads as watching, not as an error.
        Assert.Null(Seats.MyPlayer(State("\"mySeat\":2,")));
        // With no mySeat property, the seat reads as -1 and there is no player.
        var noSeat = State("");
        Assert.Equal(-1, Seats.MySeatOf(noSeat));
        Assert.Null(Seats.MyPlayer(noSeat));
    }

    [Fact]
    public void WaitingMenu_HasTheHintOnlyWithTiles()
    {
        var tile = new GameAction("7 roșu", true, null, null, "t1");

        // With tiles, the menu begins with an entry with the id "wait" that cannot be chosen and
        // has a hint, and the tiles follow it.
        var withTiles = WaitingMenu.Build("Așteaptă", [tile]);
        Assert.Equal(["wait", "t1"], withTiles.Select(a => a.Id));
        Assert.False(withTiles[0].CanChoose);
        Assert.NotNull(withTiles[0].Hint);

        var bare = Assert.Single(WaitingMenu.Build("Așteaptă", []));
        Assert.Equal("Așteaptă", bare.Label);
        Assert.Null(bare.Hint);
    }

    [Fact]
    public void RemiSwap_NamesTheDoublesInTheInterfaceLanguage()
    {
        try
        {
            // Loc.Lang is static and shared by every test, so the finally block puts back the
            // Romanian default.
            Loc.Lang = Lang.Ro;
            Assert.Equal("dublă mare", RemiSwap.NumeFel("mare"));
            Loc.Lang = Lang.En;
            Assert.Equal("big double", RemiSwap.NumeFel("mare"));
            // In English, the kind "triplă" is expected back unchanged.
            Assert.Equal("triplă", RemiSwap.NumeFel("triplă"));
        }
        finally { Loc.Lang = Lang.Ro; }
    }

    [Fact]
    public void AppVersion_MatchesTheAssemblyVersion() =>
        Assert.Equal(AppVersion.Current, typeof(AppVersion).Assembly.GetName().Version!.ToString(3));
}
