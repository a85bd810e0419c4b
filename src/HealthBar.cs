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
