/*
 * Polls each frame until an object tagged NetworkManager exists, then starts the Netcode server
 * once.
 */
using UnityEngine;
using Unity.Netcode;

public class ServerController : NetworkBehaviour
{
    private bool start = true;

    private GameObject networkManager;

    private void Update()
    {
        if (start)
        {
            networkManager = GameObject.FindGameObjectWithTag("NetworkManager");
            if (networkManager != null)
            {
                //starts server when the server scene starts
                Debug.Log("Instantiated network manager");
                NetworkManager.Singleton.StartServer();
                // Cleared so StartServer runs only once; otherwise every later frame would call it
                // again.
                start = false;
            }
        }
    }
}
