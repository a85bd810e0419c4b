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
