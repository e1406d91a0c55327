using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// The engine's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts with a fresh engine and, unless it says otherwise, a fresh server at the address that
/// GameSettingFile gives. Users sign up as NAME@chat with the password pw; their ids count from 1.
/// </summary>
public abstract class AppTest : IDisposable
{
    static readonly HttpClient client = new HttpClient();
    readonly ChatServer server;

    protected AppTest(bool serverUp = true)
    {
        Host.Reset();
        PlayerPrefs.DeleteAll();
        WebSeviceData.intance = null;
        WebSeviceData.header = null;
        GameManager.messageId = 0;
        if (serverUp)
            server = new ChatServer().Start("http://127.0.0.1:5080/");
    }

    public void Dispose() { server?.Dispose(); }

    /// <summary>A call to the server, as another client makes it.</summary>
    protected static JToken Call(string call, string token, string form)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:5080/app1/chat_app/" + call)
        {
            Content = new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded")
        };
        request.Headers.Add("token", token ?? "");
        return JToken.Parse(client.Send(request).Content.ReadAsStringAsync().Result);
    }

    /// <summary>Signs NAME up and gives the token.</summary>
    protected static string SignUp(string name, string avatarDetail = "1")
    {
        return (string)Call("SignUp", null, $"name={name}&email={name}@chat&password=pw&deviceId=d&avatarDetail={avatarDetail}")["Content"]["token"];
    }

    /// <summary>Keeps NAME's login and starts the app.</summary>
    protected static void Start(string name, string password = "pw")
    {
        GameManager.Email = name + "@chat";
        GameManager.Password = password;
        Player.Boot();
    }

    /// <summary>The texts that the active labels under the object named UNDER show.</summary>
    protected static string[] Texts(string under)
    {
        GameObject named = Player.Named(under);
        return named == null ? new string[0] : Texts(named);
    }

    static string[] Texts(GameObject under)
    {
        return Host.Active(under.transform).Select(g => g.GetComponent<TextMeshProUGUI>()?.text).Where(t => !string.IsNullOrEmpty(t)).ToArray();
    }

    /// <summary>The active children of the object named PARENT.</summary>
    protected static IEnumerable<GameObject> Children(string parent)
    {
        return Player.Named(parent).transform.Cast<Transform>().Select(t => t.gameObject).Where(g => g.activeSelf);
    }

    /// <summary>The bubbles of the open chat, as "Sent hi" or "Received Bob: hi".</summary>
    protected static string[] Bubbles()
    {
        return Children("Messages").Select(b => b.name + " " + string.Join(": ", Texts(b))).ToArray();
    }
}
