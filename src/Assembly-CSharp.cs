public class Building : UnityEngine.MonoBehaviour {
    public int health;
    [UnityEngine.SerializeField] private UnityEngine.SpriteRenderer image;
    [UnityEngine.SerializeField] private UnityEngine.SpriteRenderer letter;
    [UnityEngine.SerializeField] private UnityEngine.SpriteRenderer letterMinimap;
    public void SetUpBuilding(UnityEngine.Color _col, string _tag) {
        tag = _tag;
        image.color = _col;
        letter.color = _col;
        letterMinimap.color = _col;
        UnityEngine.ParticleSystem.MainModule main = GetComponent<UnityEngine.ParticleSystem>().main;
        main.startColor = _col;
        GetComponent<Damageable>().SetUpHealth(health);
    }
}
public class Bullet : UnityEngine.MonoBehaviour {
    [UnityEngine.SerializeField] private float moveSpeed;
    [UnityEngine.SerializeField] private UnityEngine.SpriteRenderer sprite;
    private UnityEngine.GameObject target;
    private void Start() {
        Destroy(gameObject, 1f);
    }
    private void Update() {
        if (target) {
            transform.position += (target.transform.position - transform.position).normalized * moveSpeed * UnityEngine.Time.deltaTime;
            if (UnityEngine.Vector3.Distance(target.transform.position, transform.position) < 0.5f) {
                Destroy(gameObject);
            }
        } else {
            Destroy(gameObject);
        }
    }
    public void SetUp(UnityEngine.Color _color, UnityEngine.GameObject _target) {
        target = _target;
        sprite.color = _color;
        UnityEngine.ParticleSystem.MainModule main = GetComponent<UnityEngine.ParticleSystem>().main;
        main.startColor = _color;
    }
}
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
public class Clicker : UnityEngine.MonoBehaviour {
    public float alphaColor;
    private void Update() {
        foreach (UnityEngine.Transform child in transform) {
            UnityEngine.SpriteRenderer spriteRenderer = child.GetComponent<UnityEngine.SpriteRenderer>();
            UnityEngine.Color color = spriteRenderer.color;
            color.a = alphaColor;
            spriteRenderer.color = color;
        }
    }
    public void SetColor(UnityEngine.Color _newColor) {
        foreach (UnityEngine.Transform child in transform) {
            child.GetComponent<UnityEngine.SpriteRenderer>().color = _newColor;
        }
    }
}
public class Damageable : Mirror.NetworkBehaviour {
    [UnityEngine.SerializeField, Mirror.SyncVar(hook="OnHealthChange")]
    private int health;
    [UnityEngine.SerializeField, Mirror.SyncVar] private System.Nullable<int> maxHealth;
    private UnityEngine.ParticleSystem ps;
    private UnityEngine.Animation anim;
    [UnityEngine.SerializeField] private HealthBar myHealthBar;
    public UnityEngine.SpriteRenderer markedCircle;
    public string name;
    private void Start() {
        if (isClientOnly) {
            StartCoroutine(AddObjectToDamageable());
        }
        anim = GetComponent<UnityEngine.Animation>();
        ps = GetComponent<UnityEngine.ParticleSystem>();
    }
    private System.Collections.IEnumerator AddObjectToDamageable() {
        while (!PlayerControler.localInstance) {
            yield return null;
        }
        PlayerControler.localInstance.damageable.Add(this);
    }
    public void SetUpHealth(int _health) {
        if (hasAuthority) {
            CmdSetUpHealth(_health);
        }
    }
    [Mirror.Command]
    private void CmdSetUpHealth(int _health) {
        maxHealth = _health;
        health = _health;
    }
    [Mirror.Command(requiresAuthority = false)]
    public void CmdTakeDamage(int _damage) {
        health = health - _damage;
        if (health <= 0 && health + _damage > 0) {
            if (GetComponent<Headqueaters>()) {
                GetComponent<Headqueaters>().LostHeadqueaters();
                return;
            }
            Mirror.NetworkServer.Destroy(gameObject);
        }
    }
    public void OnHealthChange(int oldHealth, int newHealth) {
        if (maxHealth.HasValue) {
            ps.Play();
            myHealthBar.SetHealthBar((float)newHealth / (float)maxHealth.Value);
        }
    }
}
public class GameManager : UnityEngine.MonoBehaviour {
    public static GameManager instance;
    private void Awake() {
        instance = this;
    }
}
public class Generator : Mirror.NetworkBehaviour {
    public void AddGems(int _gems) {
        if (hasAuthority) {
            PlayerGameStats.localInstance.gemsAmout += _gems;
        }
    }
}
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
public class HealthBar : UnityEngine.MonoBehaviour {
    [UnityEngine.SerializeField] private UnityEngine.Gradient colorGradient;
    private UnityEngine.LineRenderer healthLine;
    private void Start() {
        healthLine = GetComponent<UnityEngine.LineRenderer>();
    }
    public void SetHealthBar(float percentage) {
        healthLine.SetPosition(1, new UnityEngine.Vector3(percentage, 0f, 0f));
        UnityEngine.Color color = colorGradient.Evaluate(percentage);
        healthLine.startColor = color;
        healthLine.endColor = color;
    }
}
public class HudManager : UnityEngine.MonoBehaviour {
    public static HudManager instance;
    public UnityEngine.UI.Text gemsAmout;
    public UnityEngine.UI.Text unitAmout;
    public UnityEngine.Animation noGemsAnim;
    public UnityEngine.Animation unitLimitAnim;
    public UnityEngine.Animation generatorLimtAnim;
    [UnityEngine.Header("Ingame Menu")] public UnityEngine.GameObject menu;
    public UnityEngine.GameObject gameFinished;
    public UnityEngine.UI.Text gameFinishedText;
    [UnityEngine.SerializeField] private System.Collections.Generic.List<UnityEngine.UI.Image> Buttons;
    [UnityEngine.SerializeField] private UnityEngine.Color[] colors;
    public UnityEngine.UI.Text[] savedUnitsAmout = new UnityEngine.UI.Text[3];
    private void Awake() {
        instance = this;
    }
    private void Start() {
        foreach (UnityEngine.UI.Image button in Buttons) {
            button.color = PlayerGameStats.localInstance.color;
        }
    }
    private void Update() {
        gemsAmout.text = PlayerGameStats.localInstance.gemsAmout.ToString();
        unitAmout.text = PlayerGameStats.localInstance.unitAmout.ToString() + "/150";
        for (int i = 0; i < savedUnitsAmout.Length; i++) {
            if (PlayerControler.localInstance) {
                savedUnitsAmout[i].text = PlayerControler.localInstance.savedUnits[i].Count.ToString();
            }
        }
    }
    public void SpawnGenerator() {
        PlayerControler.localInstance.SpawnGenerator();
    }
    public void SpawnUnit(int _unitID) {
        PlayerControler.localInstance.SpawnUnit(_unitID);
    }
    public void StopUnits() {
        PlayerControler.localInstance.StopMarkedUnits();
    }
    public void SetMoveMode(string _newMoveState) {
        PlayerControler.localInstance.ChangeMoveSate((MoveState)System.Enum.Parse(typeof(MoveState), _newMoveState));
    }
    public void SetMenu(bool _setActive) {
        menu.SetActive(_setActive);
    }
    public void SetGameFinished(bool _victory) {
        menu.SetActive(true);
        gameFinished.SetActive(true);
        gameFinishedText.text = _victory ? "! Victory !" : "! Defeat !";
        gameFinishedText.color = _victory ? new UnityEngine.Color32(58, 164, 59, 255) : new UnityEngine.Color32(164, 81, 58, 255);
    }
    public void DeactivateButtons() {
        foreach (UnityEngine.UI.Image button in Buttons) {
            button.GetComponent<UnityEngine.UI.Button>().interactable = false;
        }
    }
    public void ExitGame() {
        Player.localPlayer.ExitToMenu();
    }
}
