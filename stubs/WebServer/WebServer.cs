// Stand-in for the game's web server (sqlconnect/*.php on PHP and MySQL): a small HTTP server on 127.0.0.1 that
// keeps its tables in memory and answers each form in plain text, fields separated by tabs, "0" first when it
// succeeds. It prints one line for each request.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

/// <summary>
/// Serve handles one request at a time on a background thread. It reads the posted form, picks the
/// answer by the last segment of the URL, and logs the exchange as "page key=value ... -&gt;
/// answer", with tabs shown as spaces. Accounts and spawn points live only in these static
/// dictionaries, so they last as long as the process.
/// </summary>
public static class WebServer
{
    class Account
    {
        public int id;
        public string password, map, networkId;
        public bool online;
    }

    // New accounts start on the example's first map.
    const string firstMap = "Town";
    static readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();

    // The example's spawn points: map and spawn number, then x, y and z.
    static readonly Dictionary<(string, string), string> spawns = new Dictionary<(string, string), string>
    {
        [("Town", "1")] = "-12\t0\t0",
        [("Forest", "1")] = "14.5\t0\t0",
    };

    public static void Main(string[] args)
    {
        Start(int.Parse(args[0]));
        Thread.Sleep(Timeout.Infinite);
    }

    public static void Start(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/sqlconnect/");
        listener.Start();
        Console.WriteLine("Web server stand-in on http://127.0.0.1:" + port + "/sqlconnect/");
        new Thread(() =>
        {
            while (true)
            {
                Serve(listener.GetContext());
            }
        }) { IsBackground = true }.Start();
    }

    static void Serve(HttpListenerContext context)
    {
        var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
        string page = context.Request.Url.Segments.Last();
        string answer = Answer(page, form);
        Console.WriteLine(page + " " + string.Join(" ", form.AllKeys.Select(k => k + "=" + form[k])) + " -> " + answer.Replace('\t', ' '));
        var bytes = Encoding.UTF8.GetBytes(answer);
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    static string Answer(string page, NameValueCollection form)
    {
        string username = form["Username"] ?? "";
        accounts.TryGetValue(username, out var account);
        switch (page)
        {
            case "register.php":
                if (account != null)
                {
                    return "3: Name already exists";
                }
                accounts[username] = new Account { id = accounts.Count + 1, password = form["Password"], map = firstMap };
                return "0";
            case "login.php" when account == null:
            case "updateMapID.php" when account == null:
                return "5: No user with that name";
            case "login.php" when form["ConnectedToServer"] == "TRUE":
                account.networkId = form["loggedinID"];
                account.online = true;
                return "0";
            case "login.php":
                return account.password == form["Password"] ? "0\t" + account.id + "\t" + account.map : "6: Incorrect password";
            case "setOffline.php":
                accounts.Values.ToList().ForEach(a => a.online = false);
                return "0";
            case "disconnect.php":
                accounts.Values.Where(a => a.networkId == form["loggedinID"]).ToList().ForEach(a => a.online = false);
                return "0";
            case "GetCoords.php":
                return spawns.TryGetValue((form["mapID"], form["spawnNo"]), out var coords) ? "0\t" + coords : "7: No such spawn point";
            case "updateMapID.php":
                if (form["GetSet"] == "Set")
                {
                    account.map = form["mapID"];
                }
                return "0\t" + account.map;
        }
        return "404: No such page";
    }
}
