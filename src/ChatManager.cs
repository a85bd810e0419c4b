/*
 * Shows chat on screen. Return or keypad Enter sends non-blank input text through the local
 * player, then clears and refocuses the field. SendChatMessage adds a line under the chat panel
 * and removes the oldest line once the cap is reached.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChatManager : MonoBehaviour{
    public static ChatManager instance;

    [SerializeField] private GameObject chatPanel;
    [SerializeField] private InputField chatBoxInput;
    [SerializeField] private Text messagePrefab;
    [SerializeField] private int maxMessages = 100;
    [SerializeField] private List<Text> messageList = new List<Text>();

    void Start() {
        instance = this;
    }

    void Update() {
        if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)){
            if (!string.IsNullOrWhiteSpace(chatBoxInput.text)) {
                Player.localPlayer.SendMessageOnChat(chatBoxInput.text, false);
            }
            chatBoxInput.text = "";
            chatBoxInput.ActivateInputField();
        }
    }

    public void SendChatMessage(string _text) {
        // The log holds at most maxMessages lines. With 100 lines already shown, the next message
        // first destroys the oldest and removes it from the list.
        if(messageList.Count >= maxMessages) {
            Destroy(messageList[0].gameObject);
            messageList.RemoveAt(0);
        }

        Text _messege = Instantiate(messagePrefab, chatPanel.transform);
        _messege.text = _text;
        messageList.Add(_messege);
    }
}
