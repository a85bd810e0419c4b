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
