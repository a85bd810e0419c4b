/*
 * Binds a UI row to one Player: it shows the name and team, forwards color and team presses to the
 * player, and disables those buttons for non-local players.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPlayer : MonoBehaviour
{
    public Text nickname;
    [SerializeField] private Transform arrows;
    [SerializeField] private Button teamButton;
    public Image colorImageUI;
    public Text teamID;
    private Player player;

    public void SetPlayerUI(Player _player)
    {
        player = _player;
        // A blank or whitespace nickname falls back to the index, so index 2 shows Player 2.
        nickname.text = string.IsNullOrWhiteSpace(_player.nickname) ? $"Player {_player.playerIndex}" : _player.nickname;
        teamID.text = "Team " + player.teamID.ToString();
        ChangeColor(0);
        if (!(_player.isLocalPlayer))
        {
            teamButton.interactable = false;
            // Each child of arrows must have a Button.
            foreach (Transform arrow in arrows)
            {
                arrow.GetComponent<Button>().interactable = false;
            }
        }
    }

    public void ChangeColor(int i)
    {
        player.ChangeColor(i);
    }

    public void ChaneTeam()
    {
        player.ChangeTeam();
    }
}
