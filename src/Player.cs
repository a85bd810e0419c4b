/*
 * Networked lobby player built on Mirror. The owning client sends commands, the server asks the
 * MatchMaker singleton to host, join, lock or start a match, and target or client RPCs push the
 * results back into the lobby UI. Hosting or joining stores the match ID both in a SyncVar and, as
 * a Guid, in the NetworkMatch component, which groups this object with others of the same match.
 * Starting runs a chat countdown, loads the match scene additively on each client, then has the
 * server spawn an owned player controller in that match's scene. Colors, teams, nicknames, chat
 * and player-count polling use the same command-then-RPC round trip.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Player : NetworkBehaviour
{
    [SerializeField] private Camera myCamera;
    [SerializeField] private GameObject playerControlerPrefab;
    [HideInInspector] public UIPlayer myUIPrefab;
    /// <summary>
    /// Six selectable colors. colorNumber always wraps within 0..5 to index both this array and the
    /// match's colors occupancy flags.
    /// </summary>
    [SerializeField] private Color[] colorsTable = new Color[6];

    /// <summary>
    /// Set in OnStartClient to the client's own Player. OnStopClient and RpcCheckMatchStatus route
    /// through it, so it must be assigned before they run.
    /// </summary>
    public static Player localPlayer;
    private PlayerGameStats playerGameStats;

    [Header("Match Data")]
    [SyncVar] public string matchID;
    [SyncVar] public int playerIndex;
    /// <summary>
    /// On clients the hook rewrites this object's tag to Team_&lt;id&gt;, which SetPlayersInRoom
    /// later reads through CompareTag.
    /// </summary>
    [SyncVar(hook = nameof(SetTag))] public int teamID;
    [SyncVar] public int colorNumber;
    [SyncVar(hook = nameof(ChangeUIPlayerName))] public string nickname;
    [SyncVar] public bool lostMatch;

    /// <summary>
    /// Server-side flag set once this client reports that the match scene has finished loading.
    /// </summary>
    private bool matchReady;
    /// <summary>
    /// Not synced: the server sets it in CmdHostGame or ServerSetMatchHost, and the owning client
    /// sets its own copy through the RPCs.
    /// </summary>
    public bool matchHost;
    [SyncVar, HideInInspector] public Color color;

    private NetworkMatch networkMatch;

    private GameObject playerLobbyUI;

    void Awake()
    {
        playerGameStats = GetComponent<PlayerGameStats>();
        networkMatch = GetComponent<NetworkMatch>();
    }

    public override void OnStartClient()
    {
        // The owner restores its nickname and starts polling. Every other client only adds a lobby
        // entry for this player.
        if (isLocalPlayer)
        {
            localPlayer = this;

            // Only pure clients restore a saved nickname, and blank or whitespace values are
            // ignored.
            if (isClientOnly && !string.IsNullOrWhiteSpace(PlayerPrefs.GetString(nameof(nickname))))
            {
                SetNickname(PlayerPrefs.GetString(nameof(nickname)));
            }

            // Asks the server for the player count every 0.75 s until StopRefreshingPlayersInRoom
            // cancels it.
            InvokeRepeating(nameof(UpdatePlayersInRoomNumber), 0.0f, 0.75f);
        }
        else
        {
            // Kept so ClientDisconnectGame can destroy this entry when the player leaves.
            playerLobbyUI = LobbyUI.instance.SpawnPlayerUIPrefab(this);
        }
    }

    public override void OnStopClient()
    {
        // Before cleanup, asks the server through the local player whether a locked match has now
        // been decided.
        localPlayer.CheckMatchStatus();
        Debug.Log("Client stops");
        ClientDisconnectGame();
    }

    public override void OnStopServer()
    {
        Debug.Log("Client stops on server");
        ServerDisconnectGame();
    }

    //Host Game
    public void HostGame()
    {
        string matchID = MatchMaker.GetRandomMatchID();
        CmdHostGame(matchID, this);
    }
    [Command]
    void CmdHostGame(string _matchID, Player _player)
    {
        _player = this;    // the command acts on the sender's own player, whatever object it names
        // On failure the out index is ignored, and the client is told with the existing index and
        // team.
        if (MatchMaker.instance.HostGame(_matchID, gameObject, out int newPlayerIndex))
        {
            matchID = _matchID;
            Debug.Log("<color=green>Game hosted successed</color>");
            networkMatch.matchId = _matchID.ToGuid();    //it gets this match ID from the server to know wichi geme should be sync.
            _player.playerIndex = newPlayerIndex;
            // Teams follow join order, so the host normally gets index 1 and therefore team 1.
            _player.teamID = GetTeamID(_player.playerIndex);
            _player.matchHost = true;
            SetPlayerColor(_player, _matchID);
            // The values travel in the reply so the owning client has them immediately, without
            // waiting for SyncVar updates.
            TargetHostGame(true, _matchID, playerIndex, _player.teamID);
        }
        else
        {
            Debug.Log("<color=red>Game hosted failed</color>");
            TargetHostGame(false, _matchID, playerIndex, _player.teamID);
        }
    }

    [TargetRpc]
    void TargetHostGame(bool success, string _matchID, int _playerIndex, int _teamID)
    {
        playerIndex = _playerIndex;
        // On failure matchID keeps its old value, but the index, team and tag are still
        // overwritten.
        if (success) matchID = _matchID;
        teamID = _teamID;
        tag = $"Team_{teamID}";
        matchHost = success;
        Debug.Log($"MatchID: {matchID} == {_matchID}");
        LobbyUI.instance.HostSuccess(success, _matchID);
    }
    //End Host game

    //Join Game
    public void JoinGame(string _inputMatchID) 
    {
        CmdJoinGame(_inputMatchID, this); 
    }

    [Command]
    void CmdJoinGame(string _matchID, Player _player) 
    {
        _player = this;    // the command acts on the sender's own player, whatever object it names
        (bool success, string error) = MatchMaker.instance.JoinGame(_matchID, gameObject, out int newPlayerIndex);
        if (success)
        {
            matchID = _matchID;
            Debug.Log("<color=green>Game joined successed</color>");
            _player.playerIndex = newPlayerIndex;
            SetPlayerColor(_player, _matchID);
            _player.teamID = GetTeamID(_player.playerIndex);
            _player.matchHost = false;
            networkMatch.matchId = _matchID.ToGuid();
            TargetJoinGame(true, _matchID, playerIndex, _player.teamID, error);
        }
        else
        {
            Debug.Log("<color=red>Game joined failed</color>");
            TargetJoinGame(false, _matchID, playerIndex, _player.teamID, error);
        }
    }

    [TargetRpc]
    void TargetJoinGame(bool success, string _matchID, int _playerIndex, int _teamID, string _errorMessage)
    {
        playerIndex = _playerIndex;
        if (success) matchID = _matchID;
        teamID = _teamID;
        tag = $"Team_{teamID}";
        matchHost = false;
        Debug.Log($"MatchID: {matchID} == {_matchID}");
        LobbyUI.instance.JoinSuccess(success, _matchID, _errorMessage);
    }

    //End Join game

    //Set Match Host
    [Server]
    public void ServerSetMatchHost() {
        matchHost = true;
        RpcSetMatchHost();
    }
    [ClientRpc]
    void RpcSetMatchHost() {
        // Only the client that owns this player updates its flag and enables the start button.
        if (hasAuthority) matchHost = true;
        if (hasAuthority)
        {
            LobbyUI.instance.startMatchButton.interactable = true;
        }
    }

    //End Set match host

    //Disconnect form game

    public void DisconnectGame()
    {
        CmdDisconnectGame();
    }

    [Command]
    void CmdDisconnectGame()
    {
        ServerDisconnectGame();

    }

    [Server]
    void ServerDisconnectGame()
    {
        MatchMaker.instance.PlayerDisconnected(this, matchID);
        // Resetting the Guid detaches the object from its former match's visibility group.
        networkMatch.matchId = string.Empty.ToGuid();
        matchID = string.Empty;
        RpcDisconnectGame();
    }

    [ClientRpc]
    void RpcDisconnectGame()
    {
        ClientDisconnectGame();
    }

    void ClientDisconnectGame()
    {
        // Only remote players have a lobby entry, so for the local player this does nothing.
        if (playerLobbyUI)
        {
            Destroy(playerLobbyUI);
        }

    }

    public void ExitToMenu()
    {
        // Stopping the client fires OnStopClient, which performs the disconnect cleanup.
        var networkManager = GameObject.Find("NetworkManager").GetComponent<NetworkManager>();

        networkManager.StopClient();
    }

    //End disconnect from game

    //Starting Match
    public async void StartMatch(int _timer) 
    {
        // Locks the match through MatchMaker, then disables every client's leave button and stops
        // polling before the countdown.
        CmdLockMatch();
        CmdSetLeaveButtonOff();
        // With _timer 3 the chat shows 3, 2 and 1 one second apart, and CmdStartGame is sent one
        // second after the last message.
        for (int i = _timer; i > 0; i--)
        {
            SendMessageOnChat($"Starting game in... {i}", true);
            await Task.Delay(1000);
        }

        CmdStartGame();
    }

    [Command]
    void CmdLockMatch() { MatchMaker.instance.LockMatch(matchID); }

    [Command]
    void CmdSetLeaveButtonOff() { SetLeaveButtonOff(); }

    [ClientRpc]
    void SetLeaveButtonOff() { LobbyUI.instance.leaveMatchButton.interactable = false; StopRefreshingPlayersInRoom(); }

    [Command]
    void CmdStartGame()
    {
        MatchMaker.instance.BeginGame(matchID);
        Debug.Log("<color=green>Game Started</color>");
    }

    [TargetRpc]
    public void TargetStartGame()
    {
        Debug.Log($"Starting match with matchID: {matchID}");
        // Build index 2 is loaded additively on top of the lobby scene.
        StartCoroutine(LoadMatchScene(2));
    }

    IEnumerator LoadMatchScene(int _sceneID)
    {
        LobbyUI.instance.SetLoadingScreen(true);

        // The loading screen stays up for a fixed four seconds before loading begins.
        yield return new WaitForSeconds(4);

        var loadingOperation = SceneManager.LoadSceneAsync(_sceneID, LoadSceneMode.Additive);

        while (!loadingOperation.isDone) { yield return null; }

        // Scene slot 1 is the newly added scene when only the lobby was loaded. Making it active
        // sends objects created later into it.
        SceneManager.SetActiveScene(SceneManager.GetSceneAt(1));

        // Waits until the switch is actually reported before telling the server this client is
        // ready.
        while (SceneManager.GetSceneAt(1) != SceneManager.GetActiveScene()) { yield return null; }

        CmdSetMatchReady(true);
    }

    [Command]
    void CmdSetMatchReady(bool _set) {
        // Records this player's readiness, then ANDs in every match player's flag. For example, if
        // one of three players has not loaded, matchReady ends false. The loop body runs once, and
        // SetUpPlayerforMatch is then called for this player.
        matchReady = _set;

        while (true)
        {
            foreach (GameObject player in MatchMaker.instance.GetMyMatch(matchID).players)
            {
                matchReady = player.GetComponent<Player>().matchReady ? matchReady : false;
            }
            break;
        }

        SetUpPlayerforMatch();
    }

    [TargetRpc]
    void SetUpPlayerforMatch() 
    {
        // Requests the controller, then hides the loading screen, the lobby canvas and the lobby's
        // main camera.
        CmdCreatPlayerControler(tag);
        LobbyUI.instance.SetLoadingScreen(false);
        LobbyUI.instance.SetLobbyCanvas(false);
        Camera.main.gameObject.SetActive(false);
    }

    [Command]
    void CmdCreatPlayerControler(string _tag) 
    {
        GameObject instance = Instantiate(playerControlerPrefab, transform.position, transform.rotation);

        // Requires a server scene named "Match <matchID>" so the controller lives with the rest of
        // that match.
        SceneManager.MoveGameObjectToScene(instance, SceneManager.GetSceneByName("Match " + matchID));

        // Copying the Guid keeps the controller visible only within the same match.
        instance.GetComponent<NetworkMatch>().matchId = networkMatch.matchId;

        // Passing connectionToClient gives the owning client authority over the controller.
        NetworkServer.Spawn(instance, connectionToClient);

        SetUpPlayerControler(instance, tag);    // the server's team tag, whatever the client sends
    }

    [ClientRpc]
    void SetUpPlayerControler(GameObject _playerControler, string _tag)
    {
        // Runs on every client so all copies of the controller carry the same team tag.
        _playerControler.tag = _tag;
    }

    //Player color
    void SetPlayerColor(Player _player, string _matchID)
    {
        // Starts at playerIndex - 1 and walks forward, wrapping 5 to 0, to the first free slot.
        // For example, index 2 with slots 1 and 2 taken ends at 3.
        _player.colorNumber = playerIndex - 1;
        while (MatchMaker.instance.GetMyMatch(_matchID).colors[colorNumber] == true)
        {
            _player.colorNumber += 1;
            if (_player.colorNumber > 5)  _player.colorNumber = 0;
            if (_player.colorNumber < 0)  _player.colorNumber = 5;
        }
        
        // Marks the chosen slot as taken so later joiners skip it.
        MatchMaker.instance.GetMyMatch(_matchID).colors[colorNumber] = true;
    }

    public void ChangeColor(int i)
    {
        CmdChangeColor(i);
    }

    [Command(requiresAuthority = false)]
    void CmdChangeColor(int i)
    {
        // Does nothing if this player's match is not known to MatchMaker.
        if (MatchMaker.instance.GetMyMatch(matchID) == null) return;

        // Frees the current slot first, then steps by i with wraparound to the next unused slot.
        // With a step of 1 or -1 it can at worst return to its own slot.
        MatchMaker.instance.GetMyMatch(matchID).colors[colorNumber] = false;

        while (true)
        {
            colorNumber += i;
            if (colorNumber > 5) colorNumber = 0;
            if (colorNumber < 0) colorNumber = 5;

            if (MatchMaker.instance.GetMyMatch(matchID).colors[colorNumber] == true)
            { 
                continue; 
            }
            else
            {
                break; 
            }
        }

        MatchMaker.instance.GetMyMatch(matchID).colors[colorNumber] = true;

        // Applies the new color to the game stats and to this player's lobby entry on every
        // client.
        playerGameStats.color = colorsTable[colorNumber];
        ChangeColorImageUI(colorsTable[colorNumber]);
    }

    [ClientRpc]
    void ChangeColorImageUI(Color _color) { myUIPrefab.colorImageUI.color = _color; }
    //end color

    //change team
    int GetTeamID(int _playerIndex)
    {
        // Odd indexes go to team 1 and even indexes to team 2. Any index outside 1..4 yields 0
        // with a warning.
        switch (_playerIndex)
        {
            case 1:
                return 1;
            case 2:
                return 2;
            case 3:
                return 1;
            case 4:
                return 2;
            default:
                Debug.LogWarning($"Trying to get a teamID with wrong playerIndex: {_playerIndex}");
                return 0;
        }
    }

    public void ChangeTeam() { CmdChangeTeam(); }

    [Command]
    void CmdChangeTeam()
    {
        // Any team other than 1, including 0, becomes 1.
        if (teamID == 1) teamID = 2;
        else teamID = 1;

        // The tag follows through the teamID hook, while this RPC updates only the lobby label.
        ChangeTeamUI(teamID);
    }

    [ClientRpc]
    void ChangeTeamUI(int _teamID) { myUIPrefab.teamID.text = $"Team {_teamID}"; }

    void SetTag(int oldTeamID, int newTeamID)
    {
        tag = $"Team_{newTeamID}";
    }
    //end change team

    //ChatMessage
    public void SendMessageOnChat(string _text, bool _systemMessage) { CmdSendMessageOnChat(_text, _systemMessage, string.IsNullOrWhiteSpace(nickname) ? $"Player {playerIndex}" : nickname); }

    /// <summary>
    /// The nickname argument is computed on the sending client and falls back to "Player
    /// &lt;index&gt;" when none is set. System messages replace it with a [System] prefix.
    /// </summary>
    [Command]
    void CmdSendMessageOnChat(string _text, bool _systemMessage, string _nickname) { RpcSendMessageOnChat(_systemMessage ? $"[System]: {_text}" : $"({_nickname}): {_text}"); }

    /// <summary>
    /// Each client stamps the message with its own local time in HH:mm.
    /// </summary>
    [ClientRpc]
    void RpcSendMessageOnChat(string _text) { ChatManager.instance.SendChatMessage($"[{System.DateTime.Now.ToString("HH:mm")}] {_text}"); }
    //End messafge chat

    //nickname, keep it after leave the game
    public void SetNickname(string _newNickname) 
    {
        // Blank names and names over 18 characters are rejected with a menu message and are
        // neither sent nor saved.
        if (string.IsNullOrWhiteSpace(_newNickname))
        {
            LobbyUI.instance.MenuInfoSendMessage("Hey you, please provide a correct name");
            return;
        }
        if (_newNickname.Length > 18)
        {
            LobbyUI.instance.MenuInfoSendMessage("Hey you, it looks like your name is too long, the name should contain up to 18 characters");
            return;
        }
        LobbyUI.instance.MenuInfoSendMessage("Hi " + _newNickname + ", welcome to Space Fights");
        CmdSetNickname(_newNickname);
        // Saved locally so OnStartClient can restore it on the next connection.
        PlayerPrefs.SetString(nameof(nickname), _newNickname);
    }
    [Command]
    void CmdSetNickname(string _newNickname) { nickname = _newNickname; }

    /// <summary>
    /// Reads the field rather than the hook argument, and skips players that have no lobby entry
    /// yet.
    /// </summary>
    void ChangeUIPlayerName(string oldNickname, string newNickname)
    {
        if (myUIPrefab) {
            myUIPrefab.nickname.text = nickname;
        }
    }

    //End nickname

    //PlayerInRoom Number List
    void UpdatePlayersInRoomNumber() { if (matchID != string.Empty && isClientOnly) CmdGetPlayersInRoomNumber(matchID); }

    /// <summary>
    /// Reached only from UpdatePlayersInRoomNumber, which skips empty match IDs and host clients.
    /// </summary>
    [Command]
    void CmdGetPlayersInRoomNumber(string _matchID) { SetPlayersInRoom(MatchMaker.instance.GetMyMatch(_matchID).players); }

    [TargetRpc]
    void SetPlayersInRoom(List<GameObject> _players)
    {
        Debug.Log($"Refresh Players in Room Number");
        LobbyUI.instance.SetPlayersInRoom(_players.Count);

        // Enables start only for the host when at least two players include one tagged Team_1 and
        // one tagged Team_2. Two players both on team 1 leave it disabled, because the inner
        // search finds no Team_2 and the outer loop breaks.
        if(matchHost && _players.Count >= 2)
        {
            foreach(GameObject playerTeamOne in _players)
            {
                if(playerTeamOne.CompareTag("Team_1"))
                {
                    foreach (GameObject playerTeamTwo in _players)
                    {
                        if(playerTeamTwo.CompareTag("Team_2"))
                        {
                            LobbyUI.instance.SetStartButton(true);
                            return;
                        }
                    }
                    break;
                }
            }
            LobbyUI.instance.SetStartButton(false);
        }
        else
        {
            LobbyUI.instance.SetStartButton(false);
        }
    }

    /// <summary>
    /// Stops the repeating poll started in OnStartClient.
    /// </summary>
    public void StopRefreshingPlayersInRoom() { CancelInvoke(nameof(UpdatePlayersInRoomNumber)); }
    //End player room

    //check for matchStatus
    [ClientRpc]
    public void RpcCheckMatchStatus()
    {
        // Each client routes the check through its own local player, because commands must be sent
        // from an owned object.
        localPlayer.CheckMatchStatus();
    }

    void CheckMatchStatus()
    {
        // Host clients skip this, so only connected pure clients query the server.
        if (NetworkClient.active && isClientOnly)
        {        
            CmdCheckMatchStatus();
        }
    }

    [Command]
    void CmdCheckMatchStatus()
    {
        // Only a locked match is judged, and the verdict is sent back to this player's owner.
        if (MatchMaker.instance.CheckMatchLockedStatus(matchID))
        {
            FinishMatch(MatchMaker.instance.CheckWinCondition(this));
        }
    }

    [TargetRpc]
    public void FinishMatch(bool _victory)
    {
        Debug.Log($"Check win condition, {_victory}");
        // A loss triggers no HUD change here.
        if (_victory)
        {
            HudManager.instance.SetGameFinished(true);
        }
    }

}
