// Stand-in for the game portal, the cloud-save service and the avatar host that the game's scripts call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

/// <summary>
/// Answers the paths the game asks for, in the reply formats it parses. Accounts (user:password
/// lines), issued tokens, the cloud data (cloud.json, one object a player) and the version file
/// live in the data folder.
/// </summary>
public class Portal
{
    // A blank 1x1 PNG, served for every avatar.
    static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC");
    readonly HttpListener listener = new HttpListener();
    readonly string data;
    readonly object gate = new object();

    public Portal(int port, string dataFolder)
    {
        data = dataFolder;
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        listener.BeginGetContext(Serve, null);
    }

    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
        new Portal(port, args.Length > 1 ? args[1] : Path.Combine("stubs", "Portal", "data"));
        Console.WriteLine($"Portal on http://127.0.0.1:{port}/ (Ctrl+C to stop)");
        System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
    }

    public void Stop() => listener.Close();

    void Serve(IAsyncResult result)
    {
        HttpListenerContext context;
        try { context = listener.EndGetContext(result); }
        catch (Exception) { return; }
        listener.BeginGetContext(Serve, null);
        byte[] body;
        string type = "text/plain";
        try
        {
            lock (gate) body = Answer(context.Request, ref type);
            if (body == null) context.Response.StatusCode = 404;
        }
        catch (Exception e)
        {
            context.Response.StatusCode = 500;
            body = Encoding.UTF8.GetBytes(e.Message);
        }
        context.Response.ContentType = type;
        if (body != null) context.Response.OutputStream.Write(body);
        context.Response.Close();
    }

    byte[] Answer(HttpListenerRequest request, ref string type)
    {
        var form = new Dictionary<string, string>();
        string text = new StreamReader(request.InputStream).ReadToEnd();
        foreach (var pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var kv = pair.Split('=', 2);
            form[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
        }
        string Field(string name) => form.TryGetValue(name, out var v) ? v : "";
        string path = request.Url.AbsolutePath;
        string query = WebUtility.UrlDecode(request.Url.Query.TrimStart('?'));

        if (path.StartsWith("/avatars/"))
        {
            type = "image/png";
            return BlankPng;
        }
        string reply = path switch
        {
            "/auth/util/requesttoken.php" => RequestToken(Field("username"), Field("password")),
            "/auth/util/checktoken.php" => User(Field("token")) is string user ? $"finish(valid) username({user})" : "finish(invalid)",
            "/auth/util/getavatar.php" => $"https://avatars.example/avatars/{Uri.EscapeDataString(query)}.png",
            "/games/files/scraprally/get/ver.str" => File.ReadAllText(Path.Combine(data, "ver.str")),
            "/auth/util/gameData/loadgameDataNew.php" => Cloud(Field("token"), (record, save) =>
                record[Field("key")] is JToken value ? value.ToString() : "finish(no found)"),
            "/auth/util/gameData/savegameDataNew.php" => Cloud(Field("token"), (record, save) =>
            {
                record[Field("key")] = Typed(Field("value"), Field("type"));
                save();
                return "finish(saved)";
            }),
            "/auth/util/gameData/creategameDataAccount.php" => Cloud(Field("token"), (record, save) =>
            {
                save();
                return "finish(created)";
            }),
            _ => null,
        };
        return reply == null ? null : Encoding.UTF8.GetBytes(reply);
    }

    static JToken Typed(string value, string type) => type switch
    {
        "int" => long.TryParse(value, out var i) ? i : value,
        "float" => double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : value,
        _ => value,
    };

    string RequestToken(string username, string password)
    {
        string file = Path.Combine(data, "accounts.txt");
        if (!File.Exists(file)) return "finish(error) no accounts";
        var accounts = File.ReadAllLines(file).Select(l => l.Split(':', 2)).Where(a => a.Length == 2);
        if (username == "" || !accounts.Any(a => a[0] == username && a[1] == password)) return "finish(invalid)";
        string token = Guid.NewGuid().ToString("N");
        File.AppendAllText(Path.Combine(data, "tokens.txt"), $"{token}:{username}\n");
        return $"finish(valid) token({token})";
    }

    string User(string token)
    {
        string file = Path.Combine(data, "tokens.txt");
        if (token == "" || !File.Exists(file)) return null;
        return File.ReadAllLines(file).Select(l => l.Split(':', 2)).FirstOrDefault(t => t.Length == 2 && t[0] == token)?[1];
    }

    // Runs work on the record of the player whose token came with the request.
    string Cloud(string token, Func<JObject, Action, string> work)
    {
        if (!(User(token) is string user)) return "finish(invalid token)";
        string file = Path.Combine(data, "cloud.json");
        var all = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
        if (!(all[user] is JObject record)) all[user] = record = new JObject();
        return work(record, () => File.WriteAllText(file, all.ToString()));
    }
}
