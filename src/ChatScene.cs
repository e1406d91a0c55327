/*
 * Runs one chat screen from the chat id, title and new-user flag that earlier scenes leave in
 * GameManager. A new chat is created first, and then the history loads, or the history loads
 * directly. A successful history load starts getMessage, which polls every 3 seconds and adds
 * incoming messages for the current chat. Each web call yields on WebSeviceData and then reads
 * that call's static result field, and rows go on screen through wcp. Your own messages get a
 * delete callback that asks DeleteMsgScript for confirmation and then runs DeleteThisMsg.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ChatScene : MonoBehaviour
{
    public GameObject sendMessagePrefab;
    public GameObject recivePrefab;
    public Transform content;
    public TMP_InputField messageText;
    public TextMeshProUGUI titleText;
    public Scrollbar ChatScrollbar;
    public Button btnInfo;
    public ChatPanel wcp;
    public List<GameObject> ChatHistory = new List<GameObject>();
    public Popup memberListPopup;
    public GameObject memberPrefab;
    public Transform memberContent;
    /// <summary>
    /// Set only from the history response's chatType, and read later by onSendMessage to decide
    /// whether to play the avatar animation.
    /// </summary>
    bool isGroup;
    /// <summary>
    /// ConversationScript.onClick clears isFromNewUser, so opening an existing conversation skips
    /// chat creation.
    /// </summary>
    void Start()
    {
        titleText.text = GameManager.chatTitle.ToFirstUpper();
        if (GameManager.isFromNewUser)
            StartCoroutine(createChat());
        else
            StartCoroutine(getOldMessage());
        print(GameManager.chatId);
    }
    public void OnBackClick()
    {
        SceneManager.LoadScene("HomeScene");
    }

    /// <summary>
    /// Create chat Coroutine
    /// </summary>
    IEnumerator createChat()
    {
        // Only the failure branches turn the loading view off here; on success, getOldMessage
        // takes it over and clears it.
        GeneralFunction.intance.loadingView = true;

        // A 405 response still carries a chatId and is treated as "chat already exists", so its
        // history is loaded, as after a 200, which also starts the polling loop.
        yield return WebSeviceData.intance.createChatWebService(0, string.Empty);
        if (WebSeviceData.networkError || WebSeviceData.createChatData == null)
        {
            GeneralFunction.intance.networkErrorPopup.Open();
            GeneralFunction.intance.loadingView = false;
            yield break;
        }
        if (WebSeviceData.createChatData.StatusCode == 200)
        {
            // The server sends chatId as a JSON number, read through n and truncated to int.
            GameManager.chatId = (int)WebSeviceData.createChatData.GetField("Content").GetField("chatId").n;
            StartCoroutine(getOldMessage());
        }
        else if (WebSeviceData.createChatData.StatusCode == 405)
        {
            GameManager.chatId = (int)WebSeviceData.createChatData.GetField("Content").GetField("chatId").n;
            StartCoroutine(getOldMessage());
        }
        else
        {
            GeneralFunction.intance.showToast(WebSeviceData.createChatData.Message, 2.5f);
            GeneralFunction.intance.loadingView = false;
        }
    }
    /// <summary>
    /// Loads the full history once, renders it, and then starts the polling loop; it is the only
    /// place getMessage is started.
    /// </summary>
    IEnumerator getOldMessage()
    {
        GeneralFunction.intance.loadingView = true;

        yield return WebSeviceData.intance.getOldMessageWebService();
        if (WebSeviceData.networkError || WebSeviceData.getOldMessageData == null)
        {
            GeneralFunction.intance.networkErrorPopup.Open();
            GeneralFunction.intance.loadingView = false;
            yield break;
        }
        if (WebSeviceData.getOldMessageData.StatusCode == 200)
        {
            // Only chatType 1 sets isGroup; any other value takes the one-to-one path.
            if (WebSeviceData.getOldMessageData.GetField("Content").GetField("chatType").n == 1)
            {
                isGroup = true;
            }
            else
            {
                isGroup = false;
            }
            // Walks the list from its last index down to 0; with 3 entries the order is 2, 1, 0,
            // so entry 0 is added last.
            for (int i = WebSeviceData.getOldMessageData.GetField("Content").GetField("messageList").list.Count - 1; i >= 0; i--)
            {
                // Declared inside the loop body, so each delete delegate captures its own
                // message's id rather than a shared variable.
                long messageId = WebSeviceData.getOldMessageData.GetField("Content").GetField("messageList").list[i].GetField("messageId").i;

                // The owner flag is compared as text, and only the string "false" counts as
                // someone else's message.
                if (WebSeviceData.getOldMessageData.GetField("Content").GetField("messageList").list[i].GetField("owner").MyStr.Equals("false"))
                {
                    if(isGroup)
                    {
                        // The info button is set for each received message, so a history with no
                        // received messages leaves it as it was.
                        btnInfo.gameObject.SetActive(true);
                        wcp.AddChatAndUpdate(true, WebSeviceData.getOldMessageData.GetField("Content").GetField("messageList").list[i].GetField("message").MyStr, WebSeviceData.getOldMessageData.GetField("Content").GetField("messageList").list[i].GetField("name").MyStr);
                    }
                    else
                    {
                        btnInfo.gameObject.SetActive(false);
                        wcp.AddChatAndUpdate(true, WebSeviceData.getOldMessageData.GetField("Content").GetField("messageList").list[i].GetField("message").MyStr);
                    }
                }
                else
                {
                    // Your own messages pass their id and a delete callback, and the server
                    // deletes them only after the user confirms.
                    wcp.AddChatAndUpdate(false, WebSeviceData.getOldMessageData.GetField("Content").GetField("messageList").list[i].GetField("message").MyStr,string.Empty,null,messageId, delegate {
                        DeleteMsgScript.intance.showConfirmDialog("Are you sure to Delete Message ?", delegate () {
                            StartCoroutine(DeleteThisMsg(messageId));
                        });
                    });
                }
                // After the loop this holds entry 0's messageId, because that entry is processed
                // last.
                GameManager.messageId = (int)WebSeviceData.getOldMessageData.GetField("Content").GetField("messageList").list[i].GetField("messageId").n;
            }

            ChatScrollbar.value = 0;

            if (!isGroup)
            {
                print(isGroup);
                // Avatar setup happens only for one-to-one chats.
                ChatModelManager.instance.setupOppAvtar();
            }
            StartCoroutine(getMessage());
            GeneralFunction.intance.loadingView = false;
        }
        else
        {
            GeneralFunction.intance.showToast(WebSeviceData.getOldMessageData.Message, 2.5f);
            GeneralFunction.intance.loadingView = false;
        }
    }

    /// <summary>
    /// The sent message appears in the panel only after a 200 reply, using the messageId the server
    /// returns; on failure only a toast shows.
    /// </summary>
    IEnumerator sendMessage(string msg)
    {
        yield return WebSeviceData.intance.sendMessageWebService(msg);
        if (WebSeviceData.networkError || WebSeviceData.sendMessageData == null)
        {
            GeneralFunction.intance.networkErrorPopup.Open();
            GeneralFunction.intance.loadingView = false;
            yield break;
        }
        if (WebSeviceData.sendMessageData.StatusCode == 200)
        {
            long messageId = WebSeviceData.sendMessageData.Content.GetField("messageId").i;
            wcp.AddChatAndUpdate(false, msg, string.Empty,null,messageId, delegate {
                DeleteMsgScript.intance.showConfirmDialog("Are you sure to Delete Message ?", delegate () {
                    StartCoroutine(DeleteThisMsg(messageId));
                });
            });
        }
        else
        {
            GeneralFunction.intance.showToast(WebSeviceData.sendMessageData.Message, 2.5f);
        }
    }
    /// <summary>
    /// Each cycle fetches new messages, waits 3 seconds and starts a fresh coroutine. A network
    /// error ends the loop, while a non-200 reply still schedules the next poll.
    /// </summary>
    IEnumerator getMessage()
    {
        yield return WebSeviceData.intance.getMessageWebService();
        if (WebSeviceData.networkError || WebSeviceData.getMessageData == null)
        {
            GeneralFunction.intance.networkErrorPopup.Open();
            GeneralFunction.intance.loadingView = false;
            yield break;
        }
        if (WebSeviceData.getMessageData.StatusCode == 200)
        {
            for (int i = WebSeviceData.getMessageData.GetField("Content").list.Count - 1; i >= 0; i--)
            {
                // The response can hold messages for other chats, so only entries whose chatId
                // matches GameManager.chatId are shown.
                if ((int)WebSeviceData.getMessageData.GetField("Content").list[i].GetField("chatId").n == GameManager.chatId)
                {
                    if (WebSeviceData.getMessageData.GetField("Content").list[i].GetField("chatType").n == 1)
                    {
                        wcp.AddChatAndUpdate(true, WebSeviceData.getMessageData.GetField("Content").list[i].GetField("message").MyStr, WebSeviceData.getMessageData.GetField("Content").list[i].GetField("name").MyStr);
                    }
                    else
                    {
                        wcp.AddChatAndUpdate(true, WebSeviceData.getMessageData.GetField("Content").list[i].GetField("message").MyStr);
                        // In one-to-one chats each incoming message also drives the avatar
                        // animation with its text.
                        ChatModelManager.instance.PlayAnimation(WebSeviceData.getMessageData.GetField("Content").list[i].GetField("message").MyStr);
                    }
                    // Keeps the id of the last matching entry processed, which is index 0 among
                    // matches.
                    GameManager.messageId = (int)WebSeviceData.getMessageData.GetField("Content").list[i].GetField("messageId").n;
                }
            }
        }
        else
        {
            GeneralFunction.intance.showToast(WebSeviceData.getMessageData.Message, 2.5f);
            GeneralFunction.intance.loadingView = false;
        }
        yield return new WaitForSeconds(3);
        StartCoroutine(getMessage());
    }
    public void onSendMessage()
    {
        // Whitespace-only input is ignored; the trimmed text is sent.
        if (!messageText.text.Trim().Equals(string.Empty))
        {
            StartCoroutine(sendMessage(messageText.text.Trim()));
            if(!isGroup)
            {
                // Plays the animation for your own outgoing text in one-to-one chats; the second
                // argument is true here and absent for incoming messages.
                ChatModelManager.instance.PlayAnimation(messageText.text.Trim() , true);
            }
            // The field is cleared right away, before the send finishes, so a failed send leaves
            // the text gone.
            messageText.text = string.Empty;
            ChatScrollbar.value = 0;
        }
    }

    /// <summary>
    /// Builds member rows from the chat list already cached in WebSeviceData.chatListData; it makes
    /// no web call. A non-200 status leaves the popup open with whatever rows it had.
    /// </summary>
    public void getMemberList()
    {
        memberListPopup.Open();
        if (WebSeviceData.chatListData.StatusCode == 200)
        {
            // Destroy all member
            foreach (Transform child in memberContent)
            {
                // Unity destroys objects at the end of the frame, so the old rows are still
                // children while new ones are being added.
                Destroy(child.gameObject);
            }

            // Add Member
            for(int i=0;i<WebSeviceData.chatListData.GetField("Content").list.Count ;i++)
            {
                // Only the chat list entry whose chatId matches the open chat supplies members.
                if(GameManager.chatId == (int)WebSeviceData.chatListData.GetField("Content").list[i].GetField("chatId").n)
                {
                    print(GameManager.chatId);
                    for (int j = 0; j < WebSeviceData.chatListData.GetField("Content").list[i].GetField("member").list.Count; j++)
                    {
                        print(WebSeviceData.chatListData.GetField("Content").list[i].GetField("member").list[j].GetField("name").MyStr);
                        GameObject g = Instantiate(memberPrefab, memberContent);
                        g.GetComponentInChildren<ConversationScript>().name.text = WebSeviceData.chatListData.GetField("Content").list[i].GetField("member").list[j].GetField("name").MyStr;
                        g.GetComponentInChildren<ConversationScript>().groupIcon.gameObject.SetActive(false);
                        g.GetComponentInChildren<ConversationScript>().chatMsgCounter.SetActive(false);
                        g.GetComponentInChildren<ConversationScript>().opponentAvatarDetail = WebSeviceData.chatListData.GetField("Content").list[i].GetField("member").list[j].GetField("avatarDetail").MyStr;
                        // The button is disabled so that tapping a member row does not run
                        // ConversationScript.onClick and open a chat.
                        g.GetComponent<Button>().enabled = false;
                    }
                }
            }
        }
    }
    public void OnExitGroup()
    {

        StartCoroutine(exitGroup());
    }
    IEnumerator exitGroup()
    {
        GeneralFunction.intance.loadingView = true;

        yield return WebSeviceData.intance.RemoveMemberFromGroup();
        if (WebSeviceData.networkError || WebSeviceData.removeMemberFromGroupData == null)
        {
            GeneralFunction.intance.networkErrorPopup.Open();
            GeneralFunction.intance.loadingView = false;
            yield break;
        }
        if (WebSeviceData.removeMemberFromGroupData.StatusCode == 200)
        {
            // Leaving a group returns to the home scene only after the server confirms.
            SceneManager.LoadScene("HomeScene");
        }
        else
        {
            GeneralFunction.intance.showToast(WebSeviceData.removeMemberFromGroupData.Message, 2.5f);
        }
    }
    IEnumerator DeleteThisMsg(long msgId)
    {
        yield return WebSeviceData.intance.DeleteMsg(msgId);
        if (WebSeviceData.networkError || WebSeviceData.deleteMsgData == null)
        {
            GeneralFunction.intance.networkErrorPopup.Open();
            GeneralFunction.intance.loadingView = false;
            yield break;
        }
        if (WebSeviceData.deleteMsgData.StatusCode == 200)
        {
            // The row is removed from the panel only after the server confirms the delete.
            wcp.RemoveChatAndUpdate(msgId);
        }
        else
        {
            GeneralFunction.intance.showToast(WebSeviceData.deleteMsgData.Message, 2.5f);
        }
    }
  
}
