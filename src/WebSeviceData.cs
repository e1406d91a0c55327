/*
 * Acts as the app's single network helper. It downloads images into UI elements one at a time
 * through two queues, hands downloaded sprites or textures to callbacks, and runs form-posting
 * coroutines for the chat server's endpoints. Each API coroutine clears the shared networkError
 * flag, waits for its request, logs it through PrintWWWLog, then stores the parsed JSON reply in a
 * static field, or null on failure. Callers start a coroutine, wait for it to end, then read
 * networkError and the matching static field. Endpoint URLs are built from baseURL, which Awake
 * replaces with the current server's API address.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WebSeviceData : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Chooses how much PrintWWWLog writes. The type is the nested LogType enum at the bottom of
    /// this class, which hides UnityEngine.LogType inside the class.
    /// </summary>
    [Header("Debug Setting")]
    public LogType logType;
    public Color URLColor;
    public Color ErrorColor;
    public Color TimeColor;
    /// <summary>
    /// When set, requests whose URL contains .png, .jpg or .jpeg are logged only on error, whatever
    /// logType says.
    /// </summary>
    public bool ignoreImageLog = false;

    /// <summary>
    /// Shared by every API coroutine. Each call clears it when its request starts and sets it on
    /// failure, so with overlapping calls it reflects the latest start or failure among them.
    /// </summary>
    public static bool networkError;
    /// <summary>
    /// Set by the first instance to wake. Later instances leave it unchanged.
    /// </summary>
    public static WebSeviceData intance;
    public static string baseURL = "http://203.0.113.10/app1/chat_app/";

    /// <summary>
    /// Written by sign-in, sign-up, forgot-password and both user-detail calls, so each of these
    /// replaces whatever the previous one stored.
    /// </summary>
    public static JSONObject userData;

    public static JSONObject chatListData;
    public static JSONObject onlineUserListData;

    public static JSONObject createChatData;
    public static JSONObject getOldMessageData;
    public static JSONObject getMessageData;
    public static JSONObject sendMessageData;
    public static JSONObject addMemberToGroupData;
    public static JSONObject removeMemberFromGroupData;

    public static JSONObject deleteMsgData;

    /// <summary>
    /// Kept index-aligned with the URL lists below. Entry i of an image list and entry i of its URL
    /// list describe the same pending download, so every add and remove touches both lists at the
    /// same index.
    /// </summary>
    [SerializeField]
    private List<Image> loadImageQueue;
    [SerializeField]
    private List<RawImage> loadRawImageQueue;

    private List<string> loadImageURLQueue;
    private List<string> loadRawImageURLQueue;

    /// <summary>
    /// True while the matching download coroutine runs. Adding to a queue therefore starts at most
    /// one coroutine per queue.
    /// </summary>
    private bool loadImageQueueRunning;
    private bool loadRawImageQueueRunning;

    /// <summary>
    /// Extra HTTP headers sent with every call except sign-in, sign-up and forgot password. It is
    /// not assigned in this class.
    /// </summary>
    public static Dictionary<string, string> header;

    #endregion

    void Awake()
    {
        // Only the first instance sets itself up. baseURL from GameSetting replaces the default
        // before any endpoint property reads it, and the serialized queues are reset to empty
        // lists.
        if (intance == null)
        {
            intance = this;
            baseURL = GameSetting.CurrentServer.ApiServerURL;

            loadImageQueue = new List<Image>();
            loadImageURLQueue = new List<string>();

            loadRawImageQueue = new List<RawImage>();
            loadRawImageURLQueue = new List<string>();

        }
    }

    //Queue Functions
    #region Queue Functions
    public void AddToLoadImageQueue(Image image, string url)
    {
        // Re-adding an image drops its older entry from both lists at the same index. Only the
        // latest URL is fetched, and the image moves to the back: [A:u1, B:u2] plus A:u3 gives
        // [B:u2, A:u3]. An image whose download is already in flight is no longer in the list, so
        // it gets that result first and the new one afterwards.
        if (loadImageQueue.Contains(image))
        {
            int index = loadImageQueue.IndexOf(image);
            loadImageQueue.RemoveAt(index);
            loadImageURLQueue.RemoveAt(index);
        }
        // Shows the blank sprite until the download lands, replacing whatever picture the image
        // showed before.
        image.sprite = GeneralFunction.intance.blankSprite;
        loadImageQueue.Add(image);
        loadImageURLQueue.Add(url);

        // A coroutine that is already running picks up the new entry itself, because it checks
        // Count again after each download.
        if (!loadImageQueueRunning)
        {
            StartCoroutine(downloadingQueueImages());
        }
    }

    /// <summary>
    /// Same queue logic as the Image overload, but for RawImage. The blank sprite's texture is the
    /// placeholder.
    /// </summary>
    public void AddToLoadImageQueue(RawImage image, string url)
    {
        if (loadRawImageQueue.Contains(image))
        {
            int index = loadRawImageQueue.IndexOf(image);
            loadRawImageQueue.RemoveAt(index);
            loadRawImageURLQueue.RemoveAt(index);
        }
        image.texture = GeneralFunction.intance.blankSprite.texture;
        loadRawImageQueue.Add(image);
        loadRawImageURLQueue.Add(url);

        if (!loadRawImageQueueRunning)
        {
            StartCoroutine(downloadingRawQueueImages());
        }
    }

    /// <summary>
    /// Drains the queue front to back, one download at a time. Each entry is removed before its
    /// download starts, so entries added meanwhile stay aligned. Images destroyed while waiting
    /// compare equal to null under Unity's overloaded == and are skipped.
    /// </summary>
    public IEnumerator downloadingQueueImages()
    {
        loadImageQueueRunning = true;
        while (loadImageQueue.Count > 0)
        {
            Image image = loadImageQueue[0];
            string url = loadImageURLQueue[0];
            loadImageQueue.RemoveAt(0);
            loadImageURLQueue.RemoveAt(0);
            if (image != null)
            {
                yield return StartCoroutine(setImageFromWeb(image, url));
            }
        }
        // The flag is cleared before the final yield, so an entry added during the unload starts a
        // fresh coroutine.
        loadImageQueueRunning = false;
        // After the batch, textures that are no longer referenced are freed, such as those
        // replaced on reused images.
        yield return Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Mirror of downloadingQueueImages for the RawImage queue and its own running flag.
    /// </summary>
    public IEnumerator downloadingRawQueueImages()
    {
        loadRawImageQueueRunning = true;
        while (loadRawImageQueue.Count > 0)
        {
            RawImage image = loadRawImageQueue[0];
            string url = loadRawImageURLQueue[0];
            loadRawImageQueue.RemoveAt(0);
            loadRawImageURLQueue.RemoveAt(0);
            if (image != null)
            {
                yield return StartCoroutine(setImageFromWeb(image, url));
            }
        }
        loadRawImageQueueRunning = false;
        yield return Resources.UnloadUnusedAssets();
    }
    #endregion

    //Sprite And Image Setter Functions
    #region Sprite And Image Setter Functions

    public IEnumerator setImageFromWeb(Image image, string url)
    {
        // url must not be null, since Equals is called on it. An empty URL only prints a message
        // and leaves the image as it is.
        if (!url.Equals(String.Empty))
        {
            WWW request = new WWW(url.Replace("\\", string.Empty));
            yield return request;
            if (request.error == null)
            {
                // Checked after the wait because the image may have been destroyed while its
                // download ran.
                if (image != null && image.gameObject != null)
                {
                    Texture2D texture = request.texture;
                    // The sprite covers the whole texture, with its pivot at the bottom-left
                    // corner (Vector2.zero).
                    image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                }
            }
            else
            {
                print(request.error);
            }

            // Dispose runs after success and after error alike.
            request.Dispose();
        }
        else
        {
            print("Invalid URL " + url.Replace("\\", string.Empty));
        }
    }

    public IEnumerator setImageFromWeb(RawImage image, string url)
    {
        if (!url.Equals(String.Empty))
        {
            WWW request = new WWW(url.Replace("\\", string.Empty));
            yield return request;
            if (request.error == null)
            {
                if (image != null && image.gameObject != null)
                {
                    // textureNonReadable gives a texture whose pixels can't be read back by
                    // script. The RawImage only needs to display it.
                    image.texture = request.textureNonReadable;
                }
            }
            else
            {
                print(request.error);
            }

            request.Dispose();
        }
        else
        {
            print("Invalid URL " + url.Replace("\\", string.Empty));
        }
    }

    /// <summary>
    /// Hands the downloaded image to sendSprite as a full-texture sprite, or the blank sprite if
    /// the request fails. An empty URL prints a message and sendSprite is not called at all.
    /// </summary>
    public IEnumerator getSpriteFromWeb(Action<Sprite> sendSprite, string url)
    {
        if (!url.Equals(String.Empty))
        {
            WWW request = new WWW(url.Replace("\\", string.Empty));
            yield return request;
            if (request.error == null)
            {
                // The 2x2 size is a placeholder. LoadImageIntoTexture resizes the texture to the
                // size of the downloaded image.
                Texture2D texture = new Texture2D(2, 2);
                request.LoadImageIntoTexture(texture);

                sendSprite(Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero));
            }
            else
            {
                print(request.error + url);
                sendSprite(GeneralFunction.intance.blankSprite);
            }

            request.Dispose();
        }
        else
        {
            print("Invalid URL " + url.Replace("\\", string.Empty));
        }
    }

    /// <summary>
    /// Same flow as getSpriteFromWeb, but passes on the Texture2D itself, or the blank sprite's
    /// texture on error.
    /// </summary>
    public IEnumerator getTextureFromWeb(Action<Texture2D> sendTexture, string url)
    {
        if (!url.Equals(string.Empty))
        {
            WWW request = new WWW(url.Replace("\\", string.Empty));
            yield return request;
            if (request.error == null)
            {
                Texture2D texture = new Texture2D(2, 2);
                request.LoadImageIntoTexture(texture);

                sendTexture(texture);
            }
            else
            {
                print(request.error + url);
                sendTexture(GeneralFunction.intance.blankSprite.texture);
            }
            request.Dispose();
        }
        else
        {
            print("Invalid URL " + url.Replace("\\", string.Empty));
        }
    }
    #endregion

    // API Calls
    #region Web Calls

    private string signInURL { get { return baseURL + "SignIn"; } }
    /// <summary>
    /// Posts email, password and device token as a plain form with no custom headers. The reply, or
    /// null on failure, lands in userData.
    /// </summary>
    public IEnumerator signInWebService()
    {
        WWWForm form = new WWWForm();
        form.AddField("email", GameManager.Email);
        form.AddField("password", GameManager.Password);
        form.AddField("deviceId", GameManager.DeviceToken);

        WWW request = new WWW(signInURL, form);
        // Cleared before the wait so a flag left by an earlier failure doesn't count against this
        // call.
        networkError = false;

        // Elapsed game time in seconds for the log. A request started at 3.2 and ended at 4.0
        // gives 0.8.
        float dif = Time.time;
        yield return request;
        dif = Time.time - dif;

        PrintWWWLog(request, form, dif);
        if (request.error == null)
        {
            // The JSON is stored as received. Any failure the server reports inside a successful
            // reply is left for the caller to find there.
            userData = new JSONObject(request.text);
        }
        else
        {
            userData = null;
            networkError = true;
        }

        request.Dispose();
    }


    private string signUpURL { get { return baseURL + "SignUp"; } }
    /// <summary>
    /// Same flow as sign-in, with name and avatar details added to the form.
    /// </summary>
    public IEnumerator signUpWebService()
    {
        WWWForm form = new WWWForm();

        form.AddField("name", GameManager.Name);
        form.AddField("email", GameManager.Email);
        form.AddField("password", GameManager.Password);
        form.AddField("deviceId", GameManager.DeviceToken);
		form.AddField ("avatarDetail", GameManager.AvatarDetail);

		WWW request = new WWW(signUpURL, form);
        networkError = false;

        float dif = Time.time;
        yield return request;
        dif = Time.time - dif;

        PrintWWWLog(request, form, dif);
        if (request.error == null)
        {
            userData = new JSONObject(request.text);
        }
        else
        {
            userData = null;
            networkError = true;
        }

        request.Dispose();
    }

    private string forgotPasswordURL { get { return baseURL + "ForgotPassword"; } }
    /// <summary>
    /// Only the email is sent. Its reply also goes into userData, replacing any user record held
    /// there.
    /// </summary>
    public IEnumerator forgotPasswordWebService()
    {
        WWWForm form = new WWWForm();

        form.AddField("email", GameManager.Email);

        WWW request = new WWW(forgotPasswordURL, form);
        networkError = false;

        float dif = Time.time;
        yield return request;
        dif = Time.time - dif;

        PrintWWWLog(request, form, dif);
        if (request.error == null)
        {
            userData = new JSONObject(request.text);
        }
        else
        {
            userData = null;
            networkError = true;
        }

        request.Dispose();
    }

    private string userDetailURL { get { return baseURL + "UserDetails"; } }
    public IEnumerator userDetailWebService()
    {
        WWWForm form = new WWWForm();

        // The form holds one empty name and value, so form.data is a minimal body that is posted
        // together with the header dictionary.
        form.AddField(String.Empty, String.Empty);

        WWW request = new WWW(userDetailURL, form.data, header);
        networkError = false;

        float dif = Time.time;
        yield return request;
        dif = Time.time - dif;

        PrintWWWLog(request, form, dif);
        if (request.error == null)
        {
            userData = new JSONObject(request.text);
        }
        else
        {
            userData = null;
            networkError = true;
        }

        request.Dispose();
    }

    private string userDetailUpdateURL { get { return baseURL + "UserDetailsUpdate"; } }
    /// <summary>
    /// Sends GameManager.Name with the given avatar string. The reply replaces userData.
    /// </summary>
    public IEnumerator userDetailUpdateWebService(string avatarDetail)
    {
        WWWForm form = new WWWForm();
        form.AddField("name", GameManager.Name);
        form.AddField("avatarDetail", avatarDetail);

        WWW request = new WWW(userDetailUpdateURL, form.data, header);
        networkError = false;

        float dif = Time.time;
        yield return request;
        dif = Time.time - dif;

        PrintWWWLog(request, form, dif);
        if (request.error == null)
        {
            userData = new JSONObject(request.text);
        }
        else
        {
            userData = null;
            networkError = true;
        }
        request.Dispose();
    }

    private string logOutURL { get { return baseURL + "LogOut"; } }
    public IEnumerator logOutWebService()
    {
        WWWForm form = new WWWForm();

        form.AddField(String.Empty, String.Empty);

        WWW request = new WWW(logOutURL, form.data, header);
        networkError = false;

        float dif = Time.time;
        yield return request;
        dif = Time.time - dif;

        PrintWWWLog(request, form, dif);
        // The logout reply isn't parsed. Only networkError tells the caller how it went.
        if (request.error == null)
        {

        }
        else
        {
            networkError = true;
        }

        request.Dispose();
    }

    private string getChatListURL { get { return baseURL + "GetChatList"; } }
    public IEnumerator getChatListWebService()
    {
        WWWForm form = new WWWForm();

        form.AddField(String.Empty, String.Empty);

        WWW request = new WWW(getChatListURL, form.data, header);
        networkError = false;

        float dif = Time.time;
        yield return request;
        dif = Time.time - dif;

        PrintWWWLog(request, form, dif);
        if (request.error == null)
        {
            chatListData = new JSONObject(request.text);
        }
        else
        {
            chatListData = null;
            networkError = true;
        }

        request.Dispose();
    }

    private string createChatURL { get { return baseURL + "createChat"; } }
    /// <summary>
    /// chatType 0 adds the opponent's userId. Other types send only the type and name: 1 with
    /// groupName "Team" posts chatType=1 and chatName=Team.
    /// </summary>
    public IEnumerator createChatWebService(int chatType = 0, string groupName = "")
    {
        WWWForm form = new WWWForm();
        if (chatType == 0)
        {
            form.AddField("userId", GameManager.OpponentId);
        }
        form.AddField("chatType", chatType);
        form.AddField("chatName", groupName);

        WWW request = new WWW(createChatURL, form.data, header);
        networkError = false;

        float dif = Time.time;
        yield return request;
        dif = Time.time - dif;

        PrintWWWLog(request, form, dif);
        if (request.error == null)
        {
            createChatData = new JSONObject(request.text);
        }
        else
        {
            createChatData = null;
            networkError = true;
        }

        request.Dispose();
    }

    private string getOnlineURL { get { return baseURL + "ListOfActiveUser"; } }
    public IEnumerator getOnlineUserWebService()
    {
        WWWForm form = new WWWForm();

        form.AddField(String.Empty, String.Empty);

        WWW request = new WWW(getOnlineURL, form.data, header);
        networkError = false;

        float dif = Time.time;
        yield return request;
        dif = Time.time - dif;

        PrintWWWLog(request, form, dif);
        if (request.error == null)
        {
            onlineUserListData = new JSONObject(request.text);
        }
        else
        {
            onlineUserListData = null;
            networkError = true;
        }

        request.Dispose();
    }

    private string getOldMessageURL { get { return baseURL + "getOldMessages"; } }
    public IEnumerator getOldMessageWebService()
    {
        WWWForm form = new WWWForm();
        print(GameManager.chatId);
        form.AddField("chatId", GameManager.chatId);

        WWW request = new WWW(getOldMessageURL, form.data, header);
        networkError = false;

        float dif = Time.time;
        yield return request;
        dif = Time.time - dif;

        PrintWWWLog(request, form, dif);
        if (request.error == null)
        {
            getOldMessageData = new JSONObject(request.text);
        }
        else
        {
            getOldMessageData = null;
            networkError = true;
        }

        request.Dispose();
    }

    private string getMessageURL { get { return baseURL + "getMessages"; } }
    /// <summary>
    /// Unlike the other calls, this one neither times nor logs its request, so PrintWWWLog settings
    /// have no effect on it.
    /// </summary>
    public IEnumerator getMessageWebService()
    {
        WWWForm form = new WWWForm();

        form.AddField("messageId", GameManager.messageId);

        WWW request = new WWW(getMessageURL, form.data, header);
        networkError = false;

        yield return request;

        if (request.error == null)
        {
            getMessageData = new JSONObject(request.text);
        }
        else
        {
            getMessageData = null;
            networkError = true;
        }

        request.Dispose();
    }

    private string sendMessageURL { get { return baseURL + "sendMessage"; } }
    public IEnumerator sendMessageWebService(string msg)
    {
        WWWForm form = new WWWForm();
        form.AddField("chatId", GameManager.chatId);
        form.AddField("message", msg);

        WWW request = new WWW(sendMessageURL, form.data, header);
        networkError = false;

        float dif = Time.time;
        yield return request;
        dif = Time.time - dif;
        PrintWWWLog(request, form, dif);

        if (request.error == null)
        {
            sendMessageData = new JSONObject(request.text);
        }
        else
        {
            sendMessageData = null;
            networkError = true;
        }

        request.Dispose();
    }

    private string AddMemberToGroupUrl { get { return baseURL + "AddMemberToGroup"; } }
    /// <summary>
    /// memberList is sent unchanged as a single field, alongside the current chatId.
    /// </summary>
    public IEnumerator addMemberToGroup(string memberList)
    {
        WWWForm form = new WWWForm();
        form.AddField("chatId", GameManager.chatId);
        form.AddField("groupMemberList", memberList);

        WWW request = new WWW(AddMemberToGroupUrl, form.data, header);
        networkError = false;

        float dif = Time.time;
        yield return request;
        dif = Time.time - dif;

        PrintWWWLog(request, form, dif);
        if (request.error == null)
        {
            addMemberToGroupData = new JSONObject(request.text);
        }
        else
        {
            addMemberToGroupData = null;
            networkError = true;
        }

        request.Dispose();
    }
    private string removeMemberFromGroupUrl { get { return baseURL + "removeFromGroup"; } }
    /// <summary>
    /// Only the current chatId is sent. The reply lands in removeMemberFromGroupData.
    /// </summary>
    public IEnumerator RemoveMemberFromGroup()
    {
        WWWForm form = new WWWForm();
        form.AddField("chatId", GameManager.chatId);

        WWW request = new WWW(removeMemberFromGroupUrl, form.data, header);
        networkError = false;

        float dif = Time.time;
        yield return request;
        dif = Time.time - dif;

        PrintWWWLog(request, form, dif);
        if (request.error == null)
        {
            removeMemberFromGroupData = new JSONObject(request.text);
        }
        else
        {
            removeMemberFromGroupData = null;
            networkError = true;
        }

        request.Dispose();
    }

    private string deleteMsgUrl { get { return baseURL + "deleteMessage"; } }
    public IEnumerator DeleteMsg(long msgId)
    {
        WWWForm form = new WWWForm();

        // The long id is sent as its decimal string, so 1234567890123 arrives exact, without
        // passing through an int.
        form.AddField("messageId", msgId.ToString());

        WWW request = new WWW(deleteMsgUrl, form.data, header);
        networkError = false;

        float dif = Time.time;
        yield return request;
        dif = Time.time - dif;

        PrintWWWLog(request, form, dif);
        if (request.error == null)
        {
            deleteMsgData = new JSONObject(request.text);
        }
        else
        {
            deleteMsgData = null;
            networkError = true;
        }

        request.Dispose();
    }
    #endregion

    // Debugging
    #region Debugging

    void PrintWWWLog(WWW request, WWWForm form, float loadtime = 0)
    {
        // Masks password values before logging, so email=a&password=xyz&deviceId=d becomes
        // email=a&password=***&deviceId=d. The body is read as UTF-8 and shown after a ? so the
        // line reads like a query string.
        string formText = System.Text.RegularExpressions.Regex.Replace(System.Text.Encoding.UTF8.GetString(form.data), "password=[^&]*", "password=***");
        string makeRequest = request.url + "?" + formText;
        string makeError = request.error + "?" + formText;
        string timeTaken = loadtime + "";

        // With ignoreImageLog on, image URLs skip the logType check and are logged only on error.
        if (ignoreImageLog &&
            (request.url.Contains(".png") || request.url.Contains(".jpg") || request.url.Contains(".jpeg")))
        {
            if (request.error != null)
            {
                Debug.Log(makeRequest + "\nTime : " + timeTaken + "\n\n" + makeError);
            }
            return;
        }
        // Log_Complete logs URL, body, time and the response or error. Log_Responce_Only logs just
        // the response text on success and the full line on error. Log_Error_Only logs failures
        // only. Not_Log matches no branch, so nothing is written.
        if (logType == LogType.Log_Complete)
        {
            if (request.error == null)
            {
                Debug.Log(makeRequest + "\nTime : " + timeTaken + "\n\n" + request.text);
            }
            else
            {
                Debug.Log(makeRequest + "\nTime : " + timeTaken + "\n\n" + makeError);
            }
        }
        else if (logType == LogType.Log_Responce_Only)
        {
            if (request.error == null)
            {
                Debug.Log(request.text);
            }
            else
            {
                Debug.Log(makeRequest + "\nTime : " + timeTaken + "\n\n" + makeError);
            }
        }
        else if (logType == LogType.Log_Error_Only)
        {
            if (request.error != null)
            {
                Debug.Log(makeRequest + "\nTime : " + timeTaken + "\n\n" + makeError);
            }
        }
    }
    public enum LogType
    {
        Log_Complete, Log_Error_Only, Log_Responce_Only, Not_Log
    }

    #endregion
}
