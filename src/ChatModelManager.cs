using UnityEngine;

/// <summary>
/// The avatars of a one-to-one chat: the user's own, and the opponent's among one child of
/// opponentAvatars per avatarDetail, each named by it.
/// </summary>
public class ChatModelManager : MonoBehaviour
{
    public static ChatModelManager instance;

    public Animator myAvatar;
    public Transform opponentAvatars;

    private Animator opponentAvatar;

    void Awake()
    {
        instance = this;
    }

    public void setupOppAvtar()
    {
        foreach (Transform avatar in opponentAvatars)
        {
            avatar.gameObject.SetActive(avatar.gameObject.name == GameManager.opponentAvatarDetail);
            if (avatar.gameObject.activeSelf)
                opponentAvatar = avatar.GetComponent<Animator>();
        }
    }

    /// <summary>
    /// Plays the talk animation on the sender's avatar.
    /// </summary>
    public void PlayAnimation(string message, bool mine = false)
    {
        Animator avatar = mine ? myAvatar : opponentAvatar;
        if (avatar != null)
            avatar.Play("Talk");
    }
}
