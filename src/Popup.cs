using UnityEngine;

/// <summary>
/// A popup is shown by activating its own object.
/// </summary>
public class Popup : MonoBehaviour
{
    public void Open()
    {
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
