using UnityEngine;

public class HealthBar : MonoBehaviour {
    [SerializeField] private Gradient colorGradient;
    private LineRenderer healthLine;
    private void Start() {
        healthLine = GetComponent<LineRenderer>();
    }
    public void SetHealthBar(float percentage) {
        healthLine.SetPosition(1, new Vector3(percentage, 0f, 0f));
        Color color = colorGradient.Evaluate(percentage);
        healthLine.startColor = color;
        healthLine.endColor = color;
    }
}
