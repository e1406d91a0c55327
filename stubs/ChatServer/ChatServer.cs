// Stands in for the app's chat server, which can't be had here: the calls that WebSeviceData makes, answered
// from what earlier calls stored, in memory. Every reply is HTTP 200 with {"StatusCode", "Message", "Content"}.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

public class ChatServer : IDisposable
{
    class User { public int userId; public string name, email, password, avatarDetail; }
    class Chat { public int chatId, chatType; public string chatName; public List<User> member = new List<User>(); }
    class Message { public long messageId; public Chat chat; public User sender; public string text; }

    readonly List<User> users = new List<User>();
    readonly List<Chat> chats = new List<Chat>();
    readonly List<Message> messages = new List<Message>();
    readonly Dictionary<string, User> tokens = new Dictionary<string, User>();
    readonly HttpListener listener = new HttpListener();
    long lastMessageId;

    public static void Main()
    {
        new ChatServer().Start("http://127.0.0.1:5080/");
        Console.WriteLine("Chat server at http://127.0.0.1:5080/app1/chat_app/; Ctrl+C stops it.");
        Thread.Sleep(Timeout.Infinite);
    }

    public ChatServer Start(string prefix)
    {
        listener.Prefixes.Add(prefix);
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
        return this;
    }

    public void Dispose() { listener.Close(); }

    void Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (Exception) { return; }
            NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
            (int status, string message, object content) = Handle(context.Request.Url.Segments.Last(), form, context.Request.Headers["token"]);
            byte[] reply = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { StatusCode = status, Message = message, Content = content }));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(reply);
            context.Response.Close();
        }
    }

    static readonly Dictionary<string, string[]> neededFields = new Dictionary<string, string[]>
    {
        ["SignUp"] = new[] { "name", "email", "password", "deviceId", "avatarDetail" },
        ["SignIn"] = new[] { "email", "password", "deviceId" },
        ["ForgotPassword"] = new[] { "email" },
        ["UserDetailsUpdate"] = new[] { "name", "avatarDetail" },
        ["createChat"] = new[] { "chatType" },
        ["getOldMessages"] = new[] { "chatId" },
        ["getMessages"] = new[] { "messageId" },
        ["sendMessage"] = new[] { "chatId", "message" },
        ["AddMemberToGroup"] = new[] { "chatId", "groupMemberList" },
        ["removeFromGroup"] = new[] { "chatId" },
        ["deleteMessage"] = new[] { "messageId" },
    };

    (int, string, object) Handle(string call, NameValueCollection form, string token)
    {
        User me = token == null ? null : tokens.GetValueOrDefault(token);
        if (me == null && call != "SignUp" && call != "SignIn" && call != "ForgotPassword")
            return (401, "Please sign in again", null);
        string[] needed = neededFields.GetValueOrDefault(call, new string[0]);
        if (call == "createChat")
            needed = new[] { form["chatType"] == "0" ? "userId" : "chatName" };
        string missing = needed.FirstOrDefault(name => string.IsNullOrEmpty(form[name]));
        if (missing != null)
            return (400, missing + " is needed", null);
        Chat chat = chats.Find(c => c.chatId.ToString() == form["chatId"]);
        if (form["chatId"] != null && (chat == null || !chat.member.Contains(me)))
            return (403, "You are not a member of this chat", null);

        switch (call)
        {
            case "SignUp":
                if (users.Any(u => u.email == form["email"]))
                    return (409, "This email is taken", null);
                users.Add(new User { userId = users.Count + 1, name = form["name"], email = form["email"], password = form["password"], avatarDetail = form["avatarDetail"] });
                return (200, "Signed up", SignIn(users.Last()));
            case "SignIn":
                User user = users.Find(u => u.email == form["email"] && u.password == form["password"]);
                return user == null ? (401, "Wrong email or password", null) : (200, "Signed in", SignIn(user));
            case "ForgotPassword":
                return users.Any(u => u.email == form["email"]) ? (200, "A mail to reset your password went out", null) : (404, "No account has this email", null);
            case "UserDetails":
                return (200, "", Show(me));
            case "UserDetailsUpdate":
                me.name = form["name"];
                me.avatarDetail = form["avatarDetail"];
                return (200, "Updated", Show(me));
            case "LogOut":
                tokens.Remove(token);
                return (200, "Logged out", null);
            case "GetChatList":
                return (200, "", chats.Where(c => c.member.Contains(me)).Select(Show));
            case "ListOfActiveUser":
                return (200, "", tokens.Values.Distinct().Where(u => u != me).Select(Show));
            case "createChat":
                return CreateChat(me, form);
            case "getOldMessages":
                return (200, "", new { chat.chatType, messageList = messages.Where(m => m.chat == chat).Reverse().Select(m => Show(m, me)) });
            case "getMessages":
                long.TryParse(form["messageId"], out long after);
                return (200, "", messages.Where(m => m.messageId > after && m.sender != me && m.chat.member.Contains(me)).Reverse()
                    .Select(m => new Dictionary<string, object>(Show(m, me)) { ["chatId"] = m.chat.chatId, ["chatType"] = m.chat.chatType }));
            case "sendMessage":
                messages.Add(new Message { messageId = ++lastMessageId, chat = chat, sender = me, text = form["message"] });
                return (200, "Sent", new { messageId = lastMessageId });
            case "AddMemberToGroup":
                foreach (string id in form["groupMemberList"].Split(','))
                    chat.member.AddRange(users.Where(u => u.userId.ToString() == id.Trim() && !chat.member.Contains(u)));
                return (200, "Added", Show(chat));
            case "removeFromGroup":
                chat.member.Remove(me);
                return (200, "You left the group", null);
            case "deleteMessage":
                Message message = messages.Find(m => m.messageId.ToString() == form["messageId"]);
                if (message == null)
                    return (404, "No such message", null);
                if (message.sender != me)
                    return (403, "Only the sender can delete a message", null);
                messages.Remove(message);
                return (200, "Deleted", null);
        }
        return (404, "No such call", null);
    }

    (int, string, object) CreateChat(User me, NameValueCollection form)
    {
        if (form["chatType"] == "0")
        {
            User other = users.Find(u => u.userId.ToString() == form["userId"]);
            if (other == null)
                return (404, "No such user", null);
            Chat shared = chats.Find(c => c.chatType == 0 && c.member.Contains(me) && c.member.Contains(other));
            if (shared != null)
                return (405, "You already chat with this user", new { shared.chatId });
            chats.Add(new Chat { chatId = chats.Count + 1, chatType = 0, chatName = "", member = { me, other } });
        }
        else
            chats.Add(new Chat { chatId = chats.Count + 1, chatType = 1, chatName = form["chatName"], member = { me } });
        return (200, "Chat created", new { chats.Last().chatId });
    }

    Dictionary<string, object> SignIn(User user)
    {
        string token = Guid.NewGuid().ToString("N");
        tokens[token] = user;
        return new Dictionary<string, object>(Show(user)) { ["token"] = token };
    }

    static Dictionary<string, object> Show(User user)
    {
        return new Dictionary<string, object> { ["userId"] = user.userId, ["name"] = user.name, ["email"] = user.email, ["avatarDetail"] = user.avatarDetail };
    }

    static object Show(Chat chat)
    {
        return new { chat.chatId, chat.chatType, chat.chatName, member = chat.member.Select(Show) };
    }

    static Dictionary<string, object> Show(Message message, User me)
    {
        return new Dictionary<string, object> { ["messageId"] = message.messageId, ["message"] = message.text, ["name"] = message.sender.name, ["owner"] = message.sender == me ? "true" : "false" };
    }
}
