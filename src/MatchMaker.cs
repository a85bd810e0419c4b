/*
 * A server-side registry of lobbies, held in two Mirror SyncLists that are kept in step. Hosting
 * and joining add players. A disconnect either deletes an emptied match with its scene or makes
 * the first remaining player host. BeginGame locks a match, spawns a turn manager tied to it and
 * starts each member. A static instance set in Start exposes the registry, and string IDs become
 * Guids through an MD5 hash.
 */
using Mirror;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MatchMaker : NetworkBehaviour
{
    public static MatchMaker instance;

    /// <summary>
    /// Both lists must change together, because existence checks read matchIDs while the records
    /// live in matches.
    /// </summary>
    public readonly SyncList<Match> matches = new SyncList<Match>();
    public readonly SyncList<string> matchIDs = new SyncList<string>();

    [SerializeField] GameObject turnManagerPrefab = default;

    private void Start()
    {
        instance = this;
    }

    // Server

    public bool HostGame(string _matchID, GameObject _player, out int playerIndex)
    {
        // Callers get -1 when the ID is already taken, and a successful host is always index 1.
        playerIndex = -1;

        if (!matchIDs.Contains(_matchID))
        {
            matchIDs.Add(_matchID);
            // Six color slots start false (free), and PlayerDisconnected clears the leaving
            // player's slot by colorNumber.
            matches.Add(new Match(_matchID, _player, new bool[6], false));
            Debug.Log("Match generated");
            playerIndex = 1;
            return true;
        }
        else
        {
            Debug.Log("This macth Id already exits");
            return false;
        }
    }

    public (bool, string) JoinGame(string _matchID, GameObject _player, out int _playerIndex)
    {
        _playerIndex = -1;

        if (matchIDs.Contains(_matchID))
        {
            for (int i = 0; i < matches.Count; i++)
            {
                if (matches[i].matchID == _matchID)
                {
                    // Locked matches are refused first; after that, more than three existing
                    // players counts as full, so a lobby holds at most four.
                    if (matches[i].locked)
                    {
                        Debug.Log(string.Format("This match is locked == {0}", matches[i].locked));
                        return (false, "Game has already started");
                    }
                    else if (matches[i].players.Count > 3)
                    {
                        Debug.Log(string.Format("This match is full == {0}", matches[i].locked));
                        return (false, "There is no more room in lobby");
                    }

                    // Counts up from 1 through the other players' indices in ascending order, so the
                    // newcomer gets the lowest free one. Existing indices 1 and 3 give the newcomer 2.
                    _playerIndex = 1;
                    
                    foreach (int index in matches[i].players.Select(player => player.GetComponent<Player>().playerIndex).OrderBy(index => index))
                    {
                        if (index == _playerIndex) _playerIndex++;
                    }

                    matches[i].players.Add(_player);
                    break;
                }
            }
        }
        else
        {
            Debug.Log("Match joined");
            return (false, "Couldn't find a match with this Match ID");
        }

        Debug.Log("Match joined");
        return (true, "Match joined");
    }

    public void PlayerDisconnected(Player _player, string _matchID)
    {
        for (int i = 0; i < matches.Count; i++)
        {
            if (matches[i].matchID == _matchID)
            {
                // Removing the player and freeing its color lets a later joiner take that color.
                int playerIndexPosInList = matches[i].players.IndexOf(_player.gameObject);
                matches[i].players.RemoveAt(playerIndexPosInList);
                matches[i].colors[_player.colorNumber] = false;

                Debug.Log(string.Format("Player disconnected from match {0} | {1} players remaining", _matchID, matches[i].players.Count));

                // An empty match is dropped from both lists; otherwise the player at position 0
                // becomes host.
                if (matches[i].players.Count == 0)
                {
                    Debug.Log("No more players in match " + _matchID + ", delating match");
                    matches.RemoveAt(i);
                    matchIDs.Remove(_matchID);


                    // The scene exists only once BeginGame has created it, so lobbies that never
                    // started skip the unload.
                    if (SceneManager.GetSceneByName("Match " + _matchID).IsValid() == true)
                    {
                        SceneManager.UnloadSceneAsync("Match " + _matchID);
                    }
                    break;
                }
                else
                {
                    matches[i].players[0].GetComponent<Player>().ServerSetMatchHost();
                    break;
                }
            }
        }
    }

    public void BeginGame(string _matchID)
    {
        // The turn manager gets the same Guid as the match through NetworkMatch, which associates
        // it with this match's players.
        GameObject newTurnManager = Instantiate(turnManagerPrefab);
        NetworkServer.Spawn(newTurnManager);
        NetworkMatch networkMatch = newTurnManager.GetComponent<NetworkMatch>();
        networkMatch.matchId = _matchID.ToGuid();
        TurnManager turnManager = newTurnManager.GetComponent<TurnManager>();

        SceneManager.CreateScene("Match " + _matchID);

        for (int i = 0; i < matches.Count; i++)
        {
            if (_matchID == matches[i].matchID)
            {
                // Locking makes JoinGame refuse later joiners, and each member is then added to
                // the turn manager in list order before being started.
                matches[i].locked = true;

                foreach (GameObject playerObject in matches[i].players)
                {
                    var player = playerObject.GetComponent<Player>();

                    turnManager.AddPlayer(player);

                    player.TargetStartGame();
                }
                break;
            }
        }
    }

    public void LockMatch(string _matchID)
    {
        // GetMyMatch returns null for an unknown ID, so callers must pass an existing match ID.
        GetMyMatch(_matchID).locked = true;
    }

    public bool CheckWinCondition(Player _player)
    {
        // Returns false as soon as a player who has not lost carries a different tag from _player.
        // Players sharing _player's tag are skipped, so they count as one side. With tags A, A and
        // B where B has lost, an A player who has not lost wins.
        foreach (GameObject player in GetMyMatch(_player.matchID).players)
        {
            if (!player.GetComponent<Player>().lostMatch && !_player.CompareTag(player.tag))
            {
                Debug.Log(_player.name + " still didn't win the game");
                return false;
            }
        }
        if (!_player.lostMatch)
        {
            Debug.Log(_player.name + " wins the game");
            return true;
        }
        return false;
    }

    public static string GetRandomMatchID()
    {
        string _id = string.Empty;

        for (int i = 0; i < 5;i++)
        {
            // Values 0–25 add 65 to give 'A'–'Z', and values 26–35 give the digits 0–9. For
            // example, 2 becomes 'C' and 30 becomes '4'. Uniqueness is left to HostGame.
            int random = UnityEngine.Random.Range(0, 36);

            if (random < 26) _id += (char)(random + 65);
            else _id += (random - 26).ToString();
        }

        Debug.Log("Random Match Id: " + _id);

        return _id;
    }

    // Player Match Property Exetensions
    public Match GetMyMatch(string _matchID)
    {
        // A linear search that returns null when no record has the ID.
        for (int i = 0; i < matches.Count; i++)
        {
            if (matches[i].matchID == _matchID)
            {
                return matches[i];
            }
        }
        return null;
    }

    public bool CheckMatchLockedStatus(string _matchID)
    {
        // An unknown ID is reported as unlocked.
        return GetMyMatch(_matchID) == null ? false : GetMyMatch(_matchID).locked;
    }
}

public static class MatchExtansions
{
    public static System.Guid ToGuid(this string id)
    {
        // MD5 gives the 16 bytes that Guid's byte constructor needs, so the same string and
        // encoding always yield the same Guid.
        var provider = new System.Security.Cryptography.MD5CryptoServiceProvider();
        var inputBytes = System.Text.Encoding.Default.GetBytes(id);

        return new System.Guid(provider.ComputeHash(inputBytes));
    }
}
