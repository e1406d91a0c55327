/*
 * Holds app-wide static state shared across scenes. Account values are saved through MyEncryptor
 * under fixed keys. DeviceToken and AvatarDetail use plain PlayerPrefs with defaults. Chat fields
 * pass the selected conversation between scenes, and helpers send analytics events.
 */
using UnityEngine;
using UnityEngine.Analytics;

public class GameManager : MonoBehaviour
{

    private static byte[] IV = new byte[16];
    public static SecureEncryptor MyEncryptor = new SecureEncryptor("CHANGE_ME_16BYTE", IV);

    public static string storeURL
    {
        get
        {
            return "https://play.google.com/store/apps/details?id=com.ralrerex.chatgame";
        }
    }

    public static int OpponentId
    {
        get { return MyEncryptor.GetInt("OpppnentId", 0); }
        set { MyEncryptor.SetInt("OpppnentId", value); }
    }
    private static string _UserId = string.Empty;

    public static string UserId
    {
        get { return MyEncryptor.GetString("UserID", string.Empty); }
        set { MyEncryptor.SetString("UserID", value); }
    }
    public static string Name
    {
        get { return MyEncryptor.GetString("Name", string.Empty); }
        set { MyEncryptor.SetString("Name", value); }
    }
    public static string Email
    {
        get { return MyEncryptor.GetString("Email", string.Empty); }
        set { MyEncryptor.SetString("Email", value); }
    }
    public static string Password
    {
        get { return MyEncryptor.GetString("Password", string.Empty); }
        set { MyEncryptor.SetString("Password", value); }
    }
    public static bool isLogin
    {
        // Stored as the int 1 for true and 0 for false; a missing key reads as false.
        get { return MyEncryptor.GetInt("isLogin", 0) == 1 ? true : false; }
        set { MyEncryptor.SetInt("isLogin", value == true ? 1 : 0); }
    }
    public static string DeviceToken
    {
        get
        {
            // With nothing saved, this falls back to the device identifier with "1" appended.
            return PlayerPrefs.GetString("DeviceToken", SystemInfo.deviceUniqueIdentifier + "1");
        }
        set
        {
            PlayerPrefs.SetString("DeviceToken", value);
        }
    }
    public static string AvatarDetail
    {
        get
        {
            return PlayerPrefs.GetString("AvatarDetail", "1");
        }
        set
        {
            PlayerPrefs.SetString("AvatarDetail", value);
        }
    }

    //Chat Scene
    public static int chatId = -1;
    /// <summary>
    /// Overwritten by ChatScene with the id of the last message it processes.
    /// </summary>
    public static int messageId = 0;
    public static int currentClientID = 0;
    public static string chatTitle = string.Empty;
    public static bool isFromNewUser = false;
    public static string opponentAvatarDetail;

    /*********************************** Custome Event Handle Method **********************************/
    public static void LogEvent(string eventName)
    {
        Analytics.CustomEvent(eventName);
        Debug.Log("Event Log : " + eventName);
    }
    public static void LogEvent(string eventName, JSONObject data)
    {
        // The JSONObject is converted to a dictionary for the analytics call.
        Analytics.CustomEvent(eventName, data.ToDictionary());
    }
    public static void setAnalyticsUserID()
    {
        Analytics.SetUserId(UserId);
    }
    public static void setAnalyticsUserGender(int PlayerGender)
    {
        // Only the value 1 maps to Male; every other value, including 0, maps to Female.
        if (PlayerGender == 1)
        {
            Analytics.SetUserGender(UnityEngine.Analytics.Gender.Male);
        }
        else
        {
            Analytics.SetUserGender(UnityEngine.Analytics.Gender.Female);
        }
    }
}
