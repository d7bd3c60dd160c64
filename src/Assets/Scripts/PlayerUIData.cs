using TMPro;
using UnityEngine;
using Unity.Collections;
using Unity.Netcode;

/// <summary>
/// Shows the owner's username and sizes its border. Other clients read both from NetworkVariables.
/// </summary>
public class PlayerUIData : NetworkBehaviour
{
    public GameObject usernameBorderObject, usernameTextObject;

    /// <summary>
    /// FixedString64Bytes has a fixed UTF-8 byte capacity, so it limits how long a name can
    /// replicate.
    /// </summary>
    private NetworkVariable<FixedString64Bytes> networkUsernameText = new NetworkVariable<FixedString64Bytes>();
    private NetworkVariable<float> networkUsernameLength = new NetworkVariable<float>();

    private TextMeshPro usernameText;

    public float usernameScale = 0.071425f;

    private float usernameLength;

    [ServerRpc]
    void GetUsernameServerRpc(string username) //sends username string to server
    {
        networkUsernameText.Value = username;
    }

    [ServerRpc]
    void SetUsernameSizeServerRpc(float length) //sends username length to server
    {
        networkUsernameLength.Value = length;
    }

    private void Awake()
    {
        usernameText = usernameTextObject.GetComponent<TextMeshPro>(); //gets the username text component for later
    }

    private void Update()
    {
        // The owner resends its name and length every frame, even when they have not changed.
        SetUsername();
    }

    private void SetUsername()
    {
        if (IsOwner)
        {
            usernameText.text = MainMenu.Username; //gets username from login/register scene to username text
            GetUsernameServerRpc(usernameText.text); //requests change of username on server side

            // Length counts characters, not rendered width.
            usernameLength = usernameText.text.Length; //get usernames length

            //if username length is less than 4 (for visuals), make it 4
            if (usernameLength < 4)
            {
                // Example: "Al" becomes 4, giving an X scale of 4 × 0.071425 = 0.2857. Ten
                // characters give 0.71425.
                usernameLength = 4;
            }

            SetUsernameSizeServerRpc(usernameLength); //requests username length change on server side
        }
        else
        {
            usernameText.text = networkUsernameText.Value.ToString(); //applies networkUsernameText to the username text on other clients
            usernameLength = networkUsernameLength.Value; //applies networkUsernameLength so clients can determine username box size
        }

        ChangeUsernameSize();
    }

    private void ChangeUsernameSize() //uses username length and username scale to resize username box to fit
    {
        // Only X changes. Y and Z keep their current values.
        usernameBorderObject.transform.localScale = new Vector3(usernameScale * usernameLength, usernameBorderObject.transform.localScale.y, usernameBorderObject.transform.localScale.z);
    }
}
