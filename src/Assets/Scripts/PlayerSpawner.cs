/*
 * Shares which scene each player is in and hides players who are elsewhere. The owner sends its
 * active scene name to the server through a ServerRpc whenever it changes, and the server stores
 * it in a network variable that everyone can read. Every other client's copy of the player
 * compares that value with its own active scene to show or hide the sprite, the name label and the
 * chat bubble.
 */
using UnityEngine;
using Unity.Netcode;
using UnityEngine.SceneManagement;
using Unity.Collections;

public class PlayerSpawner : NetworkBehaviour
{
    public string mapName;
    /// <summary>
    /// Written only on the server by SetNewMapNameServerRpc; clients receive the value.
    /// </summary>
    public NetworkVariable<FixedString32Bytes> networkMapName = new NetworkVariable<FixedString32Bytes>(new FixedString32Bytes(),
        NetworkVariableReadPermission.Everyone);

    // Update is called once per frame
    void Update()
    {
        UpdateSceneName();
    }

    private void UpdateSceneName()
    {
        if (IsOwner)
        {
            // Sending only on a change keeps the RPC to one per scene load rather than one per
            // frame.
            if (mapName != SceneManager.GetActiveScene().name)
            {
                mapName = SceneManager.GetActiveScene().name;
                SetNewMapNameServerRpc(mapName); 
            }
        }
        else if (!IsLocalPlayer)
        {
            mapName = networkMapName.Value.ToString();

            if (mapName != SceneManager.GetActiveScene().name)
            {
                gameObject.GetComponent<SpriteRenderer>().enabled = false;
                gameObject.transform.Find("Username").gameObject.SetActive(false);
                gameObject.transform.Find("ChatBubble").gameObject.SetActive(false);
            }
            else
            {
                gameObject.GetComponent<SpriteRenderer>().enabled = true;
                gameObject.transform.Find("Username").gameObject.SetActive(true);
                gameObject.transform.Find("ChatBubble").gameObject.SetActive(true);
            }
        }
    }

    

    public override void OnNetworkSpawn()
    {
        networkMapName.OnValueChanged += OnMapNameChanged;
    }

    public override void OnNetworkDespawn()
    {
        networkMapName.OnValueChanged -= OnMapNameChanged;
    }

    public void OnMapNameChanged(FixedString32Bytes prev, FixedString32Bytes curr)
    {
        mapName = curr.ToString();
    }

    [ServerRpc]
    void SetNewMapNameServerRpc(string mapName)
    {
        networkMapName.Value = mapName;
    }

    

}
