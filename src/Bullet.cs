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
