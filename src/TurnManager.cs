/*
 * A networked component that gathers players into a list in the order AddPlayer is called.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class TurnManager : NetworkBehaviour
{
    private List<Player> players = new List<Player>();

    public void AddPlayer(Player _player)
    {
        players.Add(_player);
    }
}
