/*
 * Checks the scenes that the app builds by driving it with user gestures through Player while a
 * live chat server runs. Each test first sets up server state with SignUp and Call, as other
 * clients would, so users and chats get ids 1, 2, 3 in the order they are made. It then starts the
 * app as Ann and checks the labels, the chat bubbles and what the server holds afterwards.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The scenes that player/ builds, driven by the gestures a user makes.</summary>
public class SceneTests : AppTest
{
    [Fact]
    public void HomeSignsInAndListsTheChatsAndTheUsersOnline()
    {
        string ann = SignUp("Ann");
        SignUp("Bob");
        SignUp("Cid");
        // chatType 0 with userId 2 makes a one-to-one chat with Bob; chatType 1 with a chatName
        // makes a group.
        Call("createChat", ann, "userId=2&chatType=0");
        Call("createChat", ann, "chatType=1&chatName=team");
        Call("LogOut", ann, "");
        Start("Ann");
        // A one-to-one row shows the other user's name, and a group row shows its name and then
        // (group); Ann herself is not listed online.
        Assert.Equal(new[] { "Bob", "team", "(group)" }, Texts("Chats"));
        Assert.Equal(new[] { "Bob", "Cid" }, Texts("Online"));
    }

    [Fact]
    public void AWrongPasswordShowsTheServersMessage()
    {
        SignUp("Ann");
        Start("Ann", "wrong");
        Assert.Equal(new[] { "Wrong email or password" }, Texts("Toast"));
        Assert.Empty(Texts("Chats"));
    }

    [Fact]
    public void AChatOpensFromItsRowWithItsHistoryThenShowsNewMessages()
    {
        // Bob's avatarDetail, 2, becomes the name of the object under Opponent and of the object
        // whose Animator is checked at the end.
        string ann = SignUp("Ann"), bob = SignUp("Bob", "2");
        Call("createChat", ann, "userId=2&chatType=0");
        Call("sendMessage", ann, "chatId=1&message=hi");
        Call("sendMessage", bob, "chatId=1&message=hello");
        Call("sendMessage", ann, "chatId=1&message=how are you");
        Start("Ann");
        Player.Gesture("click Bob");
        Assert.Equal(new[] { "Bob" }, Texts("Title"));
        Assert.Equal(new[] { "Sent hi", "Received hello", "Sent how are you" }, Bubbles());
        Assert.Equal(new[] { "2" }, Children("Opponent").Select(g => g.name));
        Call("sendMessage", bob, "chatId=1&message=fine");
        // Three seconds pass so that the open chat picks up Bob's new message.
        Player.Gesture("wait 3");
        Assert.Equal("Received fine", Bubbles().Last());
        Assert.Equal("Talk", Player.Named("2").GetComponent<Animator>().last);
    }

    [Fact]
    public void SendingPostsTheTrimmedTextAndABlankTextNothing()
    {
        SignUp("Ann");
        string bob = SignUp("Bob");
        Call("createChat", bob, "userId=1&chatType=0");
        Start("Ann");
        Player.Gesture("click Bob");
        // A text of only spaces sends nothing; the second text is trimmed to see you, and the box
        // is emptied after sending.
        Player.Gesture("type Message    ");
        Player.Gesture("click Send");
        Player.Gesture("type Message  see you ");
        Player.Gesture("click Send");
        Assert.Equal(new[] { "Sent see you" }, Bubbles());
        Assert.Equal(string.Empty, Player.Find<TMP_InputField>("Message").text);
        Assert.Equal(new[] { "see you" }, Call("getOldMessages", bob, "chatId=1")["Content"]["messageList"].Select(m => (string)m["message"]));
    }

    [Fact]
    public void ANewChatWithAUserOnlineIsPolledAndOpensAgainWithItsHistory()
    {
        SignUp("Ann");
        string bob = SignUp("Bob");
        Start("Ann");
        Player.Gesture("click Bob");
        // Clicking a user who is online but has no chat with Ann yet creates a chat on the server,
        // as Bob's chat list shows.
        Assert.Single(Call("GetChatList", bob, "")["Content"]);
        Call("sendMessage", bob, "chatId=1&message=welcome");
        Player.Gesture("wait 3");
        Assert.Equal(new[] { "Received welcome" }, Bubbles());
        Player.Gesture("click Back");
        // Opening Bob again from the Online list must reuse chat 1: its history shows, and Bob
        // still has one chat.
        Player.Gesture("click Bob", "Online");
        Assert.Equal(new[] { "Received welcome" }, Bubbles());
        Assert.Single(Call("GetChatList", bob, "")["Content"]);
    }

    [Fact]
    public void AGroupListsItsMembersAndCanBeLeft()
    {
        string ann = SignUp("Ann"), bob = SignUp("Bob");
        SignUp("Cid");
        Call("createChat", ann, "chatType=1&chatName=team");
        Call("AddMemberToGroup", ann, "chatId=1&groupMemberList=2,3");
        Call("sendMessage", bob, "chatId=1&message=yo");
        Start("Ann");
        Player.Gesture("click team");
        // The title comes out capitalised, Team, though the group is named team.
        Assert.Equal(new[] { "Team" }, Texts("Title"));
        // In a group, a received bubble puts the sender's name before the text.
        Assert.Equal(new[] { "Received Bob: yo" }, Bubbles());
        Player.Gesture("click Info");
        Assert.Equal(new[] { "Ann", "Bob", "Cid" }, Texts("List"));
        // Exit leaves the group: Ann has no chats left, and the app is back at HomeScene.
        Player.Gesture("click Exit");
        Assert.Empty(Call("GetChatList", ann, "")["Content"]);
        Assert.NotNull(Player.Named("HomeScene"));
    }

    /// <summary>Opens Ann's chat with Bob and holds Ann's message "oops"; gives Ann's token.</summary>
    static string HoldOwnMessage()
    {
        string ann = SignUp("Ann");
        SignUp("Bob");
        Call("createChat", ann, "userId=2&chatType=0");
        Call("sendMessage", ann, "chatId=1&message=oops");
        Start("Ann");
        Player.Gesture("click Bob");
        Player.Gesture("hold oops");
        return ann;
    }

    [Fact]
    public void HoldingOwnMessageAsksFirstThenYesDeletesItAndNoKeepsIt()
    {
        string ann = HoldOwnMessage();
        Assert.Equal(new[] { "Are you sure to Delete Message ?" }, Texts("Confirm"));
        Player.Gesture("click No");
        Assert.Empty(Texts("Confirm"));
        Assert.Equal(new[] { "Sent oops" }, Bubbles());
        Assert.Single(Call("getOldMessages", ann, "chatId=1")["Content"]["messageList"]);
        Player.Gesture("hold oops");
        Player.Gesture("click Yes");
        Assert.Empty(Bubbles());
        Assert.Empty(Call("getOldMessages", ann, "chatId=1")["Content"]["messageList"]);
    }

    [Fact]
    public void ADeleteThatTheServerRefusesShowsItsMessageAndKeepsTheBubble()
    {
        string ann = HoldOwnMessage();
        // The message, id 1, is deleted without the app knowing, so the server refuses the Yes
        // that follows.
        Call("deleteMessage", ann, "messageId=1");
        Player.Gesture("click Yes");
        Assert.Equal(new[] { "No such message" }, Texts("Toast"));
        Assert.Equal(new[] { "Sent oops" }, Bubbles());
    }
}
