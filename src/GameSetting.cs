/*
 * Reads server settings from the JSON resource GameSettingFile through static accessors. The
 * gameSetting property reloads and parses that file on every access.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GameSetting
{
    public List<ServerSetting> ServerList;
    public int currentServerIndex;

    public static int CurrentServerIndex { get { return gameSetting.currentServerIndex; } }
    /// <summary>
    /// This reads the file twice, once for the list and once for the index; an index outside the
    /// list throws.
    /// </summary>
    public static ServerSetting CurrentServer { get { return gameSetting.ServerList[gameSetting.currentServerIndex]; } }

    public static List<ServerSetting> AllServerList { get { return gameSetting.ServerList; } }

    private static GameSetting gameSetting
    {
        get
        {
            // If the resource is missing, Load returns null and the text access throws.
            string jsonData = Resources.Load<TextAsset>("GameSettingFile").text;
            GameSetting setting = new GameSetting();
            JsonUtility.FromJsonOverwrite(jsonData, setting);
            return setting;
        }
    }
}
