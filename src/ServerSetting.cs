/*
 * Plain serializable server entry that JsonUtility fills from GameSettingFile's ServerList,
 * matched by field name.
 */
using UnityEngine;

[System.Serializable]
public class ServerSetting
{
    public string ServreName;
    public string BuildName;
    public string ApiServerURL;
}
