using Mirror;
using UnityEngine;

public class Headqueaters : NetworkBehaviour {
    [TargetRpc]
    public void LostHeadqueaters() {
        Debug.Log("Lost Headqueaters");
        HudManager.instance.DeactivateButtons();
        HudManager.instance.SetGameFinished(false);
        CmdLostControl(PlayerControler.localInstance, Player.localPlayer);
    }
    [Command]
    private void CmdLostControl(PlayerControler _playerControler, Player _player) {
        _player.lostMatch = true;
        _playerControler.isActiveControler = false;
        _playerControler.DestroyAllUnits();
        _player.RpcCheckMatchStatus();
        NetworkServer.Destroy(gameObject);
    }
}
