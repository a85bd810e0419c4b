using UnityEngine;

public class Clicker : MonoBehaviour {
    public float alphaColor;
    private void Update() {
        foreach (Transform child in transform) {
            SpriteRenderer spriteRenderer = child.GetComponent<SpriteRenderer>();
            Color color = spriteRenderer.color;
            color.a = alphaColor;
            spriteRenderer.color = color;
        }
    }
    public void SetColor(Color _newColor) {
        foreach (Transform child in transform) {
            child.GetComponent<SpriteRenderer>().color = _newColor;
        }
    }
}
