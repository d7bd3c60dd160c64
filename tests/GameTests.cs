// The game's jobs, each through the scripts as the example joins them, against the stand-in web server on 127.0.0.1.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the game one command or frame at a time through Program.Command and UnityPlayer.Frame, as
/// a player would. It then asserts on the scene, on the objects found by tag, and on the shared
/// console text. That text holds both the game's lines and the web server's request lines, which
/// are written from another thread. The static constructor starts one web server for all tests, and
/// each test begins from a cleared log. Tests run one after another because the game state, the
/// console and the accounts are static and shared.
/// </summary>
public class GameTests
{
    static readonly string host;
    static readonly StringWriter output = new StringWriter();
    static readonly TextWriter log = TextWriter.Synchronized(output);
    /// <summary>
    /// Accounts outlive a test, so each Register takes a fresh name: player1, player2 and so on. A
    /// reused name would get "3: Name already exists".
    /// </summary>
    static int users;

    static GameTests()
    {
        // Binding port 0 lets the system pick a free port. The listener is stopped at once so that
        // the web server can take that port.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        host = "127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        WebServer.Start(int.Parse(host.Split(':')[1]));
        // Process.Start copies this environment, so the child processes in RunExample reach the
        // same web server.
        Environment.SetEnvironmentVariable("GAME_HOST", host);
        // The synchronized writer lets the web server thread and the game write to the one
        // StringWriter without interleaving inside a line.
        Console.SetOut(log);
        Scenes.Register();
    }

    // Each test starts as a new run of the game would.
    public GameTests()
    {
        lock (log)
        {
            // Only the log is cleared. Accounts, users and the web server stay, so each test
            // asserts only on its own output.
            output.GetStringBuilder().Clear();
        }
        // This static field would otherwise carry one test's coordinates into the next test's
        // spawn.
        PlayerMovement.newCoords = new Vector3(0, 0, 0);
    }

    static string Output
    {
        get
        {
            lock (log)
            {
                return output.ToString();
            }
        }
    }

    static void Do(params string[] lines) => Array.ForEach(lines, Program.Command);

    static void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            UnityPlayer.Frame();
        }
    }

    // Runs frames, giving the web server time to answer, until the condition holds.
    static void Until(Func<bool> condition)
    {
        // At most 500 frames with a 10 ms pause between them, so a condition gets roughly five
        // seconds or more before the final assertion fails the test.
        for (int i = 0; i < 500 && !condition(); i++)
        {
            UnityPlayer.Frame();
            Thread.Sleep(10);
        }
        Assert.True(condition());
    }

    /// <summary>
    /// Sets server data directly, bypassing the game, in the same form-encoded shape that the game
    /// posts.
    /// </summary>
    static string Post(string page, string form) => new HttpClient().PostAsync("http://" + host + "/sqlconnect/" + page,
        new StringContent(form, null, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result;

    static string Scene => SceneManager.GetActiveScene().name;
    static MainMenu Menu => UnityEngine.Object.FindObjectsOfType<MainMenu>().Single();
    static GameObject Player => GameObject.FindGameObjectWithTag("character");
    static GameObject Camera => GameObject.FindGameObjectWithTag("MainCamera");

    static string Register()
    {
        string name = "player" + ++users;
        UnityPlayer.Begin("LoginMenu");
        // Each Tab is followed by one frame because a field's focus only counts from the frame
        // after ActivateInputField. Without that frame the typed password would go nowhere.
        Do("frames 1", "click GoToRegistration", "type " + name, "key Tab", "frames 1", "type password1", "key Return");
        Until(() => Menu.LoginScreen.activeSelf);
        return name;
    }

    static void LogIn(string name, string password = "password1") => Do("type " + name, "key Tab", "frames 1", "type " + password, "key Return");

    // A new account logged in and started in the given mode; a server has cleared everyone.
    static string Play(string mode)
    {
        string name = Register();
        LogIn(name);
        Until(() => Scene != "LoginMenu");
        Do("frames 1", "click " + mode, "frames 2");
        // Host and Server wait until DisconnectPlayer clears its start flag. A Client has no such
        // step, so the condition is true at once.
        Until(() => mode == "Client" || !NetworkManager.Singleton.GetComponent<DisconnectPlayer>().start);
        return name;
    }

    // Plays as on a computer set to the given culture.
    static void As(string culture, Action play)
    {
        var own = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo(culture);
        try
        {
            play();
        }
        finally
        {
            // Restored in finally, so a failed assertion inside play cannot leave the next test in
            // another culture.
            CultureInfo.CurrentCulture = own;
        }
    }

    static string RunExample(string args, string input)
    {
        // The example runs in its own process with fresh static state. The commands go in on
        // standard input, and closing that input ends them.
        var start = new ProcessStartInfo("dotnet", "\"" + typeof(Program).Assembly.Location + "\" " + args) { RedirectStandardInput = true, RedirectStandardOutput = true };
        using var example = Process.Start(start);
        example.StandardInput.Write(input);
        example.StandardInput.Close();
        return example.StandardOutput.ReadToEnd();
    }

    [Fact]
    public void RegisterCreatesTheAccountAndGoesBackToLogin()
    {
        string name = Register();
        Assert.False(Menu.RegistrationScreen.activeSelf);
        // The line matches WebServer.Serve's log format, and "-> 0" shows the account was made.
        Assert.Contains("register.php Username=" + name + " Password=password1 -> 0", Output);
    }

    [Fact]
    public void RegisterSendsNothingForAShortNameOrPasswordAndRefusesATakenName()
    {
        string taken = Register();
        // A four-letter name, and below a seven-letter password, must each get the minimum-length
        // message without posting anything.
        Do("click GoToRegistration", "type abcd", "key Tab", "frames 1", "type password1", "key Return", "frames 1");
        Do("key Tab", "frames 1", "type abcde", "key Tab", "frames 1", "type passwor", "key Return", "frames 1");
        Do("key Tab", "frames 1", "type " + taken, "key Tab", "frames 1", "type password1", "key Return");
        Until(() => Output.Contains("User creation failed. Error#3: Name already exists"));
        // Two posts: the first Register and the attempt with the taken name. The short name and
        // short password are refused before posting.
        Assert.Equal(2, Regex.Matches(Output, "register.php").Count);
        Assert.Equal(2, Regex.Matches(Output, "Sorry you need a minimum username").Count);
        Assert.True(Menu.RegistrationScreen.activeSelf);
    }

    [Fact]
    public void LogInSetsTheUsernameAndLoadsTheSavedMap()
    {
        string name = Register();
        // The server now holds Forest as this account's map, and login.php returns it, so logging
        // in must load Forest rather than Town.
        Post("updateMapID.php", "Username=" + name + "&mapID=Forest&GetSet=Set");
        LogIn(name);
        Until(() => Scene == "Forest");
        Assert.Equal(name, MainMenu.Username);
    }

    [Fact]
    public void AWrongPasswordLeavesTheLoginMenu()
    {
        string name = Register();
        LogIn(name, "password2");
        Until(() => Output.Contains("User login failed. Error #6: Incorrect password"));
        // Two more frames check that no scene loads late after the failure.
        Run(2);
        Assert.Equal("LoginMenu", Scene);
        Assert.NotEqual(name, MainMenu.Username);
    }

    [Fact]
    public void TabMovesTheFocusOncePerPressAndTheButtonsSwitchScreens()
    {
        UnityPlayer.Begin("LoginMenu");
        // Two frames after one Tab must focus the password field. A second Tab brings the focus
        // back to the name field rather than skipping past it.
        Do("frames 1", "key Tab", "frames 2");
        Assert.True(Menu.loginPasswordField.isFocused);
        Do("key Tab", "frames 2");
        Assert.True(Menu.loginNameField.isFocused);
        Do("click GoToRegistration", "frames 1");
        Assert.True(Menu.regNameField.isFocused);
        Assert.False(Menu.LoginScreen.activeSelf);
        Do("click GoToLogin");
        Assert.True(Menu.LoginScreen.activeSelf);
        Assert.False(Menu.RegistrationScreen.activeSelf);
    }

    [Theory]
    [InlineData("Host")]
    [InlineData("Client")]
    [InlineData("Server")]
    public void EachButtonStartsTheNetworkAndTheLabelsNameIt(string mode)
    {
        Play(mode);
        Assert.Equal(new[] { "Transport: UnityTransport", "Mode: " + mode }, UnityPlayer.labels);
        // Server starts without a client, so no player is spawned. Host and Client each spawn the
        // local player.
        Assert.Equal(mode != "Server", Player != null);
    }

    [Fact]
    public void TheMlapiArgumentStartsTheNetwork()
    {
        string name = "player" + ++users;
        Post("register.php", "Username=" + name + "&Password=password1");
        // The argument starts a host from the command line after the login, and the menu's buttons
        // are not used.
        string hosted = RunExample("-mlapi host", $"frames 1\ntype {name}\nkey Tab\nframes 1\ntype password1\nkey Return\nframes 180\nshow\n");
        Assert.Contains("Mode: Host", hosted);
        // The Server scene already starts a server, so the argument's second start is refused with
        // NetworkManager's message.
        string served = RunExample("-scene Server -mlapi server", "frames 5\nshow\n");
        Assert.Contains("Mode: Server", served);
        Assert.Contains("Cannot start Server while an instance is already running", served);
    }

    [Fact]
    public void TheServerSceneStartsAServerWithoutTheGameUI()
    {
        UnityPlayer.Begin("Server");
        Run(2);
        Assert.True(NetworkManager.Singleton.IsServer && !NetworkManager.Singleton.IsClient);
        Assert.Single(GameObject.FindGameObjectsWithTag("NetworkManager"));
        Assert.Empty(GameObject.FindGameObjectsWithTag("In Game UI"));
    }

    [Fact]
    public void ThePlayerAppearsWithItsNameAndComesOnline()
    {
        string name = Play("Client");
        Run(1);
        Assert.Equal(name, Player.transform.Find("Username").GetComponent<TMP_Text>().text);
        // The label's width scales with the name's length: "player1" has 7 characters, giving
        // 0.071425 × 7 = 0.499975.
        Assert.Equal(0.071425f * name.Length, Player.transform.Find("Username").transform.localScale.x, 5);
        // loggedinID=0 is LocalClientId, which in one process is the server's id.
        Until(() => Output.Contains("login.php loggedinID=0 ConnectedToServer=TRUE Username=" + name + " -> 0"));
    }

    [Fact]
    public void TheAxisWalksAndTurnsAndSpaceJumps()
    {
        Play("Host");
        Do("axis 1");
        Run(30);
        // Thirty frames at axis 1 end at x = 2.5, facing right with y = 0. Axis -1 then turns the
        // player to y = 180.
        Assert.Equal(2.5f, Player.transform.position.x, 3);
        Assert.Equal(0f, Player.transform.rotation.eulerAngles.y);
        Assert.True(Player.GetComponent<Animator>().GetBool("isWalking"));
        Do("axis -1");
        Run(1);
        Assert.Equal(180f, Player.transform.rotation.eulerAngles.y);
        Do("axis 0", "key Space");
        Run(10);
        Assert.True(Player.transform.position.y > 0.5f);
        Run(60);
        Assert.Equal(0f, Player.transform.position.y, 2);
        // Return opens the chat, and ten frames at axis 1 must then leave x at 2.5: walking stops
        // while the chat is open.
        Do("key Return", "axis 1");
        Run(10);
        Assert.Equal(2.5f, Player.transform.position.x, 3);
    }

    [Fact]
    public void TheCameraFollowsThePlayerInsideTheMap()
    {
        Play("Host");
        Do("axis 1");
        // After 600 frames the player has stopped near x = 19.5, while the camera stays behind at
        // about 16.35 and at y near 2. The camera keeps within the map rather than centring on the
        // player.
        Run(600);
        Assert.InRange(Player.transform.position.x, 19.4f, 19.6f);
        Assert.InRange(Camera.transform.position.x, 16.3f, 16.4f);
        Assert.InRange(Camera.transform.position.y, 1.9f, 2f);
    }

    [Fact]
    public void ChatPutsTheMessageInTheLogAndTheBubble()
    {
        string name = Play("Host");
        Do("key Return", "frames 1");
        Assert.True(GameObject.FindGameObjectWithTag("ChatChatInput").activeSelf);
        Do("type hello there", "key Return", "frames 1");
        Assert.Matches(@"^\[\d+:\d\d:\d\d.*\] " + name + ": hello there\n$", GameObject.FindGameObjectWithTag("Chat Box Text").GetComponent<TMP_Text>().text);
        Assert.Equal(name + ": hello there\n", Player.GetComponent<Chat>().bubbleText.text);
        string russian = "Привет всем! Кто-нибудь хочет пойти в лес со мной? Встречаемся у портала через пять минут.";
        Do("type " + russian, "key Return", "frames 1");
        Assert.EndsWith("] " + name + ": " + russian + "\n", GameObject.FindGameObjectWithTag("Chat Box Text").GetComponent<TMP_Text>().text);
    }

    [Fact]
    public void AnEmptyReturnOrAnArrowClosesTheChatAndTheBubbleTimesOut()
    {
        Play("Host");
        var chat = Player.GetComponent<Chat>();
        // Sets the private timeout to 1 so that the one-second sleep below is enough for the
        // bubble to empty.
        typeof(Chat).GetField("timeout", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(chat, 1);
        // de-DE writes decimals with a comma, so this run checks that the chat's own numbers do
        // not depend on the culture.
        As("de-DE", () => Do("key Return", "frames 1", "type hi", "key Return", "frames 1", "key Return", "frames 1"));
        Assert.Null(GameObject.FindGameObjectWithTag("ChatChatInput"));
        Assert.True(PlayerMovement.canMove);
        Do("key Return", "frames 1", "key RightArrow", "frames 1");
        Assert.Null(GameObject.FindGameObjectWithTag("ChatChatInput"));
        Assert.NotEqual("", chat.bubbleText.text);
        // A remote player's bubble lasts until the end time that its player sent, read in another culture.
        Do("join 5", "frames 1", "rpc 5 SendMsgServerRpc carol: hi");
        // The host's end time is sent as the words of an RPC and read under th-TH, whose default
        // calendar differs from the invariant one.
        As("th-TH", () => Do("rpc 5 UpdateEndTimeServerRpc " + chat.networkEndTime.Value, "frames 1"));
        var copy = GameObject.FindGameObjectsWithTag("character").Single(p => p != Player).GetComponent<Chat>();
        Assert.Equal("carol: hi", copy.bubbleText.text);
        Thread.Sleep(1000);
        As("th-TH", () => Run(1));
        Assert.Equal("", chat.bubbleText.text);
        Assert.Equal("", copy.bubbleText.text);
    }

    [Fact]
    public void UpArrowInThePortalTakesThePlayerToTheNextMapsSpawn()
    {
        Play("Host");
        Do("axis 1");
        Run(140);
        As("de-DE", () =>
        {
            Do("axis 0", "key UpArrow");
            // Crossing the portal also reads coordinates from GetCoords.php, here under a
            // comma-decimal culture.
            Until(() => Scene == "Forest");
        });
        Run(1);
        // The position matches the ("Forest", "1") spawn in WebServer, x = 14.5.
        Assert.Equal("(14.50, 0.00, 0.00)", Player.transform.position.ToString());
        // Exactly one NetworkManager and one game UI after the load show that these kept objects
        // are not duplicated by the new scene.
        Assert.Single(GameObject.FindGameObjectsWithTag("NetworkManager"));
        Assert.Single(GameObject.FindGameObjectsWithTag("In Game UI"));
    }

    [Fact]
    public void ThePortalTakesNeitherAnotherPlayerNorASpawnTheServerLacks()
    {
        Play("Host");
        var portal = UnityEngine.Object.FindObjectsOfType<Portal>().Single();
        // The remote copy is moved to (12, 0), near the portal, and canTele must stay false: only
        // the local player counts.
        Do("join 5", "frames 1", "rpc 5 GetUsernameServerRpc carol", "rpc 5 SubmitMoveRequestServerRpc 12 0", "frames 2");
        Assert.False(portal.canTele);
        // No spawn "9" exists in WebServer, so GetCoords.php answers "7: No such spawn point" and
        // the player must stay in Town.
        portal.spawn = "9";
        Do("axis 1");
        Run(140);
        Assert.True(portal.canTele);
        Do("axis 0", "key UpArrow");
        Until(() => Output.Contains("FAIL"));
        Assert.Equal("Town", Scene);
    }

    [Fact]
    public void AsAClientTheSavedMapLoadsAndEachNewMapIsSaved()
    {
        string name = Register();
        LogIn(name);
        Until(() => Scene == "Town");
        // The server's map changes after login, so only a map read when the client starts would
        // load Forest. The new map must then be written back with GetSet=Set.
        Post("updateMapID.php", "Username=" + name + "&mapID=Forest&GetSet=Set");
        Do("frames 1", "click Client");
        Until(() => Scene == "Forest");
        Until(() => Output.Contains("updateMapID.php Username=" + name + " mapID=Forest GetSet=Set"));
    }

    [Fact]
    public void AsAClientTheCameraShowsOnceTheSavedMapIsTheCurrentOne()
    {
        Play("Client");
        Until(() => Camera.GetComponent<Camera>().cullingMask == 1);
    }

    [Fact]
    public void ARemoteClientsCopyFollowsItsCalls()
    {
        Play("Host");
        // Each word after the method name is one argument. "3 1" becomes two floats, "180" becomes
        // a rotation around y, and the last argument takes the rest, so "carol: hi there" stays
        // whole.
        Do("join 5", "frames 1", "rpc 5 SubmitMoveRequestServerRpc 3 1", "rpc 5 SubmitRotateRequestServerRpc 180", "rpc 5 SetAnimationServerRpc true",
            "rpc 5 GetUsernameServerRpc carol", "rpc 5 SetNewMapNameServerRpc Town", "rpc 5 SendMsgServerRpc carol: hi there", "frames 1");
        var copy = GameObject.FindGameObjectsWithTag("character").Single(p => p.GetComponent<NetworkBehaviour>().OwnerClientId == 5);
        Assert.Equal("(3.00, 1.00, 0.00)", copy.transform.position.ToString());
        Assert.Equal(180f, copy.transform.rotation.eulerAngles.y);
        Assert.True(copy.GetComponent<Animator>().GetBool("isWalking"));
        Assert.Equal("carol", copy.transform.Find("Username").GetComponent<TMP_Text>().text);
        Assert.Equal("carol: hi there", copy.GetComponent<Chat>().bubbleText.text);
        Assert.EndsWith("] carol: hi there", GameObject.FindGameObjectWithTag("Chat Box Text").GetComponent<TMP_Text>().text);
    }

    [Fact]
    public void ARemoteCopyIsAHiddenTriggerInAnotherMap()
    {
        Play("Host");
        // A copy in another map must stop drawing its sprite and name and become a trigger, and it
        // sorts below the local player (0 against 1).
        Do("join 5", "rpc 5 SetNewMapNameServerRpc Forest", "frames 2");
        var copy = GameObject.FindGameObjectsWithTag("character").Single(p => p != Player);
        Assert.False(copy.GetComponent<SpriteRenderer>().enabled);
        Assert.False(copy.transform.Find("Username").gameObject.activeSelf);
        Assert.True(copy.GetComponent<BoxCollider2D>().isTrigger);
        Assert.Equal(0, copy.GetComponent<UnityEngine.Rendering.SortingGroup>().sortingOrder);
        Assert.Equal(1, Player.GetComponent<UnityEngine.Rendering.SortingGroup>().sortingOrder);
        Do("rpc 5 SetNewMapNameServerRpc Town", "frames 1");
        Assert.True(copy.GetComponent<SpriteRenderer>().enabled);
    }

    [Fact]
    public void APlayerJumpsUpThroughThePlatformAndLandsOnIt()
    {
        Play("Host");
        Do("axis 1");
        // Seventy-two frames of walking put the player under the platform. The jump then ends on
        // it at y = 1.2 instead of back at 0.
        Run(72);
        Do("axis 0", "key Space");
        Run(60);
        Assert.Equal(1.2f, Player.transform.position.y, 2);
    }

    [Fact]
    public void LogOutGoesBackToTheLoginMenuAndLoggingInAgainWorks()
    {
        string name = Play("Host");
        Do("click CallForceDisconnectPlayer", "frames 1");
        Assert.Equal("LoginMenu", Scene);
        Assert.Null(Player);
        // Logging out destroys the NetworkManager, which clears Singleton, so a second Host click
        // starts a new one.
        Assert.Null(NetworkManager.Singleton);
        Assert.Null(GameObject.FindGameObjectWithTag("In Game UI"));
        Until(() => Output.Contains("disconnect.php loggedinID=0 -> 0"));
        LogIn(name);
        Until(() => Scene == "Town");
        Do("frames 1", "click Host", "frames 1");
        Assert.NotNull(Player);
    }

    [Fact]
    public void TheServerClearsEveryoneAtItsStartAndReportsAClientThatLeaves()
    {
        UnityPlayer.Begin("Server");
        Until(() => Output.Contains("setOffline.php loggedinID=0 user=all -> 0"));
        Do("join 5", "frames 1", "leave 5");
        Until(() => Output.Contains("Successfully logged out id 5"));
        Run(10);
        // Leave reports the client once. Ten further frames must not post disconnect.php for id 5
        // a second time.
        Assert.Single(Regex.Matches(Output, "disconnect.php loggedinID=5 -> 0"));
        Assert.Null(Player);
    }
}
