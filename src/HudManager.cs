using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HudManager : MonoBehaviour {
    public static HudManager instance;
    public Text gemsAmout;
    public Text unitAmout;
    public Animation noGemsAnim;
    public Animation unitLimitAnim;
    public Animation generatorLimtAnim;
    [Header("Ingame Menu")] public GameObject menu;
    public GameObject gameFinished;
    public Text gameFinishedText;
    [SerializeField] private List<Image> Buttons;
    [SerializeField] private Color[] colors;
    public Text[] savedUnitsAmout = new Text[3];
    private void Awake() {
        instance = this;
    }
    private void Start() {
        foreach (Image button in Buttons) {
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
        gameFinishedText.color = _victory ? new Color32(58, 164, 59, 255) : new Color32(164, 81, 58, 255);
    }
    public void DeactivateButtons() {
        foreach (Image button in Buttons) {
            button.GetComponent<Button>().interactable = false;
        }
    }
    public void ExitGame() {
        Player.localPlayer.ExitToMenu();
    }
}
