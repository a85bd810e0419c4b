/*
 * Drives the lobby across a server world and client worlds: the loading ring, nickname rules,
 * hosting and joining by match ID, colours and teams, match chat, leaving, and the countdown into
 * the match scene. Tests set up clients with helpers inherited from Worlds, run code inside one
 * world with On, advance frames with Step, and wait on Until for results that other worlds must
 * send. Because World swaps static fields per world, statics such as LobbyUI.instance are read
 * only inside On. Private fields are read by name with Get.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LobbyTests : Worlds {
    /// <summary>
    /// Nicknames of the entries under the LobbyUI's playersUI transform, in child order, as the
    /// given client shows them.
    /// </summary>
    static string[] Names(World client) => On(client, () => Get<Transform>(LobbyUI.instance, "playersUI").Cast<Transform>()
        .Select(t => t.GetComponent<UIPlayer>().nickname.text).ToArray());
    /// <summary>
    /// Reads LobbyUI.instance of whichever world is current, so callers wrap it in On, as On(b,
    /// Info) does.
    /// </summary>
    static string Info() => Get<Text>(LobbyUI.instance, "menuInfoText").text;
    /// <summary>
    /// The Player behind the first entry that is not local, which in a two-player lobby is the
    /// other client's copy.
    /// </summary>
    static Player Copy(World client) => On(client, () => Get<Transform>(LobbyUI.instance, "playersUI").Cast<Transform>()
        .Select(t => Get<Player>(t.GetComponent<UIPlayer>(), "player")).First(p => !p.isLocalPlayer));

    [Fact]
    public void LoadingLaysPiecesOnARingAndPlaysThemInTurn() {
        // After 12 frames the ring is laid out with piece 0 at y 96 and piece 2 at x -96, to three
        // decimals; piece 0 is animating and piece 3 is not yet.
        a = Game.Start("a");
        Step(12);
        On(a, () => {
            var circle = GameObject.Find("LoadingCircle").transform;
            Assert.Equal(96f, circle.GetChild(0).position.y, 3);
            Assert.Equal(-96f, circle.GetChild(2).position.x, 3);
            Assert.True(circle.GetChild(0).GetComponent<Animation>().isPlaying);
            Assert.False(circle.GetChild(3).GetComponent<Animation>().isPlaying);
        });
        Assert.True(Until(() => On(a, () => GameObject.Find("JoinButton") != null)));
        Step(50);
        On(a, () => GameObject.Find("MainMenu").GetComponent<MainMenu>().JoinServer());
        Step(50);
        On(a, () => Assert.Contains(GameObject.Find("LoadingCircle").transform.Cast<Transform>(), piece => piece.GetComponent<Animation>().isPlaying));
    }

    [Fact]
    public void NicknameIsCheckedShownOnEveryEntryAndKept() {
        // Lobby leaves a and b in one match. The name is then tried blank, 19 characters long and
        // valid, and each answer is read at once from menuInfoText.
        Lobby();
        On(a, () => {
            var input = Get<InputField>(LobbyUI.instance, "nicknameInput");
            input.text = " ";
            LobbyUI.instance.SetNickname();
            Assert.Equal("Hey you, please provide a correct name", Info());
            input.text = new string('x', 19);
            LobbyUI.instance.SetNickname();
            Assert.Contains("too long", Info());
            input.text = "Ann";
            LobbyUI.instance.SetNickname();
            Assert.StartsWith("Hi Ann, welcome to", Info());
        });

        Assert.True(Until(() => Names(b).Contains("Ann") && Names(a).Contains("Ann")));
        // After leaving, a must be back on the menu with an empty match ID and its nickname kept,
        // while b stays as the one player of the server's match.
        On(a, () => Player.localPlayer.ExitToMenu());
        Assert.True(Until(() => Connected(a) && On(server, () => MatchMaker.instance.matches[0].players.Count == 1)));
        Assert.True(Until(() => MatchID(a) == "" && On(a, () => Player.localPlayer.nickname) == "Ann"));
    }

    [Fact]
    public void HostOpensTheLobbyAndATakenIdIsRefused() {
        Connect();
        var id = Host(a);
        On(a, () => {
            Assert.True(Get<Canvas>(LobbyUI.instance, "lobbyCanvas").enabled);
            Assert.Equal("MatchID: " + id, Get<Text>(LobbyUI.instance, "matchIDText").text);
            Assert.True(LobbyUI.instance.startMatchButton.interactable);
        });
        Assert.Equal(1, Entries(a));
        On(b, () => {
            // The buttons are hidden first, so that seeing them active again shows the refusal
            // reached b.
            Get<GameObject>(LobbyUI.instance, "buttons").SetActive(false);
            // Calls the private command directly with the ID a already holds, so the refusal can
            // only come from the server.
            typeof(Player).GetMethod("CmdHostGame", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(Player.localPlayer, new object[] { id, Player.localPlayer });
        });
        Assert.True(Until(() => On(b, () => Get<GameObject>(LobbyUI.instance, "buttons").activeSelf)));
        // The server still has one match and b no match ID; sorting the players' IDs puts b's
        // empty one before a's.
        Assert.Equal(1, On(server, () => MatchMaker.instance.matches.Count));
        Assert.Equal("", MatchID(b));
        Assert.Equal(new[] { "", id }, On(server, () => Object.FindObjectsOfType<Player>().Select(p => p.matchID).OrderBy(m => m).ToArray()));
        Step(100);
        Assert.False(Logged(b, "Exception"));
        Assert.NotEqual(id, Host(b));
        Assert.Equal(2, On(server, () => MatchMaker.instance.matches.Count));
    }

    [Fact]
    public void JoinIsCheckedOnTheClientAndTheServer() {
        Connect();
        // These three are refused by the client itself, since the message is read without waiting:
        // empty, two letters and six letters.
        foreach (var (id, message) in new[] { ("", "Please input a MatchID first"), ("AB", "too short"), ("ABCDEF", "too long") }) {
            Join(b, id);
            Assert.Contains(message, On(b, Info));
        }
        // A five-letter ID passes those length checks, so the not-found answer must come back from
        // the server, hence the wait.
        Join(b, "ZZZZZ");
        Assert.True(Until(() => On(b, Info) == "Couldn't find a match with this Match ID"));
        Step(100);
        var match = Host(a);
        Join(b, match.ToLower());
        Assert.True(Until(() => Entries(a) == 2 && Entries(b) == 2));
        On(b, () => {
            Assert.Equal("MatchID: " + match, Get<Text>(LobbyUI.instance, "matchIDText").text);
            Assert.False(LobbyUI.instance.startMatchButton.interactable);
            // The joiner comes second, with index 2, team 2, colour number 1 and tag Team_2, and
            // only the host may start.
            Assert.Equal((2, 2, 1, "Team_2"), (Player.localPlayer.playerIndex, Player.localPlayer.teamID, Player.localPlayer.colorNumber, Player.localPlayer.tag));
        });
        // Of three more clients, c and d fill the match to four entries, and e is refused for lack
        // of room and keeps no entries.
        var others = new[] { "c", "d", "e" }.Select(n => Game.Start(n)).ToArray();
        Assert.True(Until(() => others.All(Connected)));
        foreach (var c in others) Join(c, match);
        Assert.True(Until(() => On(others[2], Info) == "There is no more room in lobby"));
        Assert.Equal(4, Entries(a));
        Assert.Equal(0, Entries(others[2]));
        On(others[2], () => Player.localPlayer.ExitToMenu());
        Assert.True(Until(() => Connected(others[2])));
        Step(150);
        Assert.False(Logged(server, "Exception"));
    }

    [Fact]
    public void ColourArrowsAndTeamButtonChangeTheEntryEverywhere() {
        Lobby();
        UIPlayer Own(World c) => On(c, () => Player.localPlayer.myUIPrefab);
        // a holds colour 0 and b colour 1, so one step forward skips the taken 1 and lands on 2,
        // which b then sees on a's entry.
        On(a, () => Own(a).ChangeColor(1));
        Assert.True(Until(() => On(b, () => Copy(b).myUIPrefab.colorImageUI.color.Equals(Game.colors[2]))));
        // Two steps back go from 2 past the taken 1 to 0, then from 0 round to 5, the last of the
        // six colours.
        On(a, () => Own(a).ChangeColor(-1));
        On(a, () => Own(a).ChangeColor(-1));
        Assert.True(Until(() => On(a, () => Own(a).colorImageUI.color.Equals(Game.colors[5]))));
        On(b, () => Own(b).ChaneTeam());
        Assert.True(Until(() => On(a, () => Copy(a).myUIPrefab.teamID.text == "Team 1" && Copy(a).CompareTag("Team_1"))));
        Assert.Equal("Team_1", On(b, () => Player.localPlayer.tag));
        Assert.Equal("Team_1", On(server, () => GameObject.Find("Player(Clone)").tag));
        On(a, () => {
            var entry = Copy(a).myUIPrefab;
            Assert.False(Get<Button>(entry, "teamButton").interactable);
            Assert.All(Get<Transform>(entry, "arrows").Cast<Transform>(), t => Assert.False(t.GetComponent<Button>().interactable));
            Assert.True(Get<Button>(Own(a), "teamButton").interactable);
        });
    }

    [Fact]
    public void RoomCountAndStartButtonFollowTheTeams() {
        Lobby();
        Assert.True(Until(() => On(a, () => Get<Text>(LobbyUI.instance, "PlayersInRoomText").text) == "2/4"));
        On(a, () => Assert.True(LobbyUI.instance.startMatchButton.interactable));
        On(b, () => Assert.False(LobbyUI.instance.startMatchButton.interactable));
        // Moving b to team 1 puts both players on one team, and a's start button turns off.
        On(b, () => Player.localPlayer.ChangeTeam());
        Assert.True(Until(() => !On(a, () => LobbyUI.instance.startMatchButton.interactable)));
    }

    static string[] Chat(World client) => On(client, () => Get<System.Collections.Generic.List<Text>>(ChatManager.instance, "messageList").Select(t => t.text).ToArray());

    [Fact]
    public void ChatReachesTheMatchOnly() {
        Lobby();
        // c is connected but not in the match, so none of the chat may reach it.
        var c = Game.Start("c");
        Assert.True(Until(() => Connected(c)));
        var input = On(b, () => Get<InputField>(ChatManager.instance, "chatBoxInput"));
        // A whitespace-only message is not sent: after two Return presses only hello arrives, and
        // the box is emptied.
        input.text = "  ";
        Press(b, KeyCode.Return);
        input.text = "hello";
        Press(b, KeyCode.Return);
        Assert.Equal("", input.text);
        Assert.True(Until(() => Chat(a).Length == 1));
        Assert.Matches(@"^\[\d\d:\d\d\] \(Player 2\): hello$", Chat(a)[0]);
        Assert.Equal(Chat(a), Chat(b));
        Assert.Empty(Chat(c));
        // The second argument marks a system message, shown with the [System] sender.
        On(a, () => Player.localPlayer.SendMessageOnChat("note", true));
        Assert.True(Until(() => Chat(b).Length == 2));
        Assert.EndsWith("] [System]: note", Chat(b)[1]);
    }

    [Fact]
    public void ChatKeepsTheLastHundredMessages() {
        Connect();
        On(a, () => {
            // Of 101 messages sent in one frame the first, m0, is dropped, leaving m1 oldest and
            // 100 entries in both the list and the chat panel.
            for (int i = 0; i < 101; i++) ChatManager.instance.SendChatMessage("m" + i);
        });
        Step();
        Assert.Equal(100, Chat(a).Length);
        Assert.Equal("m1", Chat(a)[0]);
        Assert.Equal(100, On(a, () => Get<GameObject>(ChatManager.instance, "chatPanel").transform.childCount));
    }

    [Fact]
    public void LeavingFreesTheEntryAndColourAndPassesTheHost() {
        var id = Lobby();
        var c = Game.Start("c");
        Assert.True(Until(() => Connected(c)));
        Join(c, id);
        Assert.True(Until(() => Entries(a) == 3 && Entries(b) == 3));
        On(a, () => LobbyUI.instance.DisconnectLobbby());
        Assert.True(Until(() => Entries(b) == 2 && Entries(c) == 2 && Entries(a) == 0));
        On(a, () => Assert.True(Get<GameObject>(LobbyUI.instance, "buttons").activeSelf));
        // a's colour 0 is freed, while b's 1 and c's 2 stay taken among the six.
        Assert.Equal(new[] { false, true, true, false, false, false }, On(server, () => MatchMaker.instance.matches[0].colors));
        Assert.True(Until(() => On(b, () => Player.localPlayer.matchHost && LobbyUI.instance.startMatchButton.interactable)));
        On(b, () => LobbyUI.instance.DisconnectLobbby());
        On(c, () => LobbyUI.instance.DisconnectLobbby());
        Assert.True(Until(() => On(server, () => MatchMaker.instance.matchIDs.Count == 0 && MatchMaker.instance.matches.Count == 0)));
    }

    [Fact]
    public void StartCountsDownLocksAndLoadsTheMatch() {
        var id = Lobby();
        On(a, () => LobbyUI.instance.BeginGame());
        // Starting writes the countdown to chat as system lines, the third of them reading 1, and
        // b cannot leave meanwhile.
        Assert.True(Until(() => Chat(b).Length == 3));
        Assert.EndsWith("[System]: Starting game in... 1", Chat(b)[2]);
        On(b, () => Assert.False(LobbyUI.instance.leaveMatchButton.interactable));
        var c = Game.Start("c");
        Assert.True(Until(() => Connected(c)));
        Join(c, id);
        Assert.True(Until(() => On(c, Info) == "Game has already started"));
        Assert.True(Until(() => On(b, () => Get<GameObject>(LobbyUI.instance, "loadingScreen").activeSelf)));
        // b's controller must appear within Until's longer limit of 60, in build scene 2, with the
        // lobby canvas, the Main Camera object and the loading screen gone.
        Assert.True(Until(() => On(b, () => PlayerControler.localInstance != null), 60));
        On(b, () => {
            Assert.Equal("Team_2", PlayerControler.localInstance.tag);
            Assert.Equal(2, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
            Assert.False(Get<Canvas>(LobbyUI.instance, "lobbyCanvas").enabled);
            Assert.False(GameObject.Find("Main Camera"));
            Assert.False(Get<GameObject>(LobbyUI.instance, "loadingScreen").activeSelf);
        });
        Assert.True(Until(() => On(a, () => GameObject.Find("TurnManager(Clone)")
            && Object.FindObjectsOfType<PlayerControler>().Select(p => p.tag).OrderBy(t => t).SequenceEqual(new[] { "Team_1", "Team_2" }))));
    }
}
