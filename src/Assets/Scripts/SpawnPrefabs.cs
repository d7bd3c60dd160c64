/*
 * Awake, only when no object tagged NetworkManager exists yet, spawns one from Resources and,
 * outside the Server scene, an in-game UI unless one is tagged already, keeping both across scene
 * loads.
 */
using UnityEngine;

public class SpawnPrefabs : MonoBehaviour
{
    private void Awake()
    {
        if (GameObject.FindGameObjectWithTag("NetworkManager"))
        {
            return;
        }

        Instantiate(Resources.Load("NetworkManager/NetworkManager"));
        SetDontDestroyOnLoad("NetworkManager");

        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Server")
        {
            return;
        }

        //makes sure not to spawn another in game ui

        if (GameObject.FindGameObjectWithTag("In Game UI"))
        {
            return;
        }

        Instantiate(Resources.Load("UI/InGameUI"));

        SetDontDestroyOnLoad("In Game UI");
    }

    private void SetDontDestroyOnLoad(string objectTag)
    {
        // The lookup marks whichever tagged object it finds, so the spawned prefab must carry this
        // tag.
        DontDestroyOnLoad(GameObject.FindGameObjectWithTag(objectTag));
    }
}
