/*
 * Keeps the player's map in the backend in step with the scene a client is showing. On the first
 * frame a client that is not a host blanks the camera and asks the backend for the player's stored
 * map. It then either loads that scene or turns the camera back on if that scene is already
 * active. From the second frame on, each client posts the active scene name whenever it changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Unity.Netcode;
using UnityEngine.SceneManagement;

public class UpdatemapID : NetworkBehaviour
{
    private bool start = true;
    private string mapName;
    private string dbMapName;
    private Camera cam;
    void Update()
    {
        if (start)
        {
            if (IsHost == false && IsClient == true)
            {
                cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
                // A culling mask of 0 renders no layers, which hides the current scene until the
                // stored map is known.
                cam.cullingMask = 0;
                StartCoroutine(GetMapID(SceneManager.GetActiveScene().name));
            }
            start = false;
            return;
        }
        CheckMap();
    }
    private void CheckMap()
    {
        if (IsClient)
        {
            // mapName starts out null, so the first call posts the current scene at once.
            if (mapName != SceneManager.GetActiveScene().name)
            {
                mapName = SceneManager.GetActiveScene().name;
                StartCoroutine(UpdateDB(mapName));
            }
        }
    }
    private IEnumerator UpdateDB(string map)
    {
        WWWForm form = new WWWForm();
        form.AddField("Username", MainMenu.Username);
        form.AddField("mapID", map);
        form.AddField("GetSet", "Set");

        using (UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post("http://" + Host.host + "/sqlconnect/updateMapID.php", form))
        {

            yield return www.SendWebRequest();
        }
    }
    private IEnumerator GetMapID(string map)
    {
        WWWForm form = new WWWForm();
        form.AddField("Username", MainMenu.Username);
        form.AddField("mapID", map);
        form.AddField("GetSet", "Get");

        using (UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post("http://" + Host.host + "/sqlconnect/updateMapID.php", form))
        {

            yield return www.SendWebRequest();
            if (www.downloadHandler.text[0] == '0')
            {
                string mapid = www.downloadHandler.text.Split('\t')[1];
                Debug.Log(mapid);
                if(mapid != SceneManager.GetActiveScene().name)
                {
                    SceneManager.LoadScene(mapid);
                }
                else
                {
                    // A mask of 1 renders only layer 0.
                    cam.cullingMask = 1;
                }
            }
        }
    }
}
