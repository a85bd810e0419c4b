using UnityEngine;

public class Building : MonoBehaviour {
    public int health;
    [SerializeField] private SpriteRenderer image;
    [SerializeField] private SpriteRenderer letter;
    [SerializeField] private SpriteRenderer letterMinimap;
    public void SetUpBuilding(Color _col, string _tag) {
        tag = _tag;
        image.color = _col;
        letter.color = _col;
        letterMinimap.color = _col;
        ParticleSystem.MainModule main = GetComponent<ParticleSystem>().main;
        main.startColor = _col;
        GetComponent<Damageable>().SetUpHealth(health);
    }
}
