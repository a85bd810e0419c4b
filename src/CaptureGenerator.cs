using Mirror;
using UnityEngine;

public class CaptureGenerator : NetworkBehaviour {
    [SerializeField] private LineRenderer captureLine;
    [SerializeField] private SpriteRenderer image;
    [SerializeField] private SpriteRenderer letter;
    [SerializeField] private SpriteRenderer letterMinimap;
    private float capturePoints;
    private string caputringTeam;
    private PlayerGameStats owner;
    public void AddGems(int _gems) {
        if (owner) {
            owner.gemsAmout += _gems;
        }
    }
    [Command(requiresAuthority = false)]
    public void CmdAddCapturePoints(float _points, string _tag, Color _color, PlayerGameStats _owner) {
        if (capturePoints == 0f) {
            caputringTeam = _tag;
            RpcSetUpLineRendererColor(_color);
        }
        if (!owner) {
            capturePoints += _tag == caputringTeam ? _points : -_points;
        } else {
            capturePoints += _tag != owner.tag ? _points : -_points;
        }
        capturePoints = capturePoints < 0f ? 0f : capturePoints;
        if (capturePoints >= 100f) {
            ServerSetUpGenerator(_color, _owner);
        }
        RpcSetUpLineRenderer(capturePoints);
    }
    [Server]
    private void ServerSetUpGenerator(Color _col, PlayerGameStats _owner) {
        owner = _owner;
        capturePoints = 0f;
        RpcSetUpGenerator(_col, _owner);
        RpcSetUpLineRenderer(0f);
    }
    [ClientRpc]
    private void RpcSetUpGenerator(Color _col, PlayerGameStats _owner) {
        image.color = _col;
        letter.color = _col;
        letterMinimap.color = _col;
        owner = _owner;
    }
    [ClientRpc]
    private void RpcSetUpLineRenderer(float _capturePoints) {
        captureLine.SetPosition(1, new Vector3(_capturePoints / 100f, 0f, 0f));
    }
    [ClientRpc]
    private void RpcSetUpLineRendererColor(Color _color) {
        captureLine.startColor = captureLine.endColor = _color;
    }
}
