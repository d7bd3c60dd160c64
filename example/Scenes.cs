// The game's scenes and prefabs, built in code with just the objects, components, tags and field values that
// the scripts look up. There is no art.
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public static class Scenes
{
    public const string FirstMap = "Town", SecondMap = "Forest";

    /// <summary>
    /// Must run before UnityPlayer.Begin, which looks up the first scene by name. Player is
    /// registered first so that the NetworkManager prefab can take it as its PlayerPrefab.
    /// </summary>
    public static void Register()
    {
        UnityPlayer.RegisterScene("LoginMenu", LoginMenu);
        // Each map's portal leads to the other map, so Town and Forest form a loop.
        UnityPlayer.RegisterScene(FirstMap, () => Map(SecondMap));
        UnityPlayer.RegisterScene(SecondMap, () => Map(FirstMap));
        UnityPlayer.RegisterScene("Server", () =>
        {
            New("Host").AddComponent<Host>();
            New("SpawnPrefabs").AddComponent<SpawnPrefabs>();
            New("ServerController").AddComponent<ServerController>();
        });
        var player = UnityPlayer.RegisterPrefab("Player", Player);
        UnityPlayer.RegisterPrefab("NetworkManager/NetworkManager", () => NetworkManager(player));
        UnityPlayer.RegisterPrefab("UI/InGameUI", InGameUI);
    }

    static GameObject New(string name, string tag = "Untagged", GameObject parent = null)
    {
        // The tag defaults to "Untagged". With a parent given, the new object becomes its child
        // and follows the parent's active state.
        var g = new GameObject(name) { tag = tag };
        if (parent != null)
        {
            g.transform.SetParent(parent.transform);
        }
        return g;
    }

    static void LoginMenu()
    {
        New("Host").AddComponent<Host>();
        var menu = New("MainMenu").AddComponent<MainMenu>();
        menu.RegistrationScreen = New("RegistrationScreen", parent: menu.gameObject);
        menu.regNameField = New("Username", parent: menu.RegistrationScreen).AddComponent<TMP_InputField>();
        menu.regPasswordField = New("Password", parent: menu.RegistrationScreen).AddComponent<TMP_InputField>();
        // Hidden after its fields are set. UnityPlayer awakes only components that are active in
        // the hierarchy, so the registration fields wait until the screen is shown, and the login
        // screen is the one on view.
        menu.RegistrationScreen.SetActive(false);
        menu.LoginScreen = New("LoginScreen", parent: menu.gameObject);
        menu.loginNameField = New("Username", parent: menu.LoginScreen).AddComponent<TMP_InputField>();
        menu.loginPasswordField = New("Password", parent: menu.LoginScreen).AddComponent<TMP_InputField>();
    }

    // A map 40 wide and 12 high with a box, a one-way platform and a portal to the other map.
    static void Map(string nextMap)
    {
        New("SpawnPrefabs").AddComponent<SpawnPrefabs>();
        // Every box of the map lies on z = 0, and the camera is kept off that plane at z = -10.3.
        New("Main Camera", "MainCamera").AddComponent<Camera>().transform.position = new Vector3(0, 0, -10.3f);
        // The ground spans y -1 to 0, so its top is y = 0. The ceiling's underside is at 12 and
        // the walls' inner faces are at x = -20 and 20, which gives the 40 by 12 room.
        Box("Ground", 0, -0.5f, 40, 1).tag = "ground";
        Box("Ceiling", 0, 12.5f, 40, 1).tag = "ceiling";
        Box("Left Wall", -20.5f, 6, 1, 14).tag = "leftWall";
        Box("Right Wall", 20.5f, 6, 1, 14).tag = "rightWall";
        // Its bottom is at y = 0, so it rests on the ground. On layer 3 it is hit only by raycasts
        // whose mask has bit 3 (value 8).
        Box("Box", -8, 0.5f, 1, 1).layer = 3;
        // The solid platform covers y 1.1 to 1.2 and the trigger beneath it covers 1.0 to 1.1. A
        // player coming up from below meets the trigger first, and LowerColliderPassthrough is
        // handed the solid box.
        var upper = Box("Platform", 6, 1.15f, 3, 0.1f).GetComponent<BoxCollider2D>();
        var lower = Box("Platform Passthrough", 6, 1.05f, 3, 0.1f, true).AddComponent<LowerColliderPassthrough>();
        lower.upperCol = upper;
        // A trigger 1 wide and 2 high, standing on the ground from y 0 to 2 at x = 12.
        var portal = Box("Portal", 12, 1, 1, 2, true).AddComponent<Portal>();
        portal.portalCollider = portal.GetComponent<BoxCollider2D>();
        portal.nextMap = nextMap;
        portal.spawn = "1";
    }

    static GameObject Box(string name, float x, float y, float width, float height, bool trigger = false)
    {
        var g = New(name);
        g.transform.position = new Vector3(x, y, 0);
        var box = g.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = trigger;
        return g;
    }

    static GameObject NetworkManager(GameObject player)
    {
        var g = New("NetworkManager", "NetworkManager");
        var manager = g.AddComponent<NetworkManager>();
        manager.NetworkConfig.NetworkTransport = g.AddComponent<UnityTransport>();
        manager.NetworkConfig.PlayerPrefab = player;
        g.AddComponent<NetworkCommandLine>();
        // Program's join, rpc and leave commands reach the manager made here through
        // NetworkManager.Singleton, which its Awake sets.
        g.AddComponent<NetworkManagerConnector>();
        g.AddComponent<DisconnectPlayer>();
        return g;
    }

    static GameObject InGameUI()
    {
        // The tags are what the scripts search by; Program.Show, for one, finds the chat text by
        // its "Chat Box Text" tag.
        var ui = New("InGameUI", "In Game UI");
        ui.AddComponent<SystemMenu>();
        New("Chat Input", "ChatChatInput", ui).AddComponent<TMP_InputField>();
        New("Chat Box Text", "Chat Box Text", ui).AddComponent<TextMeshProUGUI>();
        var scroll = New("Chat Scroll View", "Chat Scroll Rect", ui);
        scroll.AddComponent<RectTransform>().sizeDelta = new Vector2(400, 40);
        scroll.AddComponent<ScrollRect>();
        return ui;
    }

    // The player stands on its position: its box is lifted by half its height.
    static GameObject Player()
    {
        var g = New("Player", "character");
        var username = New("Username", parent: g);
        username.AddComponent<TextMeshPro>();
        var bubble = New("ChatBubble", parent: g);
        var movement = g.AddComponent<PlayerMovement>();
        movement.rig = g.AddComponent<Rigidbody2D>();
        movement.usernameObject = username;
        movement.chatBubbleObject = bubble;
        g.AddComponent<Animator>();
        var box = g.AddComponent<BoxCollider2D>();
        // A 1 by 1 box with this offset spans the player's y to y + 1, so a player at y = 0 rests
        // exactly on the ground's top.
        box.offset = new Vector2(0, 0.5f);
        g.AddComponent<SpriteRenderer>();
        var sorting = g.AddComponent<SortingGroup>();
        sorting.sortingOrder = 1;
        g.AddComponent<PlayerPhysics>().col = box;
        var ui = g.AddComponent<PlayerUIData>();
        ui.usernameBorderObject = username;
        // The border and the text both point at the single Username object.
        ui.usernameTextObject = username;
        g.AddComponent<PlayerUISorting>().sg = sorting;
        g.AddComponent<PlayerSpawner>();
        g.AddComponent<CameraController>();
        g.AddComponent<PlayerDBData>();
        g.AddComponent<UpdatemapID>();
        // The bubble's TextMeshPro serves as Chat's bubbleText and is also the text that
        // Program.Show reads under ChatBubble.
        g.AddComponent<Chat>().bubbleText = bubble.AddComponent<TextMeshPro>();
        return g;
    }
}
