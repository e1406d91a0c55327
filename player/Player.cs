// Plays the Unity engine's part, which can't run here: builds the objects that live across scenes and each scene
// in code, with the objects, prefabs, inspector values and button wiring that the scene's file would hold; runs
// frames on the simulated clock; reads one gesture a line and prints the screen after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Player
{
    /// <summary>dotnet run --project player -- EMAIL PASSWORD</summary>
    public static void Main(string[] args)
    {
        // Both arguments are required: with fewer than two, indexing throws before anything is
        // built.
        GameManager.Email = args[0];
        GameManager.Password = args[1];
        Boot();
        Console.WriteLine(Screen());
        for (string line; (line = Console.ReadLine()) != null;)
        {
            // Only ArgumentException is caught, which Gesture throws for an unknown verb and Find
            // for a target not on the screen; other exceptions, such as a FormatException from
            // wait with text that isn't a number, end the program.
            try { Gesture(line); }
            catch (ArgumentException e) { Console.WriteLine(e.Message); }
            // The screen is printed after every line, a rejected one too, so the output has one
            // screen per input line after the first.
            Console.WriteLine(Screen());
        }
    }

    /// <summary>
    /// Builds the objects that live across scenes, registers the scenes and loads HomeScene.
    /// </summary>
    public static void Boot()
    {
        // The builders must be registered before LoadScene, since Host.Load calls the one stored
        // under the pending name.
        Host.scenes["HomeScene"] = BuildHome;
        Host.scenes["ChatScene"] = () => BuildChat(false);
        Host.scenes["GroupChatScene"] = () => BuildChat(true);
        var app = new GameObject("App");
        // Host.Load destroys only roots that aren't persistent, so App and everything built under
        // it survive every scene switch.
        Object.DontDestroyOnLoad(app);
        // No Awake runs here: Host.Load sends Awake, then Start, to every behaviour under an
        // active root that hasn't had them, so these components get theirs at the first load, and
        // GeneralFunction.intance stays unset until then.
        app.AddComponent<WebSeviceData>();
        GeneralFunction general = app.AddComponent<GeneralFunction>();
        // The loading label starts active, showing Loading..., while the toast stays hidden until
        // showToast turns it on.
        general.loadingObject = NewLabel("Loading", app.transform, "Loading...").gameObject;
        general.toastText = NewLabel("Toast", app.transform);
        general.toastText.gameObject.SetActive(false);
        // NewPopup builds it inactive, so it and its children are off the screen until Open; its
        // OK button closes it again.
        general.networkErrorPopup = NewPopup("NetworkError", app.transform);
        NewLabel("Text", general.networkErrorPopup.transform, "Network error");
        NewButton("OK", general.networkErrorPopup.transform, general.networkErrorPopup.Close);
        general.blankSprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        DeleteMsgScript delete = NewObject("DeleteMsg", app.transform).AddComponent<DeleteMsgScript>();
        delete.deletePopup = NewPopup("Confirm", delete.transform);
        delete.titleLbl = NewLabel("Title", delete.deletePopup.transform);
        delete.yesBtn = NewButton("Yes", delete.deletePopup.transform, null);
        delete.noBtn = NewButton("No", delete.deletePopup.transform, null);
        // LoadScene only records the name; Run(0.5f) runs 5 frames of 0.1 s, the first ending with
        // the load, Awake and Start, and the other four stepping whatever coroutines and Invoke
        // timers those started.
        SceneManager.LoadScene("HomeScene");
        Host.Run(0.5f);
    }

    /// <summary>
    /// Fills the HomeScene component's fields before returning; Awake and Start reach it only
    /// afterwards, from Host.Load, so they see them set.
    /// </summary>
    static void BuildHome()
    {
        Transform scene = new GameObject("HomeScene").transform;
        HomeScene home = scene.gameObject.AddComponent<HomeScene>();
        NewLabel("ChatsTitle", scene, "Your chats");
        home.chatContent = NewObject("Chats", scene).transform;
        NewLabel("OnlineTitle", scene, "Online now");
        home.userContent = NewObject("Online", scene).transform;
        // The holder is inactive, so the templates under it neither print nor can be found by Find
        // or Named, since Active skips an inactive object's whole subtree.
        Transform prefabs = NewObject("Prefabs", scene, false).transform;
        home.conversationPrefab = NewRow(prefabs);
        // A Button named User with a Name label, so a copy can be clicked by the text its label
        // shows; no listener is added here.
        home.userPrefab = NewButton("User", prefabs, null).gameObject;
        NewLabel("Name", home.userPrefab.transform);
    }

    /// <summary>
    /// ChatScene, or GroupChatScene, which has the Info button and no avatars.
    /// </summary>
    static void BuildChat(bool group)
    {
        Transform scene = new GameObject(group ? "GroupChatScene" : "ChatScene").transform;
        ChatScene chat = scene.gameObject.AddComponent<ChatScene>();
        NewButton("Back", scene, chat.OnBackClick);
        chat.titleText = NewLabel("Title", scene);
        chat.btnInfo = NewButton("Info", scene, chat.getMemberList);
        // Built in both variants so btnInfo is never null, but active only in a group chat.
        chat.btnInfo.gameObject.SetActive(group);
        if (!group)
        {
            // One-to-one chats only: the opponent avatars are inactive children named 1 to 3, and
            // setupOppAvtar activates the one whose name equals GameManager.opponentAvatarDetail.
            ChatModelManager avatars = NewObject("Avatars", scene).AddComponent<ChatModelManager>();
            avatars.myAvatar = NewObject("Me", avatars.transform).AddComponent<Animator>();
            avatars.opponentAvatars = NewObject("Opponent", avatars.transform).transform;
            for (int avatarDetail = 1; avatarDetail <= 3; avatarDetail++)
                NewObject(avatarDetail.ToString(), avatars.opponentAvatars, false).AddComponent<Animator>();
        }
        chat.content = NewObject("Messages", scene).transform;
        // Named Message, so the gesture type Message hello sets its text to hello.
        chat.messageText = NewObject("Message", scene).AddComponent<TMP_InputField>();
        NewButton("Send", scene, chat.onSendMessage);
        chat.ChatScrollbar = NewObject("Scrollbar", scene).AddComponent<Scrollbar>();
        // Exit and Close are children of the hidden popup, so they become clickable only once it
        // is open.
        chat.memberListPopup = NewPopup("Members", scene);
        chat.memberContent = NewObject("List", chat.memberListPopup.transform).transform;
        NewButton("Exit", chat.memberListPopup.transform, chat.OnExitGroup);
        NewButton("Close", chat.memberListPopup.transform, chat.memberListPopup.Close);
        Transform prefabs = NewObject("Prefabs", scene, false).transform;
        chat.sendMessagePrefab = NewBubble("Sent", prefabs);
        chat.recivePrefab = NewBubble("Received", prefabs);
        chat.memberPrefab = NewRow(prefabs);
        // Added last and given the same Messages transform and bubble templates, so its bubbles
        // land in the same list and look like ChatScene's.
        chat.wcp = scene.gameObject.AddComponent<ChatPanel>();
        chat.wcp.sentPrefab = chat.sendMessagePrefab;
        chat.wcp.receivedPrefab = chat.recivePrefab;
        chat.wcp.content = chat.content;
    }

    /// <summary>
    /// With active false the object and its subtree are left out of Screen, Named and Find.
    /// </summary>
    static GameObject NewObject(string name, Transform parent, bool active = true)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.parent = parent;
        gameObject.SetActive(active);
        return gameObject;
    }

    static TextMeshProUGUI NewLabel(string name, Transform parent, string text = "")
    {
        TextMeshProUGUI label = NewObject(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// With a null action the button gets no listener, and a click on it does nothing.
    /// </summary>
    static Button NewButton(string name, Transform parent, UnityAction onClick)
    {
        Button button = NewObject(name, parent).AddComponent<Button>();
        if (onClick != null)
            button.onClick.AddListener(onClick);
        return button;
    }

    static Popup NewPopup(string name, Transform parent)
    {
        return NewObject(name, parent, false).AddComponent<Popup>();
    }

    /// <summary>
    /// A conversation row, which the member list reuses; its button opens the chat.
    /// </summary>
    static GameObject NewRow(Transform parent)
    {
        // The row's button calls this ConversationScript's onClick; on a copy, UnityEvent.CopyFor
        // rebinds a listener whose target is in its map to the mapped object.
        GameObject row = NewObject("Conversation", parent);
        ConversationScript conversation = row.AddComponent<ConversationScript>();
        conversation.name = NewLabel("Name", row.transform);
        conversation.groupIcon = NewLabel("GroupIcon", row.transform, "(group)").gameObject;
        conversation.chatMsgCounter = NewObject("Counter", row.transform, false);
        row.AddComponent<Button>().onClick.AddListener(conversation.onClick);
        return row;
    }

    /// <summary>
    /// Gives the children Name and Text that AddChatAndUpdate looks up; the Image makes Screen
    /// print the bubble as &lt;Sent&gt; or &lt;Received&gt; with its labels one level deeper, and
    /// ButtonLongPress makes it a target for hold.
    /// </summary>
    static GameObject NewBubble(string name, Transform parent)
    {
        GameObject bubble = NewObject(name, parent);
        NewLabel("Name", bubble.transform);
        NewLabel("Text", bubble.transform);
        bubble.AddComponent<Image>();
        bubble.AddComponent<ButtonLongPress>();
        return bubble;
    }

    /// <summary>
    /// click X, type X TEXT, hold X or wait S; then half a second passes. X is looked for within the object
    /// named WITHIN where one is given.
    /// </summary>
    public static void Gesture(string line, string within = null)
    {
        // Splits at the first space only, so the target keeps its spaces; a one-word line gets an
        // empty target.
        string[] words = line.Split(' ', 2);
        string target = words.Length > 1 ? words[1] : string.Empty;
        switch (words[0])
        {
            case "click":
                Find<Button>(target, within).onClick.Invoke();
                break;
            case "type":
                // type Message good night gives the field Message and the text good night; with
                // nothing after the field name, the field is cleared.
                string[] field = target.Split(' ', 2);
                Find<TMP_InputField>(field[0], within).text = field.Length > 1 ? field[1] : string.Empty;
                break;
            case "hold":
                var pressed = Find<ButtonLongPress>(target, within);
                // PointerEventData as declared has no members, so a new one serves; the frames
                // between down and up let timers started by the press fire.
                pressed.OnPointerDown(new PointerEventData());
                Host.Run(1);  // the hold time the bubbles keep
                pressed.OnPointerUp(new PointerEventData());
                break;
            case "wait":
                // InvariantCulture makes 1.5 parse alike on every locale; Run rounds to whole 0.1
                // s frames, so wait 2 runs 20 frames and wait 0.04 runs none.
                Host.Run(float.Parse(target, CultureInfo.InvariantCulture));
                break;
            default:
                throw new ArgumentException("The gestures: click X, type X TEXT, hold X, wait S");
        }
        // Every accepted gesture ends with 5 more frames, so wait 1 advances the clock 1.5 s in
        // all.
        Host.Run(0.5f);
    }

    /// <summary>
    /// The first active object named NAME, or null.
    /// </summary>
    public static GameObject Named(string name)
    {
        // Walks a snapshot of the roots in order, each depth first over active objects only.
        return Host.roots.ToArray().SelectMany(Host.Active).FirstOrDefault(g => g.name == name);
    }

    /// <summary>
    /// The first active, enabled T named X or showing the text X.
    /// </summary>
    public static T Find<T>(string x, string within = null) where T : Component
    {
        // Without within every active object is searched; with it, only the active subtree of the
        // first active object so named, that object included.
        IEnumerable<GameObject> objects = within == null ? Host.roots.ToArray().SelectMany(Host.Active) : Host.Active(Named(within).transform);
        // A match is a T that isn't a disabled Behaviour, on an object named x or with an active
        // object in its subtree, itself included, whose label shows x; depth first, a button is
        // found before the label inside it.
        T found = objects.Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null && (c as Behaviour)?.enabled != false
            && (c.gameObject.name == x || Host.Active(c.transform).Any(g => g.GetComponent<TextMeshProUGUI>()?.text == x)));
        return found ?? throw new ArgumentException("Nothing on the screen is named or shows " + x);
    }

    /// <summary>
    /// One line for each active object that shows something, indented under its parent.
    /// </summary>
    public static string Screen()
    {
        var screen = new StringBuilder();
        foreach (Transform root in Host.roots.ToArray())
            Print(root, 0, screen);
        return screen.ToString();
    }

    /// <summary>
    /// An inactive object ends the walk for its subtree. Later checks overwrite earlier ones, so an
    /// Animator beats an enabled Button, which beats an Image, an input field and a label; an
    /// object showing nothing prints no line, but its children still print, two spaces deeper per
    /// level.
    /// </summary>
    static void Print(Transform transform, int depth, StringBuilder screen)
    {
        GameObject gameObject = transform.gameObject;
        if (!gameObject.activeSelf)
            return;
        string shown = gameObject.GetComponent<TextMeshProUGUI>()?.text;
        if (gameObject.GetComponent<TMP_InputField>() != null)
            shown = gameObject.name + ": " + gameObject.GetComponent<TMP_InputField>().text + "_";
        if (gameObject.GetComponent<Image>() != null)
            shown = "<" + gameObject.name + ">";
        if (gameObject.GetComponent<Button>()?.enabled == true)
            shown = "[" + gameObject.name + "]";
        if (gameObject.GetComponent<Animator>() != null)
            shown = "avatar " + gameObject.name + ": " + (gameObject.GetComponent<Animator>().last ?? "idle");
        if (!string.IsNullOrEmpty(shown))
            screen.AppendLine(new string(' ', 2 * depth) + shown);
        foreach (Transform child in transform)
            Print(child, depth + 1, screen);
    }
}
