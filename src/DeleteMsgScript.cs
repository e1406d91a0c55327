/*
 * Shows a yes/no confirmation popup through a static instance that is set in Start. Each call
 * replaces both buttons' click events, so listeners from an earlier dialog never pile up. Either
 * button closes the popup and then calls its optional callback.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DeleteMsgScript : MonoBehaviour
{
    public Popup deletePopup;
    public TextMeshProUGUI titleLbl;
    public Button yesBtn;
    public Button noBtn;

    public static DeleteMsgScript intance;
    // Start is called before the first frame update
    public void Start()
    {
        // Callers reach the dialog through this static field, so it is null until this component's
        // Start has run.
        intance = this;
    }

    public void showConfirmDialog(string title, UnityAction onYes, UnityAction onNo = null)
    {
        deletePopup.Open();
        titleLbl.text = title;
        yesBtn.onClick = new Button.ButtonClickedEvent();
        yesBtn.onClick.AddListener(() =>{
            deletePopup.Close();
            if (onYes != null)
                onYes.Invoke();
        });
        noBtn.onClick = new Button.ButtonClickedEvent();
        noBtn.onClick.AddListener(() => {
            deletePopup.Close();
            if (onNo != null)
                onNo.Invoke();
        });
    }
}
