public class GameManager : UnityEngine.MonoBehaviour {
    public static GameManager instance;
    private void Awake() {
        instance = this;
    }
}
