using TMPro;
using UnityEngine;

/// <summary>
/// Shared screen parts: the loading view, the network-error popup, toasts and the blank sprite shown
/// until an image has loaded.
/// </summary>
public class GeneralFunction : MonoBehaviour
{
    public static GeneralFunction intance;

    public GameObject loadingObject;
    public Popup networkErrorPopup;
    public TextMeshProUGUI toastText;
    public Sprite blankSprite;

    public bool loadingView
    {
        get { return loadingObject.activeSelf; }
        set { loadingObject.SetActive(value); }
    }

    void Awake()
    {
        intance = this;
    }

    public void showToast(string text, float seconds)
    {
        toastText.text = text;
        toastText.gameObject.SetActive(true);
        CancelInvoke("hideToast");
        Invoke("hideToast", seconds);
    }

    void hideToast()
    {
        toastText.gameObject.SetActive(false);
    }
}
