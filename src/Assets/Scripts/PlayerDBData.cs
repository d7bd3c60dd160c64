using UnityEngine;
using Unity.Netcode;
using UnityEngine.Networking;
using System.Collections;

/// <summary>
/// Sends the local client ID and username to login.php once, when this object starts. Only clients
/// send it.
/// </summary>
public class PlayerDBData : NetworkBehaviour
{
    private ulong clientId;

    private void Start()
    {
        //gets local client ID
        clientId = NetworkManager.Singleton.LocalClientId;

        // clientId has to be assigned first, because the coroutine puts it into the form.
        CallUpdateLoggedinID(MainMenu.Username); //calls clientId update
    }

    public void CallUpdateLoggedinID(string username)
    {
        if (IsClient)
        {
            //if you are a client, it adds your ID to the server db.
            StartCoroutine(UpdateLoggedinID(username));
        }
    }

    IEnumerator UpdateLoggedinID(string username)
    {
        WWWForm form = new WWWForm();

        form.AddField("loggedinID", clientId.ToString()); //adds "loggedinID" to send to php
        form.AddField("ConnectedToServer", "TRUE"); //adds "ConnectedToServer" to send to php
        form.AddField("Username", username); //adds "Username" to send to php

        //creates instance of UnityWebRequest that posts to login.php on the website, sending previous form info
        using (UnityWebRequest www = UnityWebRequest.Post("http://" + Host.host + "/sqlconnect/login.php", form))
        {
            // The request is disposed only after this wait ends.
            yield return www.SendWebRequest(); //waits for and gets web request
        } //dispose of UnityWebRequest after function finishes
    }
}
