/*
 * Starts whole client and server worlds and checks startup from the outside: connecting to the
 * lobby, retrying when no server is up, quitting, the server build, and audio settings. Tests wait
 * on conditions with Until or advance frames with Step, then inspect scenes, objects and log lines
 * inside a world through On.
 */
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : Worlds {
    [Fact]
    public void ClientConnectsAndReachesTheLobby() {
        Connect();
        On(a, () => {
            // Build index 1 is the scene a connected client is expected to reach.
            Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
            Assert.True(Player.localPlayer.isLocalPlayer);
            Assert.NotNull(GameObject.Find("NetworkManager"));
        });
        Assert.True(Logged(a, "--- Client Build ---"));
    }

    [Fact]
    public void WithoutServerTheClientOffersToJoinAgain() {
        a = Game.Start("a");
        // With no server running, the client must end up showing the JoinButton; the loop waits
        // until it appears.
        Assert.True(Until(() => On(a, () => GameObject.Find("JoinButton") != null)));
        On(a, () => {
            Assert.Equal("Can't connect to the Server", Text("LoadingText"));
            Assert.False(Find<Animation>("Loading").isPlaying);
        });
        server = Game.Start("server", batchMode: true);
        On(a, () => GameObject.Find("MainMenu").GetComponent<MainMenu>().JoinServer());
        // Starting the server and calling JoinServer must lead to a connection with no restart of
        // the client.
        Assert.True(Until(() => Connected(a)));
    }

    [Fact]
    public void ExitQuits() {
        a = Game.Start("a");
        Step(2);
        On(a, () => GameObject.Find("MainMenu").GetComponent<MainMenu>().ExitGame());
        Assert.True(a.quit);
    }

    [Fact]
    public void ServerBuildServesTheLobby() {
        server = Game.Start("server", batchMode: true);
        Step(5);
        Assert.True(Logged(server, "--- Server build ---"));
        On(server, () => {
            Assert.True(NetworkServer.active);
            Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
            Assert.NotNull(MatchMaker.instance);
        });
    }

    [Fact]
    public void VolumeFollowsTheSliderAndMusicMutes() {
        Connect();
        On(a, () => {
            // 0.5 is the volume the test expects before the slider is moved.
            Assert.Equal(0.5f, AudioListener.volume);
            Find<UnityEngine.UI.Slider>("VolumeSlider").value = 0.2f;
            Assert.Equal(0.2f, AudioListener.volume);
            SoundManager.instance.MuteMusic();
            Player.localPlayer.ExitToMenu();
        });
        // Doubling gives 1, so world b still reads 0.5 after world a moved its slider.
        Assert.Equal(1f, On(b, () => AudioListener.volume) * 2);
        Step(3);
        On(a, () => {
            // After exiting to the menu exactly one SoundManager must be left, and it must keep
            // the music muted.
            Assert.Single(Object.FindObjectsOfType<SoundManager>());
            Assert.True(Get<AudioSource>(SoundManager.instance, "music").mute);
        });
    }
}
