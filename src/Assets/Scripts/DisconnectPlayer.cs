/*
 * On startup a server keeps asking the web backend at Host.host to mark every user offline, and it
 * stops once a reply starts with '0'. It also hooks the NetworkManager's client-disconnect event,
 * so the id of each departing client is posted to the backend's disconnect script.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using System;

public class DisconnectPlayer : MonoBehaviour
{
    public bool start;
    public List<UInt64> useridListUpdateServer;

    private void Awake()
    {
        start = true;
    }

    private void Update()
    {
        // While start is true this runs every frame, starting a new request each time.
        if (start)
        {
            CallForceAllOffline();
            // Removing the handler before adding it keeps exactly one subscription, even though
            // this runs every frame.
            GetComponent<NetworkManager>().OnClientDisconnectCallback -= CallForceDisconnectPlayer;
            GetComponent<NetworkManager>().OnClientDisconnectCallback += CallForceDisconnectPlayer;
        }
    }

    public void CallForceAllOffline()
    {
        StartCoroutine(ForceAllOffline());
    }

    private IEnumerator ForceAllOffline()
    {

        if (NetworkManager.Singleton.IsServer)
        {
            WWWForm form = new WWWForm();
            form.AddField("loggedinID", "0");
            form.AddField("user", "all");

            using (UnityWebRequest www = UnityWebRequest.Post("http://" + Host.host + "/sqlconnect/setOffline.php", form))
            {
                yield return www.SendWebRequest();
                // Only a reply whose first character is '0' ends the startup loop.
                if (www.downloadHandler.text[0] == '0')
                {
                    start = false;
                }
            }
        }
    }

    private void CallForceDisconnectPlayer(UInt64 id)
    {

        if (NetworkManager.Singleton.isActiveAndEnabled)
        {
            StartCoroutine(ForceDisconnectPlayer(id));
        }
    }

    private IEnumerator ForceDisconnectPlayer(UInt64 id)
    {
        WWWForm form = new WWWForm();
        form.AddField("loggedinID", id.ToString());

        UnityWebRequest www = UnityWebRequest.Post("http://" + Host.host + "/sqlconnect/disconnect.php", form);

        yield return www.SendWebRequest();

        Debug.Log("Successfully logged out id " + id.ToString());
    }
}
