/*
 * Lets the local player change maps through a portal. Entering the trigger with a character whose
 * label text equals MainMenu.Username enables teleporting, and leaving the trigger disables it.
 * Pressing Up while it is enabled asks the backend for the coordinates of nextMap and spawn,
 * stores them in PlayerMovement.newCoords and then loads that scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Unity.Netcode;
using UnityEngine.SceneManagement;

public class Portal : NetworkBehaviour
{
    public bool canTele;
    public BoxCollider2D portalCollider;
    public string nextMap;
    public string spawn;
    private void Update()
    {
        if (canTele)
        {
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                LoadNextMap(nextMap);
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "character")
        {
            GameObject player = collision.gameObject;
            try
            {
                // The label check limits teleporting to the character that shows this client's
                // username. For a character with no TMP_Text child, GetComponentInChildren returns
                // null and the .text access throws, and the catch turns that into a log line.
                if (player.GetComponentInChildren<TMPro.TMP_Text>().text == MainMenu.Username)
                {
                    canTele = true;
                }
            }
            catch (System.NullReferenceException)
            {
                Debug.Log("Player cannot teleport");
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.tag == "character")
        {
            GameObject player = collision.gameObject;
            try
            {
                if (player.GetComponentInChildren<TMPro.TMP_Text>().text == MainMenu.Username)
                {
                    canTele = false;
                }
            }
            catch (System.NullReferenceException)
            {
                Debug.Log("Player cannot teleport");
            }
        }
    }

    private void LoadNextMap(string map)
    {
        StartCoroutine(GetCoords(map,spawn));
    }
    private IEnumerator GetCoords(string map, string spawnNo)
    {
        WWWForm form = new WWWForm();
        form.AddField("mapID", map);
        form.AddField("spawnNo", spawnNo);

        using (UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post("http://" + Host.host + "/sqlconnect/GetCoords.php", form))
        {
            yield return www.SendWebRequest();
            // A successful reply is tab-separated, with '0' first and x, y, z after it. Example:
            // "0\t1.5\t-2\t0" gives (1.5, -2, 0).
            if (www.downloadHandler.text[0] == '0')
            {
                string x = www.downloadHandler.text.Split('\t')[1];
                string y = www.downloadHandler.text.Split('\t')[2];
                string z = www.downloadHandler.text.Split('\t')[3];
                
                // Invariant culture makes '.' the decimal separator whatever the machine's locale.
                // The coordinates are stored before LoadScene is called.
                PlayerMovement.newCoords = new Vector3(float.Parse(x, CultureInfo.InvariantCulture), float.Parse(y, CultureInfo.InvariantCulture), float.Parse(z, CultureInfo.InvariantCulture));
                SceneManager.LoadScene(map);
                
            }
            else
            {
                Debug.Log("FAIL");
            }
        }
    }
}
