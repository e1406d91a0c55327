/*
 * Stores one conversation row's chat data and opens that chat when tapped. It writes the id and
 * title to GameManager, clears the new-user flag, and loads the group scene if the group icon is
 * active or the one-to-one scene otherwise.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ConversationScript : MonoBehaviour
{
    public GameObject groupIcon;
    public TextMeshProUGUI name;
    public int chatId;
    public GameObject chatMsgCounter;
    public string opponentAvatarDetail;
    // Start is called before the first frame update
    void Start()
    {
    }

    public void onClick()
    {
        GameManager.chatId = chatId;
        GameManager.chatTitle = name.text;
        GameManager.isFromNewUser = false;
        if(groupIcon.activeSelf)
        {
            SceneManager.LoadScene("GroupChatScene");
        }
        else
        {
           
            SceneManager.LoadScene("ChatScene");
            // Set after LoadScene, which finishes on the next frame, so the new scene's Start
            // still sees this value.
            GameManager.opponentAvatarDetail = opponentAvatarDetail;
        }
    }
}
