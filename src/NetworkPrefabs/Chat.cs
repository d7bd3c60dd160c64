using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Netcode;
using Unity.Collections;
using TMPro;
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//---------------------------------- Chat Script -----------------------------------
// this component will manage how the player utilzes chat
// which means the player can't spam chat and we need to
// manage his chat box and chat input field.

public class Chat : NetworkBehaviour
{
    // need gameobject prefab for player chat
    // game objects reference player prefab chat
    public GameObject chatInputObject,chatBoxText;
    public GameObject chatScrollRectObject;
    public TextMeshPro bubbleText;
    public string input;
    /// <summary>
    /// Set only through SendMsgServerRpc, it holds the whole line "name: text\n". With the
    /// 110-character field limit, the text takes at most 330 UTF-8 bytes besides the name.
    /// </summary>
    public NetworkVariable<FixedString512Bytes> networkUserChatMsg = new NetworkVariable<FixedString512Bytes>();
    // when spawned access network variables attached event
    DateTime startTime, endTime;
    // timeout is the total time until players bubble disappears!
    [SerializeField] int timeout = 5;
    /// <summary>
    /// Round-trip ("o") text of the sender's end time, at most 33 characters, well within 128
    /// bytes.
    /// </summary>
    public NetworkVariable<FixedString128Bytes> networkEndTime = new NetworkVariable<FixedString128Bytes>();
    // same code for all players
    void Update()
    {
        BufferForPrefabs();
        ToggleInputField();
    }

    void BufferForPrefabs()
    {
        // this should run in the update, so we have to buffer
        // the code until the prefabs have been chosen and the lobby
        // has been properly initialized and we can operate as required
        DateTime time = DateTime.Now;
        // The search repeats within one frame until the chat box is found or 15 seconds pass. If
        // it is still missing, the next frame tries again.
        if (IsLocalPlayer)
        {
            // needs to buffer for a while until the chatbox is used and
            // chat prefab is all set and ready to be used!
            while (chatBoxText == null)
            {
                // if chat box is null and time has passed 15 seconds, 
                // return and dont finish code
                if (DateTime.Compare(time.AddSeconds(15), DateTime.Now) <= 0) break;
                // find game objects for chat
                // for player to send chats and what chat
                // is displayed is the player enabled
                // these prefabs are disabled by default
                // keep the input once found, the search skips it once it is disabled
                if (chatInputObject == null)
                    chatInputObject = GameObject.FindGameObjectWithTag("ChatChatInput");
                if (chatInputObject.activeSelf == true)
                    chatInputObject.SetActive(false);

                chatBoxText = GameObject.FindGameObjectWithTag("Chat Box Text");
                chatScrollRectObject = GameObject.FindGameObjectWithTag("Chat Scroll Rect");
            }
        } else
        {
            // Every copy looks up the shared chat box, since OnChatBoxTextChanged on any player's
            // copy appends to it.
            chatBoxText = GameObject.FindGameObjectWithTag("Chat Box Text");
            chatScrollRectObject = GameObject.FindGameObjectWithTag("Chat Scroll Rect");

        }
    }

    void ToggleInputField()
    {
        // different systems for server and classes
        // server contains info of all players even if
        // its the host, so we need to separate them to
        // alleviate any confusion and data races!
        if (IsOwner)
        {
            // pretty easy to differentiate client and server here
            TMP_InputField InputField = chatInputObject.GetComponentInChildren<TMP_InputField>();
            // if player is a client, owned by client
            // hit enter and chat menu is opened
            InputField.characterLimit = 110; // change only for chat, not needed anywhere else
            // Return with nothing selected opens the chat. With any object selected, not just the
            // field, an empty field closes the chat and a field with text sends it.
            if (Input.GetKeyDown(KeyCode.Return))
            {
                // if there is no selected game object for the current GUI event system
                // the chat box is disabled and vice versa
                if (EventSystem.current.currentSelectedGameObject == null)
                {
                    // set chatScrollRect size by 500, since we have element above" the input field
                    chatScrollRectObject.transform.position = new Vector3(chatScrollRectObject.transform.position.x, 83.677f, chatScrollRectObject.transform.position.z);
                    // The open layout is y 83.677 and 500 high. Both close paths restore y 0 and
                    // 40 high.
                    chatScrollRectObject.GetComponent<RectTransform>().sizeDelta = new Vector2(chatScrollRectObject.GetComponent<RectTransform>().sizeDelta.x, 500);
                    chatInputObject.SetActive(true);
                    // send user to InputField to apply input into chat
                    InputField.GetComponent<TMP_InputField>().Select();
                    InputField.GetComponent<TMP_InputField>().ActivateInputField();
                    // Movement stays off while typing, and both close paths turn it back on. The
                    // flag is static, so every PlayerMovement shares it.
                    ControlMovement(false);
                } else
                {
                    if (String.IsNullOrEmpty(InputField.text))
                    {
                        // a text chat is not avaliable, so set game object to null
                        // hides carat when not typed in, essentially pressing enter!
                        // when im toggling the input field, changes the ui too!
                        // need to send toggle to ensure chat can be used in another object
                        // send current, aka selected object to null
                        EventSystem.current.SetSelectedGameObject(null);
                        // ster scroll rect size to close to input
                        ControlMovement(true);

                        chatScrollRectObject.transform.position = new Vector3(chatScrollRectObject.transform.position.x, 0.0f, chatScrollRectObject.transform.position.z);
                        chatScrollRectObject.GetComponent<RectTransform>().sizeDelta = new Vector2(chatScrollRectObject.GetComponent<RectTransform>().sizeDelta.x, 40);
                        chatScrollRectObject.GetComponent<ScrollRect>().verticalNormalizedPosition = 0f;
                        // set the chat scroll to the bottom of the text
                        chatInputObject.SetActive(false);
                    }
                    else
                    {
                        // send input info to chat input, update bubble text over player and display in log
                        input = MainMenu.Username + ": " + InputField.GetComponent<TMP_InputField>().text + "\n";
                        bubbleText.text = input;
                        startTime = DateTime.Now;    // stores time for duration to display
                        // when timeout, the time is done and bubble should close!
                        // send the end time to the server, and as a result server will apply to all
                        // players!
                        // in round-trip form, which any culture and time zone reads alike
                        endTime = startTime.AddSeconds(timeout);
                        // The "o" text keeps the UTC offset, so receivers parse the same instant
                        // in their own local time. How long they show the bubble still depends on
                        // their clocks.
                        UpdateEndTimeServerRpc(endTime.ToString("o"));
                        SendMsgServerRpc(input);
                        Debug.Log(input);
                        // select input field to reselect when chat is repeatedly used and not stuck
                        InputField.GetComponent<TMP_InputField>().ActivateInputField();
                        InputField.text = "";
                    }
                }
            }
            else if ((Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.LeftArrow)) && IsLocalPlayer)
            {
                // when player is typing in the chat and decides to move
                // the arrow keys close the chat when no text is being typed
                // does not apply if user is just using the chat button
                if (IsLocalPlayer && String.IsNullOrEmpty(InputField.text))
                {
                    EventSystem.current.SetSelectedGameObject(null);
                    chatScrollRectObject.transform.position = new Vector3(chatScrollRectObject.transform.position.x, 0.0f, chatScrollRectObject.transform.position.z);
                    chatScrollRectObject.GetComponent<RectTransform>().sizeDelta = new Vector2(chatScrollRectObject.GetComponent<RectTransform>().sizeDelta.x, 40);
                    chatScrollRectObject.GetComponent<ScrollRect>().verticalNormalizedPosition = 0f;
                    chatInputObject.SetActive(false);
                    ControlMovement(true);
                }
            }
            // when any player does not send a message, compare the current time to the endTime stored
            CompareTime(endTime);
        } else if (!IsLocalPlayer)
        {
            // if other classes are clients, the chat information must be transmitted
            // otherwise bubble chat wont work for other players, only the client
            // dont need to toggle the chat here, since the input field object is 
            // unneeded for other players other than the local owner
            // need to ALSO ensure network values dont want to send anytyhing
            // return and dont run anything until it has something!
            if (networkEndTime.Value.IsEmpty) return;
            // The bubble is refreshed from the network variables every frame, then cleared by
            // CompareTime once the end time has passed.
            bubbleText.text = networkUserChatMsg.Value.ToString();
            CompareTime(DateTime.Parse(networkEndTime.Value.ToString()));
        }

        void ControlMovement(bool canMove)
        {
            PlayerMovement.canMove = canMove;
        }


    }
    void CompareTime(DateTime time)
    {
        // this function will compare the endTime and current time
        // since negative 1 is returned for current time < end time
        // return will equal 1 because current time > end time!
        // return 0 means the times are equal, chat ended!
        // do not need to compare with any players in hand here
        if (DateTime.Compare(DateTime.Now, time) >= 0)
            bubbleText.text = "";
    }


    public override void OnNetworkSpawn()
    {
        // Paired with the removal on despawn, so a despawned object no longer writes to the shared
        // chat box.
        networkUserChatMsg.OnValueChanged += OnChatBoxTextChanged;
    }
    public override void OnNetworkDespawn()
    {
        networkUserChatMsg.OnValueChanged -= OnChatBoxTextChanged;
    }
    /// <summary>
    /// Runs on each client when any player's message changes. A server that is not also a client
    /// returns before touching chatBoxText.
    /// </summary>
    public void OnChatBoxTextChanged(FixedString512Bytes prev, FixedString512Bytes current)
    {
        // if not client, dont execute the function and return
        if (!IsClient) return;
        // text mesh pro has issue with Canvas Updating,
        var textUI = chatBoxText.GetComponent<TextMeshProUGUI>();
        // The local receive time looks like "3:07:09 PM", and tt follows the current culture. The
        // message already ends in "\n", so each entry takes one line.
        textUI.text += "[" + DateTime.Now.ToString("h:mm:ss tt") + "] " + current;
        // title is the only text object, aside from input chat that actually displays
        bubbleText.text = current.ToString();
        // call chat scroll object to rebuild all objects aka force update the canvas
        // god dang thing wont update when its active, nothing I can do, renders late!
        // dont use need this updateforcable when game is toggled active/inactive
        // chat text renders but its late since canvas
        Canvas.ForceUpdateCanvases();
        chatScrollRectObject.GetComponent<ScrollRect>().verticalNormalizedPosition = 0;
        // needs to be after verticalNormalized... if not the chat
        // is sent before the scrollrect is updated, again UI issue!
        Canvas.ForceUpdateCanvases();
    }


    /// <summary>
    /// Any client may call this. The server's write then reaches all clients through
    /// networkUserChatMsg.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    // call an rpc and not require ownership by client, can send to
    // all objects in server.
    void SendMsgServerRpc(string msg)
    {
        networkUserChatMsg.Value = msg;
    }
    [ServerRpc]
    void UpdateEndTimeServerRpc(string time)
    {
        networkEndTime.Value = time;
    }
}
