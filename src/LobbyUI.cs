/*
 * Controls the menu and lobby screens. HostGame and JoinGame hide the menu buttons and pass the
 * request to the local player. The HostSuccess or JoinSuccess callback then either opens the lobby
 * canvas with this player's entry and the match ID, or brings the buttons back. The other methods
 * forward nickname, start and disconnect requests, and toggle the canvases, loading screen, player
 * count and start button. The static instance is only set in Start, so it is null before that
 * runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class LobbyUI : MonoBehaviour {
    public static LobbyUI instance;

    [Header("Main Menu")]
    [SerializeField] private InputField joinMatchInupt;
    [SerializeField] private InputField nicknameInput;
    [SerializeField] private Canvas lobbyCanvas;
    [SerializeField] private Canvas InstructionCanvas;
    [SerializeField] private Text menuInfoText;

    [Header("Lobby")]
    [SerializeField] private Transform playersUI;
    [SerializeField] private GameObject playerPrefabUI;
    [SerializeField] private Text matchIDText;
    [SerializeField] private Text PlayersInRoomText;
    [SerializeField] private GameObject loadingScreen;

    [Header("Buttons")]
    [SerializeField] private GameObject buttons;
    public Button startMatchButton;
    public Button leaveMatchButton;

    private GameObject playerLobbyUI;

    void Start() {
        instance = this;
    }

    public void HostGame() {
        // The buttons are hidden so the request can't be sent twice. HostSuccess brings them back
        // if hosting fails.
        buttons.SetActive(false);
        Player.localPlayer.HostGame();
    }

    public void HostSuccess(bool success, string _matchID) {
        if (success) {
            lobbyCanvas.enabled = true;
            playerLobbyUI = SpawnPlayerUIPrefab(Player.localPlayer);
            matchIDText.text = "MatchID: " + _matchID;

            // The host may start the match. JoinSuccess disables the button for joining players.
            startMatchButton.interactable = true;
        } else {
            buttons.SetActive(true);
        }
    }

    public void JoinGame() {
        if (string.IsNullOrWhiteSpace(joinMatchInupt.text)) {
                MenuInfoSendMessage("Please input a MatchID first");
            return;
        }
        // A match ID must be exactly five characters. Input is upper-cased before it is sent, so
        // lower-case codes are accepted.
        if (joinMatchInupt.text.Length != 5) {
            if (joinMatchInupt.text.Length < 5)
                MenuInfoSendMessage("The MatchID is too short, it should contain 5 characters");
            else
                MenuInfoSendMessage("The MatchID is too long, it should contain 5 characters");
            return;
        }
        buttons.SetActive(false);
        Player.localPlayer.JoinGame(joinMatchInupt.text.ToUpper());
    }


    public void JoinSuccess(bool success, string _matchID, string _errorMessage) {
        if (success) {
            lobbyCanvas.enabled = true;
            playerLobbyUI = SpawnPlayerUIPrefab(Player.localPlayer);
            matchIDText.text = "MatchID: " + _matchID;
            startMatchButton.interactable = false;
        } else {
            MenuInfoSendMessage(_errorMessage);
            buttons.SetActive(true);
        }
    }

    public GameObject SpawnPlayerUIPrefab(Player _player) {
        GameObject newUIPlayer = Instantiate(playerPrefabUI, playersUI);
        newUIPlayer.GetComponent<UIPlayer>().SetPlayerUI(_player);
        _player.myUIPrefab = newUIPlayer.GetComponent<UIPlayer>();
        // playerIndex is treated as 1-based, so player 1 becomes the first child of the list.
        newUIPlayer.transform.SetSiblingIndex(_player.playerIndex - 1);
        return newUIPlayer;
    }

    public void SetNickname() {
        Player.localPlayer.SetNickname(nicknameInput.text);
    }

    public void MenuInfoSendMessage(string _txt) {
        menuInfoText.text = _txt;
        // The info text's animation restarts every time a message is set.
        menuInfoText.GetComponent<Animation>().Play();
    }

    public void BeginGame() {
        Player.localPlayer.StartMatch(3);
    }

    public void SetLobbyCanvas(bool _set) {
        lobbyCanvas.enabled = _set;
    }

    public void SetLoadingScreen(bool _set) {
        loadingScreen.SetActive(_set);
    }

    public void DisconnectLobbby() {
        // A lobby entry exists only after a successful host or join, so leaving without one skips
        // the destroy.
        if (playerLobbyUI) {
            Destroy(playerLobbyUI);
        }
        Player.localPlayer.DisconnectGame();

        buttons.SetActive(true);
        lobbyCanvas.enabled = false;
    }

    public void SetPlayersInRoom(int _count) {
        // The count is shown against a fixed four, so 2 becomes "2/4".
        PlayersInRoomText.text = string.Format("{0}/4", _count);
    }

    public void SetStartButton(bool _set) {
        startMatchButton.interactable = _set;
    }

    public void ExitGame() {
        Application.Quit();
    }

}
