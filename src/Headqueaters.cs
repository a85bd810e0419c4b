public class Headqueaters : Mirror.NetworkBehaviour {
    [Mirror.TargetRpc]
    public void LostHeadqueaters() {
        UnityEngine.Debug.Log("Lost Headqueaters");
        HudManager.instance.DeactivateButtons();
        HudManager.instance.SetGameFinished(false);
        CmdLostControl(PlayerControler.localInstance, Player.localPlayer);
    }
    [Mirror.Command]
    private void CmdLostControl(PlayerControler _playerControler, Player _player) {
        _player.lostMatch = true;
        _playerControler.isActiveControler = false;
        _playerControler.DestroyAllUnits();
        _player.RpcCheckMatchStatus();
        Mirror.NetworkServer.Destroy(gameObject);
    }
}
