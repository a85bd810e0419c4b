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
