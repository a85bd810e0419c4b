/*
 * Holds a player's synced color plus gem and unit counts, and keeps the local player's copy in a
 * static field.
 */
using UnityEngine;
using Mirror;

public class PlayerGameStats : NetworkBehaviour {
    public static PlayerGameStats localInstance;
    [SyncVar]
    public Color color;
    public int gemsAmout;
    public int unitAmout;

    void Start() {
        if (isLocalPlayer) localInstance = this;
    }
}
