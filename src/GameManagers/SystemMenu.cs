using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// Logs out the local client id, queues the login scene, then destroys the local character, the
/// network manager and the in-game UI.
/// </summary>
public class SystemMenu : MonoBehaviour
{
    // these gameObjects need to be destroyed before scene is changed to login!
    // also need to ensure the next game manager instance is null, player spawns on the land
    // has there isnt a network manager running on the land!
    GameObject networkManager;
    GameObject ui;
    GameObject[] players;

    void Awake()
    {
        // ensures the network manager exists upon the start of this component!
        networkManager = GameObject.FindGameObjectWithTag("NetworkManager");
        // These are looked up once, and tag searches see only active objects, so anything tagged
        // later is not what gets destroyed.
        ui = GameObject.FindGameObjectWithTag("In Game UI");
    }


    // This is going to return the user to the login screen with passed in register or login information
    public void CallForceDisconnectPlayer()
    {
        // only need to call this once, since this is just like the login script here!
        StartCoroutine(ForceDisconnectPlayer(NetworkManager.Singleton.LocalClientId));
        // This only starts the post, and the scene change is queued right after it. Unity stops a
        // coroutine when its object is destroyed, so the logout completes only if this object
        // outlives the load.
        GoToLoginScreen();
    }

    // networked logout by client id
    IEnumerator ForceDisconnectPlayer(ulong id)
    {
        WWWForm form = new WWWForm();
        // The Netcode client id goes as decimal text, so client 3 posts loggedinID=3.
        form.AddField("loggedinID", id.ToString());
        
        // same exact post for connection
        using (UnityWebRequest www = UnityWebRequest.Post("http://" + Host.host + "/sqlconnect/disconnect.php", form))
        {
            yield return www.SendWebRequest();

            Debug.Log("Successfully logged out id " + id.ToString());
        }
    }
    // Event Triggers have a bug when not called from a save file!
    // cant register these event triggers in anywhere else, so it needs to be linked
    // in game objects only, and objects can have more than one call

    void GoToLoginScreen()
    {
        // first load the ui in the login, then destroy the game objects here
        // gets scene name registered as lobby in database will alway return Login until this line, the
        // onClick trigger only works with public void when you run the save file, other than
        // registers the method, but you wont find the method, since it becomes private, you cant link the
        // list of game objects with events dont try anymore!
        SceneManager.LoadScene("LoginMenu");
        // find the characters now, the local one spawns after this menu's Awake
        players = GameObject.FindGameObjectsWithTag("character");
        // this loop ensures the client sees no one other than his character
        // if the server looks into their hand for more objects, the server and client do not match!
        foreach (GameObject player in players)
        {
            // destroy just the character, and anything that calls this character
            // destroying this, all other entities or nested items will be destroy too!
            // only compare the owners username, other varibales may compare
            // since this is in the management scene, normally this is the context that doesnt
            // cross the loader management scene into other scenes, a new context needs to be created
            // in a new scene since the player has been destroyed! non-destroyed clients cant referal to
            // the player, since the player doesnt exist, and is destroyed
            if (player.GetComponentInChildren<TMP_Text>(true).text == MainMenu.Username)
            {
                // destroys the chosen cahracter tied to his username aka username
                // destroys only the chosen character aka has to find his name through
                // all the character prefab types!
                Destroy(player);
                // Only the first character whose first TMP_Text, inactive ones included, reads
                // MainMenu.Username is destroyed. Other characters are left in place.
                break;
            }
        }
        // Destroy takes effect at the end of this frame, like the queued scene load.
        Destroy(networkManager);
        Destroy(ui);
    }


}
