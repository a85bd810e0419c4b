using Mirror;
using System.Collections;
using UnityEngine;

public class Damageable : NetworkBehaviour {
    [SerializeField, SyncVar(hook = nameof(OnHealthChange))]
    private int health;
    [SerializeField, SyncVar] private int? maxHealth;
    private ParticleSystem ps;
    private Animation anim;
    [SerializeField] private HealthBar myHealthBar;
    public SpriteRenderer markedCircle;
    public string name;
    private void Start() {
        if (isClientOnly) {
            StartCoroutine(AddObjectToDamageable());
        }
        anim = GetComponent<Animation>();
        ps = GetComponent<ParticleSystem>();
    }
    private IEnumerator AddObjectToDamageable() {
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
    [Command]
    private void CmdSetUpHealth(int _health) {
        maxHealth = _health;
        health = _health;
    }
    [Command(requiresAuthority = false)]
    public void CmdTakeDamage(int _damage) {
        health -= _damage;
        if (health <= 0 && health + _damage > 0) {
            if (GetComponent<Headqueaters>()) {
                GetComponent<Headqueaters>().LostHeadqueaters();
                return;
            }
            NetworkServer.Destroy(gameObject);
        }
    }
    public void OnHealthChange(int oldHealth, int newHealth) {
        if (maxHealth.HasValue) {
            ps.Play();
            myHealthBar.SetHealthBar((float)newHealth / maxHealth.Value);
        }
    }
}
