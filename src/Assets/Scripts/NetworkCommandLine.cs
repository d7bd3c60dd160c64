/*
 * Outside the editor, starts the NetworkManager as server, host or client according to the -mlapi
 * command-line argument. Any other value, or no such argument, leaves it idle.
 */
using UnityEngine;
using Unity.Netcode;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class NetworkCommandLine : MonoBehaviour
{
    private NetworkManager netManager;

    private void Start()
    {
        netManager = GetComponentInParent<NetworkManager>();

        // Editor runs skip argument parsing entirely.
        if (Application.isEditor)
        {
            return;
        }

        if (GetCommandlineArgs().TryGetValue("-mlapi", out string mlapiValue))
        {
            switch (mlapiValue)
            {
                case "server":
                    netManager.StartServer();
                    break;
                case "host":
                    netManager.StartHost();
                    break;
                case "client":
                    netManager.StartClient();
                    break;
            }
        }
    }

    private Dictionary<string, string> GetCommandlineArgs()
    {
        Dictionary<string, string> argDictionary = new Dictionary<string, string>();

        string[] args = Environment.GetCommandLineArgs();

        for (int i = 0; i < args.Length; i++)
        {
            // Keys and values are lowercased, so "-MLAPI Server" matches too.
            var arg = args[i].ToLower();
            if (arg.StartsWith("-"))
            {
                // A flag takes the next argument as its value, or null when nothing follows or the
                // next argument is another flag. Example: "-mlapi host -batchmode" yields {-mlapi:
                // host, -batchmode: null}.
                var value = i < args.Length - 1 ? args[i + 1].ToLower() : null;
                value = (value?.StartsWith("-") ?? false) ? null : value;

                // Dictionary.Add throws if the same flag appears twice.
                argDictionary.Add(arg, value);
            }
        }
        return argDictionary;
    }
}
