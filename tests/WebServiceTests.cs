/*
 * Calls the app's web service coroutines directly, against a live chat server, with no scene in
 * between, and checks the status codes and JSON that the app keeps in WebSeviceData. Each test
 * boots the app so that WebSeviceData.intance exists and sets GameManager fields before a call. It
 * then runs the coroutine on that instance with Run and reads the stored result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The web calls that no scene makes yet, through WebSeviceData as the app has it.</summary>
public class WebServiceTests : AppTest
{
    public WebServiceTests()
    {
        Player.Boot();
    }

    /// <summary>
    /// Half a second of engine time is expected to be enough for one call, since the WWW stub
    /// finishes its request while it is being built.
    /// </summary>
    static void Run(IEnumerator call)
    {
        WebSeviceData.intance.StartCoroutine(call);
        Host.Run(0.5f);
    }

    static void SignInAs(string name)
    {
        // The token comes from signing up directly with the server and goes into the header that
        // the app's calls send.
        WebSeviceData.header = new Dictionary<string, string> { { "token", SignUp(name) } };
    }

    [Fact]
    public void SignUpGivesATokenAndRefusesATakenEmail()
    {
        GameManager.Name = "Ann";
        GameManager.Email = "ann@chat";
        GameManager.Password = "pw";
        Run(WebSeviceData.intance.signUpWebService());
        Assert.Equal(200, WebSeviceData.userData.StatusCode);
        Assert.NotEmpty(WebSeviceData.userData.Content.GetField("token").MyStr);
        // The same email is refused with 409 the second time.
        Run(WebSeviceData.intance.signUpWebService());
        Assert.Equal(409, WebSeviceData.userData.StatusCode);
    }

    [Fact]
    public void ForgotPasswordRefusesAnUnknownEmail()
    {
        SignUp("Ann");
        // SignUp registered Ann as Ann@chat, so this address is known; the next one is not, and it
        // gives 404.
        GameManager.Email = "Ann@chat";
        Run(WebSeviceData.intance.forgotPasswordWebService());
        Assert.Equal(200, WebSeviceData.userData.StatusCode);
        GameManager.Email = "nobody@chat";
        Run(WebSeviceData.intance.forgotPasswordWebService());
        Assert.Equal(404, WebSeviceData.userData.StatusCode);
    }

    [Fact]
    public void UserDetailsAreReadAndUpdated()
    {
        SignInAs("Ann");
        Run(WebSeviceData.intance.userDetailWebService());
        Assert.Equal("Ann", WebSeviceData.userData.Content.GetField("name").MyStr);
        GameManager.Name = "Anna";
        // 3 is the new avatarDetail, which is read back below along with the new name.
        Run(WebSeviceData.intance.userDetailUpdateWebService("3"));
        Run(WebSeviceData.intance.userDetailWebService());
        Assert.Equal(("Anna", "3"), (WebSeviceData.userData.Content.GetField("name").MyStr, WebSeviceData.userData.Content.GetField("avatarDetail").MyStr));
    }

    [Fact]
    public void AfterLogOutTheTokenIsRefused()
    {
        SignInAs("Ann");
        Run(WebSeviceData.intance.logOutWebService());
        Run(WebSeviceData.intance.getChatListWebService());
        Assert.Equal(401, WebSeviceData.chatListData.StatusCode);
    }

    [Fact]
    public void AGroupIsMadeAndFilledAndTheChatListShowsItsMembers()
    {
        SignInAs("Ann");
        SignUp("Bob");
        Run(WebSeviceData.intance.createChatWebService(1, "team"));
        // The new chat's id comes back as a number in chatId and is kept in GameManager.chatId
        // before Bob, user 2, is added.
        GameManager.chatId = (int)WebSeviceData.createChatData.Content.GetField("chatId").n;
        Run(WebSeviceData.intance.addMemberToGroup("2"));
        Run(WebSeviceData.intance.getChatListWebService());
        JSONObject group = WebSeviceData.chatListData.Content.list.Single();
        Assert.Equal("team", group.GetField("chatName").MyStr);
        // The group's member list includes its creator, Ann, ahead of Bob.
        Assert.Equal(new[] { "Ann", "Bob" }, group.GetField("member").list.Select(m => m.GetField("name").MyStr));
    }

    [Fact]
    public void ImagesLoadFromFilesAtTheirSizeAndAMissingOneGivesTheBlankSprite()
    {
        string file = Path.GetTempFileName();
        // The file holds only a short header, enough for the stub to read an image size from.
        File.WriteAllBytes(file, new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 3, 0, 0, 0, 2, 8, 6, 0, 0, 0 });
        // Appending .missing gives a path with no file behind it, so those loads fail.
        string png = new Uri(file).AbsoluteUri, missing = png + ".missing";
        Sprite blank = GeneralFunction.intance.blankSprite;
        Image image = new GameObject("Image").AddComponent<Image>(), blankImage = new GameObject("Blank").AddComponent<Image>();
        RawImage raw = new GameObject("Raw").AddComponent<RawImage>(), blankRaw = new GameObject("BlankRaw").AddComponent<RawImage>();
        // The queued loads get no Run of their own; they are expected to be done once the Run
        // calls below have passed.
        WebSeviceData.intance.AddToLoadImageQueue(image, png);
        WebSeviceData.intance.AddToLoadImageQueue(blankImage, missing);
        WebSeviceData.intance.AddToLoadImageQueue(raw, png);
        WebSeviceData.intance.AddToLoadImageQueue(blankRaw, missing);
        Sprite sprite = null, blankSprite = null;
        Texture2D texture = null, blankTexture = null;
        Run(WebSeviceData.intance.getSpriteFromWeb(s => sprite = s, png));
        Run(WebSeviceData.intance.getSpriteFromWeb(s => blankSprite = s, missing));
        Run(WebSeviceData.intance.getTextureFromWeb(t => texture = t, png));
        Run(WebSeviceData.intance.getTextureFromWeb(t => blankTexture = t, missing));
        File.Delete(file);
        Assert.Equal((3, 2), (image.sprite.texture.width, image.sprite.texture.height));
        Assert.Equal((3, 2), (raw.texture.width, raw.texture.height));
        Assert.Equal((3, 2), (sprite.texture.width, texture.height));
        // A failed load gives the shared blank sprite itself and, for raw images and textures,
        // that sprite's texture.
        Assert.Same(blank, blankImage.sprite);
        Assert.Same(blank.texture, blankRaw.texture);
        Assert.Same(blank, blankSprite);
        Assert.Same(blank.texture, blankTexture);
    }
}
