/*
 * Checks single scripts with no server running: the encrypted login in GameManager, the server
 * address, the network error shown when the server can't be reached, the long-press button and the
 * logo animations.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ScriptTests : AppTest
{
    public ScriptTests() : base(serverUp: false) { }

    [Fact]
    public void GameManagerKeepsTheLoginEncrypted()
    {
        Assert.Equal((string.Empty, string.Empty, string.Empty, 0), (GameManager.Email, GameManager.Password, GameManager.UserId, GameManager.OpponentId));
        GameManager.Email = "ann@chat";
        GameManager.Password = "secret";
        GameManager.UserId = "7";
        GameManager.OpponentId = 9;
        Assert.Equal(("ann@chat", "secret", "7", 9), (GameManager.Email, GameManager.Password, GameManager.UserId, GameManager.OpponentId));
        // The plain value is passed as GetString's default, so the check fails both when a key is
        // missing and when it holds the plain text.
        foreach ((string key, string value) in new[] { ("Email", "ann@chat"), ("Password", "secret"), ("UserID", "7"), ("OpppnentId", "9") })
            Assert.NotEqual(value, PlayerPrefs.GetString(key, value));
    }

    [Fact]
    public void TheAppPointsAtTheServerOfGameSettingFileAndShowsWhenItIsDown()
    {
        Start("Ann");
        Assert.Equal("http://127.0.0.1:5080/app1/chat_app/", WebSeviceData.baseURL);
        // No server runs for these tests, so starting the app must show the network error.
        Assert.Equal(new[] { "Network error" }, Texts("NetworkError"));
    }

    [Fact]
    public void ALongPressFiresOnlyOnceHeldForItsHoldTime()
    {
        ButtonLongPress button = new GameObject("Bubble").AddComponent<ButtonLongPress>();
        int fired = 0;
        button.onLongPress.AddListener(() => fired++);
        // Pressed for 0.9 s and released, then pressed for 0.9 s and left, it never fires; held
        // for a full second, it fires once.
        button.OnPointerDown(null);
        Host.Run(0.9f);
        button.OnPointerUp(null);
        button.OnPointerDown(null);
        Host.Run(0.9f);
        button.OnPointerExit(null);
        Host.Run(2);
        Assert.Equal(0, fired);
        button.OnPointerDown(null);
        Host.Run(1);
        Assert.Equal(1, fired);
    }

    [Fact]
    public void TheLogoAnimationPlaysOnTheHandsAndTheEyes()
    {
        LogoAnimationScript logo = null;
        // The scene builder runs when Logo loads; the short Run lets the loaded scene take its
        // first steps before its methods are called.
        Host.scenes["Logo"] = () =>
        {
            logo = new GameObject("Logo").AddComponent<LogoAnimationScript>();
            logo.hands = new GameObject("Hands");
            logo.logo = new GameObject("Eyes");
            logo.hands.AddComponent<Animator>();
            logo.logo.AddComponent<Animator>();
        };
        SceneManager.LoadScene("Logo");
        Host.Run(0.1f);
        Animator hands = logo.hands.GetComponent<Animator>(), eyes = logo.logo.GetComponent<Animator>();
        logo.HandsOn();
        Assert.Equal("HandsOnEyesAnimation", hands.last);
        logo.HandsOff();
        Assert.Equal("HandsOffEyesAnimation", hands.last);
        logo.HandsIdle();
        Assert.Equal("HandsIdleAnimation", hands.last);
        logo.EyesAnimation();
        Assert.Equal("AnimateEye", eyes.last);
        logo.EyesIdle();
        Assert.Equal("StopAnimate", eyes.last);
    }
}
