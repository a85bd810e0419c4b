public class HudManager : UnityEngine.MonoBehaviour {
    public static HudManager instance;
    public UnityEngine.UI.Text gemsAmout;
    public UnityEngine.UI.Text unitAmout;
    public UnityEngine.Animation noGemsAnim;
    public UnityEngine.Animation unitLimitAnim;
    public UnityEngine.Animation generatorLimtAnim;
    [UnityEngine.Header("Ingame Menu")] public UnityEngine.GameObject menu;
    public UnityEngine.GameObject gameFinished;
    public UnityEngine.UI.Text gameFinishedText;
    [UnityEngine.SerializeField] private System.Collections.Generic.List<UnityEngine.UI.Image> Buttons;
    [UnityEngine.SerializeField] private UnityEngine.Color[] colors;
    public UnityEngine.UI.Text[] savedUnitsAmout = new UnityEngine.UI.Text[3];
    private void Awake() {
        instance = this;
    }
    private void Start() {
        foreach (UnityEngine.UI.Image button in Buttons) {
            button.color = PlayerGameStats.localInstance.color;
        }
    }
    private void Update() {
        gemsAmout.text = PlayerGameStats.localInstance.gemsAmout.ToString();
        unitAmout.text = PlayerGameStats.localInstance.unitAmout.ToString() + "/150";
        for (int i = 0; i < savedUnitsAmout.Length; i++) {
            if (PlayerControler.localInstance) {
                savedUnitsAmout[i].text = PlayerControler.localInstance.savedUnits[i].Count.ToString();
            }
        }
    }
    public void SpawnGenerator() {
        PlayerControler.localInstance.SpawnGenerator();
    }
    public void SpawnUnit(int _unitID) {
        PlayerControler.localInstance.SpawnUnit(_unitID);
    }
    public void StopUnits() {
        PlayerControler.localInstance.StopMarkedUnits();
    }
    public void SetMoveMode(string _newMoveState) {
        PlayerControler.localInstance.ChangeMoveSate((MoveState)System.Enum.Parse(typeof(MoveState), _newMoveState));
    }
    public void SetMenu(bool _setActive) {
        menu.SetActive(_setActive);
    }
    public void SetGameFinished(bool _victory) {
        menu.SetActive(true);
        gameFinished.SetActive(true);
        gameFinishedText.text = _victory ? "! Victory !" : "! Defeat !";
        gameFinishedText.color = _victory ? new UnityEngine.Color32(58, 164, 59, 255) : new UnityEngine.Color32(164, 81, 58, 255);
    }
    public void DeactivateButtons() {
        foreach (UnityEngine.UI.Image button in Buttons) {
            button.GetComponent<UnityEngine.UI.Button>().interactable = false;
        }
    }
    public void ExitGame() {
        Player.localPlayer.ExitToMenu();
    }
}
