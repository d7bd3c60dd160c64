// The Unity player's part: it loads the scenes, runs frames at 60 a second and reads the keyboard, the mouse and
// the screen as commands, one a line on standard input.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using TMPro;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Runs commands until one sets UnityPlayer.quit or standard input ends. A "-scene" argument names
/// the first scene; without it LoginMenu is loaded.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Scenes.Register();
        int scene = Array.IndexOf(args, "-scene");
        UnityPlayer.Begin(scene >= 0 ? args[scene + 1] : "LoginMenu");
        string line;
        while (!UnityPlayer.quit && (line = Console.ReadLine()) != null)
        {
            try
            {
                Command(line);
            }
            catch (Exception e)
            {
                // GetBaseException gives the innermost exception, so a failure inside a method
                // that Click calls by reflection prints its own message. The loop then reads the
                // next line.
                Console.WriteLine(e.GetBaseException().Message);
            }
        }
    }

    public static void Command(string line)
    {
        // The first word picks the action. An empty or unknown line matches no case and does
        // nothing, and a missing argument throws out to Main.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case "axis":
                UnityPlayer.SetAxis(float.Parse(words[1], CultureInfo.InvariantCulture));
                break;
            case "key":
                // The parse ignores case, so "key space" and "key Space" both give KeyCode.Space.
                UnityPlayer.Press(Enum.Parse<KeyCode>(words[1], true));
                break;
            case "type":
                // Keeps everything after "type " with its inner spaces, which Split would drop, so
                // "type a  b" types "a  b".
                UnityPlayer.Type(line.Substring(line.IndexOf("type") + 5));
                break;
            case "click":
                Click(words[1]);
                break;
            case "frames":
                var clock = Stopwatch.StartNew();
                for (int i = 1; i <= int.Parse(words[1]) && !UnityPlayer.quit; i++)
                {
                    UnityPlayer.Frame();
                    // Frame i is due i*1000/60 ms after the start, and the loop sleeps off any
                    // lead. For i = 3 that is 50 ms, so at 30 ms elapsed it sleeps 20. A late
                    // frame sleeps 0, and no frame is skipped.
                    Thread.Sleep(Math.Max(0, i * 1000 / 60 - (int)clock.ElapsedMilliseconds));
                }
                break;
            case "join":
                NetworkManager.Singleton.Join(ulong.Parse(words[1]));
                break;
            case "rpc":
                NetworkManager.Singleton.Rpc(ulong.Parse(words[1]), words[2], words.Skip(3).ToArray());
                break;
            case "leave":
                NetworkManager.Singleton.Leave(ulong.Parse(words[1]));
                break;
            case "show":
                Show();
                break;
        }
    }

    // A GUILayout button of the last frame, else the public method of that name on the active components,
    // as a UI button wired to it.
    static void Click(string name)
    {
        if (UnityPlayer.buttons.Contains(name))
        {
            // The label is only recorded here; the button reacts during the next frame's OnGUI, so
            // a frames command has to follow.
            UnityPlayer.Click(name);
            return;
        }
        foreach (var script in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
        {
            // Every active script that has a parameterless method of that name runs it. Scripts
            // without one are skipped, and finding no match at all is not an error.
            script.GetType().GetMethod(name, Type.EmptyTypes)?.Invoke(script, null);
        }
    }

    static void Show()
    {
        Console.WriteLine("scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        foreach (var player in GameObject.FindGameObjectsWithTag("character"))
        {
            // Each "character" object must carry the parts that Scenes.Player gives it. If one is
            // missing, the line throws and the rest of the report is lost.
            var net = player.GetComponent<NetworkBehaviour>();
            Console.WriteLine($"player {net.OwnerClientId} {(net.IsLocalPlayer ? "local" : "remote")} at {player.transform.position}"
                + $" rotation y {player.transform.rotation.eulerAngles.y} walking {player.GetComponent<Animator>().GetBool("isWalking")}"
                + $" name \"{player.transform.Find("Username").GetComponent<TMP_Text>().text}\""
                + $" bubble \"{player.transform.Find("ChatBubble").GetComponent<TMP_Text>().text.TrimEnd()}\""
                + $" shown {player.GetComponent<SpriteRenderer>().enabled}");
        }
        var chat = GameObject.FindGameObjectWithTag("Chat Box Text");
        // A missing chat box prints just "chat:"; otherwise its text follows on the next line.
        Console.WriteLine("chat:" + (chat ? "\n" + chat.GetComponent<TMP_Text>().text.TrimEnd() : ""));
        var camera = GameObject.FindGameObjectWithTag("MainCamera");
        Console.WriteLine(camera ? $"camera at {camera.transform.position} culling mask {camera.GetComponent<Camera>().cullingMask}" : "no camera");
        Console.WriteLine("labels: " + string.Join(" | ", UnityPlayer.labels));
    }
}
