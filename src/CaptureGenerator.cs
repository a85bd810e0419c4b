public class CaptureGenerator : Mirror.NetworkBehaviour {
    [UnityEngine.SerializeField] private UnityEngine.LineRenderer captureLine;
    [UnityEngine.SerializeField] private UnityEngine.SpriteRenderer image;
    [UnityEngine.SerializeField] private UnityEngine.SpriteRenderer letter;
    [UnityEngine.SerializeField] private UnityEngine.SpriteRenderer letterMinimap;
    private float capturePoints;
    private string caputringTeam;
    private PlayerGameStats owner;
    public void AddGems(int _gems) {
        if (owner) {
            owner.gemsAmout += _gems;
        }
    }
    [Mirror.Command(requiresAuthority = false)]
    public void CmdAddCapturePoints(float _points, string _tag, UnityEngine.Color _color, PlayerGameStats _owner) {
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
            CmdSetUpGenerator(_color, _owner);
        }
        RpcSetUpLineRenderer(capturePoints);
    }
    [Mirror.Server]
    private void CmdSetUpGenerator(UnityEngine.Color _col, PlayerGameStats _owner) {
        owner = _owner;
        capturePoints = 0f;
        RpcSetUpGenerator(_col, _owner);
        RpcSetUpLineRenderer(0f);
    }
    [Mirror.ClientRpc]
    private void RpcSetUpGenerator(UnityEngine.Color _col, PlayerGameStats _owner) {
        image.color = _col;
        letter.color = _col;
        letterMinimap.color = _col;
        owner = _owner;
    }
    [Mirror.ClientRpc]
    private void RpcSetUpLineRenderer(float _capturePoints) {
        captureLine.SetPosition(1, new UnityEngine.Vector3(_capturePoints / 100f, 0f, 0f));
    }
    [Mirror.ClientRpc]
    private void RpcSetUpLineRendererColor(UnityEngine.Color _color) {
        captureLine.startColor = captureLine.endColor = _color;
    }
}
