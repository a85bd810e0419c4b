/*
 * A serializable record of one lobby: its ID, the member player objects, a flag per color marking
 * it taken, and whether joining is refused.
 */
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Match 
{
    public string matchID;
    public List<GameObject> players = new List<GameObject>();
    public bool[] colors;
    public bool locked = false;

    public Match(string matchID, GameObject player, bool[] colors, bool locked)
    {
        this.matchID = matchID;
        this.colors = colors;
        players.Add(player);
        this.locked = locked;
    }

    public Match() { }
}
