/*
 * One coroutine, started from Start, makes up to three web calls in order: sign-in, chat list,
 * online users. Each call's reply is read from a static field of WebSeviceData and checked by
 * isAnswered; a failed check hides the loading view and ends the coroutine, so later lists stay
 * empty. Sign-in leaves the user id and token in statics, so later loads skip it. The online-user
 * handler stores the opponent in GameManager statics, which ChatModelManager.setupOppAvtar reads.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Home screen: signs in with the stored login while WebSeviceData.header is still null, then lists the
/// user's chats and the users who are online. A tap on a user online starts a chat with that user.
/// </summary>
public class HomeScene : MonoBehaviour
{
    public GameObject conversationPrefab;
    public GameObject userPrefab;
    public Transform chatContent;
    public Transform userContent;

    void Start()
    {
        StartCoroutine(load());
    }

    IEnumerator load()
    {
        GeneralFunction.intance.loadingView = true;
        // The header is static and set only after a good sign-in, so a later load of this scene
        // goes straight to the lists.
        if (WebSeviceData.header == null)
        {
            yield return WebSeviceData.intance.signInWebService();
            if (!isAnswered(WebSeviceData.userData))
                yield break;
            GameManager.UserId = WebSeviceData.userData.Content.GetField("userId").MyStr;
            WebSeviceData.header = new Dictionary<string, string> { { "token", WebSeviceData.userData.Content.GetField("token").MyStr } };
        }

        yield return WebSeviceData.intance.getChatListWebService();
        if (!isAnswered(WebSeviceData.chatListData))
            yield break;
        foreach (JSONObject chat in WebSeviceData.chatListData.Content.list)
        {
            ConversationScript row = Instantiate(conversationPrefab, chatContent).GetComponentInChildren<ConversationScript>();
            row.chatId = (int)chat.GetField("chatId").n;
            // Only chatType 1 counts as a group, and the icon's active state also decides whether
            // the row gets a member's name.
            row.groupIcon.SetActive(chat.GetField("chatType").n == 1);
            row.name.text = chat.GetField("chatName").MyStr;
            if (!row.groupIcon.activeSelf)
            {
                // A one-to-one chat is titled with the other member's name.
                foreach (JSONObject member in chat.GetField("member").list)
                {
                    // Ids are compared as text; a numeric id 7 gives "7", like the stored UserId.
                    // There is no break, so the last other member wins.
                    if (member.GetField("userId").MyStr != GameManager.UserId)
                    {
                        row.name.text = member.GetField("name").MyStr;
                        row.opponentAvatarDetail = member.GetField("avatarDetail").MyStr;
                    }
                }
            }
        }

        yield return WebSeviceData.intance.getOnlineUserWebService();
        if (!isAnswered(WebSeviceData.onlineUserListData))
            yield break;
        foreach (JSONObject user in WebSeviceData.onlineUserListData.Content.list)
        {
            GameObject row = Instantiate(userPrefab, userContent);
            row.GetComponentInChildren<TextMeshProUGUI>().text = user.GetField("name").MyStr;
            // Each iteration's user is its own captured variable, so each button keeps its own
            // row's user.
            row.GetComponent<Button>().onClick.AddListener(delegate
            {
                GameManager.OpponentId = (int)user.GetField("userId").n;
                GameManager.chatTitle = user.GetField("name").MyStr;
                GameManager.opponentAvatarDetail = user.GetField("avatarDetail").MyStr;
                GameManager.isFromNewUser = true;
                SceneManager.LoadScene("ChatScene");
            });
        }
        // Reached only when all three calls succeed.
        GeneralFunction.intance.loadingView = false;
    }

    /// <summary>
    /// Shows the network-error popup, or the server's message as a toast, unless the reply is a 200.
    /// </summary>
    bool isAnswered(JSONObject reply)
    {
        // The network flag is checked first, so even a 200 reply fails while it is set; a 401
        // reply gives a 2.5-second toast.
        if (WebSeviceData.networkError || reply == null)
            GeneralFunction.intance.networkErrorPopup.Open();
        else if (reply.StatusCode != 200)
            GeneralFunction.intance.showToast(reply.Message, 2.5f);
        else
            return true;
        GeneralFunction.intance.loadingView = false;
        return false;
    }
}
