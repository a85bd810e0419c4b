/*
 * Drives the server's match rules directly, with no network: hosting, joining, locking,
 * disconnecting, win checks and match ID generation. The constructor starts a batch-mode server
 * world and adds a MatchMaker to it, and every test then runs its steps inside that world through
 * On. NewPlayer builds bare Player objects whose tag, index and match ID the tests set by hand, so
 * each rule can be checked on its own.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The server's match rules, called directly in a server world with no network.</summary>
public class RulesTests : Worlds {
    /// <summary>
    /// Built once per test inside the server world; tests read its matches, matchIDs and per-match
    /// colors directly.
    /// </summary>
    readonly MatchMaker maker;

    public RulesTests() {
        server = Game.Start("server", batchMode: true);
        maker = On(server, () => new GameObject("MatchMaker").AddComponent<MatchMaker>());
    }

    /// <summary>
    /// The tag decides the team: two players who both use the default "Team_1" count as teammates
    /// in the win checks.
    /// </summary>
    static Player NewPlayer(int index = 0, string tag = "Team_1", string match = "") {
        var player = new GameObject("Player") { tag = tag }.AddComponent<Player>();
        (player.playerIndex, player.matchID) = (index, match);
        return player;
    }

    [Fact]
    public void HostRefusesATakenId() => On(server, () => {
        // The host always gets index 1; a second host on the same ID fails and reports -1.
        Assert.True(maker.HostGame("ABCDE", NewPlayer().gameObject, out int index));
        Assert.Equal(1, index);
        Assert.False(maker.HostGame("ABCDE", NewPlayer().gameObject, out index));
        Assert.Equal(-1, index);
    });

    [Fact]
    public void JoinRefusesUnknownLockedAndFullMatchesAndGivesTheLowestFreeIndex() => On(server, () => {
        // The unknown-ID refusal comes before any match exists.
        Assert.Equal((false, "Couldn't find a match with this Match ID"), maker.JoinGame("NOPE1", NewPlayer().gameObject, out _));
        var p = Enumerable.Range(0, 6).Select(_ => NewPlayer()).ToArray();
        maker.HostGame("ABCDE", p[0].gameObject, out p[0].playerIndex);
        int Join(int n) { maker.JoinGame("ABCDE", p[n].gameObject, out int index); return p[n].playerIndex = index; }
        // The host took 1, so the joiners get 2, 3 and 4, and a fifth player is refused, which
        // caps a lobby at four.
        Assert.Equal((2, 3, 4), (Join(1), Join(2), Join(3)));
        Assert.Equal((false, "There is no more room in lobby"), maker.JoinGame("ABCDE", p[4].gameObject, out _));
        maker.PlayerDisconnected(p[3], "ABCDE");
        // Freeing index 4 and joining again reuses 4.
        Assert.Equal(4, Join(3));
        maker.PlayerDisconnected(p[3], "ABCDE");
        maker.PlayerDisconnected(p[1], "ABCDE");
        // After 4 and then 2 are freed, the next joins get 2 and then 4, so the lowest free index
        // is always taken first.
        Assert.Equal((2, 4), (Join(4), Join(5)));
        maker.LockMatch("ABCDE");
        Assert.Equal((false, "Game has already started"), maker.JoinGame("ABCDE", NewPlayer().gameObject, out _));
    });

    [Fact]
    public void DisconnectFreesTheColourPassesTheHostAndDeletesTheEmptyMatch() => On(server, () => {
        Player host = NewPlayer(1, match: "ABCDE"), other = NewPlayer(2, match: "ABCDE");
        maker.HostGame("ABCDE", host.gameObject, out _);
        maker.JoinGame("ABCDE", other.gameObject, out _);
        other.colorNumber = 3;
        // Colour slot 3 belongs to the other player; slot 0 is set here and must be cleared when
        // the host leaves.
        maker.GetMyMatch("ABCDE").colors[3] = maker.GetMyMatch("ABCDE").colors[0] = true;
        maker.PlayerDisconnected(host, "ABCDE");
        // The host's departure passes matchHost to the player who remains.
        Assert.True(other.matchHost);
        Assert.Equal(new[] { false, false, false, true, false, false }, maker.GetMyMatch("ABCDE").colors);
        maker.PlayerDisconnected(other, "ABCDE");
        // When the last player leaves, both the match and its ID are removed.
        Assert.Empty(maker.matches);
        Assert.Empty(maker.matchIDs);
    });

    [Fact]
    public void WinOnlyWhenEveryOtherTeamPlayerLost() => On(server, () => {
        Player one = NewPlayer(1, match: "ABCDE"), mate = NewPlayer(3, match: "ABCDE"), enemy = NewPlayer(2, "Team_2", "ABCDE");
        maker.HostGame("ABCDE", one.gameObject, out _);
        maker.JoinGame("ABCDE", enemy.gameObject, out _);
        maker.JoinGame("ABCDE", mate.gameObject, out _);
        // False while the enemy team still has a player standing; once the enemy has lost, one
        // wins, but after one loses too only its teammate can still win.
        Assert.False(maker.CheckWinCondition(one));
        enemy.lostMatch = true;
        Assert.True(maker.CheckWinCondition(one));
        one.lostMatch = true;
        Assert.False(maker.CheckWinCondition(one));
        Assert.True(maker.CheckWinCondition(mate));
        Assert.False(maker.CheckWinCondition(enemy));
    });

    [Fact]
    public void MatchIdsAreFiveLettersOrDigitsAndHashStably() => On(server, () => {
        // Fifty IDs are drawn to check that each one is exactly five uppercase letters or digits.
        Assert.All(Enumerable.Range(0, 50).Select(_ => MatchMaker.GetRandomMatchID()), id => Assert.Matches("^[A-Z0-9]{5}$", id));
        // ToGuid must give the same result for the same string and different results for strings
        // that differ by one letter.
        Assert.Equal("ABCDE".ToGuid(), "ABCDE".ToGuid());
        Assert.NotEqual("ABCDE".ToGuid(), "ABCDF".ToGuid());
    });
}
