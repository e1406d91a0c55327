using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The bubbles of the open chat. A bubble prefab has the children "Name" and "Text", an Image for the
/// avatar and a ButtonLongPress.
/// </summary>
public class ChatPanel : MonoBehaviour
{
    public GameObject receivedPrefab;
    public GameObject sentPrefab;
    public Transform content;

    private Dictionary<long, GameObject> bubbles = new Dictionary<long, GameObject>();

    /// <summary>
    /// The sender's name shows only where one is given; the long-press action only where one is given.
    /// </summary>
    public void AddChatAndUpdate(bool received, string message, string senderName = "", Sprite avatar = null, long messageId = 0, UnityAction onLongPress = null)
    {
        GameObject bubble = Instantiate(received ? receivedPrefab : sentPrefab, content);
        bubble.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = message;
        bubble.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = senderName;
        bubble.transform.Find("Name").gameObject.SetActive(senderName != string.Empty);
        if (avatar != null)
            bubble.GetComponentInChildren<Image>().sprite = avatar;
        if (onLongPress != null)
            bubble.GetComponent<ButtonLongPress>().onLongPress.AddListener(onLongPress);
        if (messageId != 0)
            bubbles[messageId] = bubble;
    }

    public void RemoveChatAndUpdate(long messageId)
    {
        if (bubbles.ContainsKey(messageId))
        {
            Destroy(bubbles[messageId]);
            bubbles.Remove(messageId);
        }
    }
}
