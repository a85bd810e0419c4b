using UnityEngine;

public class Bullet : MonoBehaviour {
    [SerializeField] private float moveSpeed;
    [SerializeField] private SpriteRenderer sprite;
    private GameObject target;
    private void Start() {
        Destroy(gameObject, 1f);
    }
    private void Update() {
        if (target) {
            transform.position += (target.transform.position - transform.position).normalized * moveSpeed * Time.deltaTime;
            if (Vector3.Distance(target.transform.position, transform.position) < 0.5f) {
                Destroy(gameObject);
            }
        } else {
            Destroy(gameObject);
        }
    }
    public void SetUp(Color _color, GameObject _target) {
        target = _target;
        sprite.color = _color;
        ParticleSystem.MainModule main = GetComponent<ParticleSystem>().main;
        main.startColor = _color;
    }
}
