// Stand-in for the PHP game server (getuser.php, background.php, adkj.php, getphb.php), which can't be had here:
// an HttpListener on loopback that computes each reply from the posted form and the players kept in a JSON file.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using LitJson;

public class GameServer
{
    readonly HttpListener listener = new HttpListener();
    readonly string file;
    public readonly string Url;

    // Listens on a free loopback port; the players are kept in dataFile, by their id.
    public GameServer(string dataFile)
    {
        file = dataFile;
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = "http://" + IPAddress.Loopback + ":" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        listener.Prefixes.Add(Url + "/");
        listener.Start();
        Task.Run(Serve);
    }

    async Task Serve()
    {
        while (true)
        {
            HttpListenerContext context = await listener.GetContextAsync();
            string body;
            try
            {
                string form = new StreamReader(context.Request.InputStream).ReadToEnd();
                body = Answer(Path.GetFileName(context.Request.Url.AbsolutePath.TrimEnd('/')), HttpUtility.ParseQueryString(form)).ToJson();
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 500;
                body = e.Message;
            }
            context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
            context.Response.Close();
        }
    }

    JsonData Answer(string page, NameValueCollection form)
    {
        JsonData players = JsonMapper.ToObject(File.Exists(file) ? File.ReadAllText(file) : "{}");
        string uid = form["uid"];
        JsonData reply = new JsonData();
        switch (page)
        {
            case "getuser.php":
                if (!players.ContainsKey(uid))
                {
                    players[uid] = JsonMapper.ToObject("{\"point\":null,\"kjlist\":[1,1,1,1,1]}");
                    players[uid]["nick"] = form["nick"];
                }
                reply["point"] = players[uid]["point"];
                reply["kjlist"] = players[uid]["kjlist"];
                reply["login"] = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                reply["adurl"] = "https://social.example/";
                reply["appleurl"] = "https://apps.example/";
                reply["adid"] = "1000000";
                break;
            case "background.php":
                players[uid]["point"] = Money(players[uid]) - int.Parse(form["jian"]);
                reply["point"] = players[uid]["point"];
                reply["kjlist"] = Raise(players[uid], form["kid"]);
                break;
            case "adkj.php":
                reply["kjlist"] = Raise(players[uid], form["kid"]);
                break;
            case "getphb.php":
                reply["list"] = new JsonData();
                reply["list"].SetJsonType(JsonType.Array);
                foreach (string id in players.Keys)
                {
                    JsonData row = new JsonData();
                    row["uid"] = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(id)));
                    row["nick"] = players[id]["nick"];
                    row["money"] = Money(players[id]);
                    reply["list"].Add(row);
                }
                reply["my"] = Money(players[uid]);
                break;
            default:
                throw new ArgumentException("No such page: " + page);
        }
        File.WriteAllText(file, players.ToJson());
        return reply;
    }

    static int Money(JsonData player) => player["point"] == null ? 0 : (int)player["point"];

    static JsonData Raise(JsonData player, string kid)
    {
        JsonData levels = player["kjlist"];
        levels[int.Parse(kid)] = (int)levels[int.Parse(kid)] + 1;
        return levels;
    }
}
