using TMPro;
using UnityEngine;
using Unity.Netcode;

/// <summary>
/// The local player moves from input and sends position, rotation and walk state to the server
/// every frame. Other copies only apply the replicated values.
/// </summary>
public class PlayerMovement : NetworkBehaviour
{
    //Player Settings
    public float movementSpeed = 5;
    public float jumpForce = 5;
    public GameObject usernameObject, chatBubbleObject;

    //Username Objects
    private Quaternion UsernameLockRotation, chatBubbleLockRotation;

    //Network Variable
    public NetworkVariable<Vector2> Position = new NetworkVariable<Vector2>();
    public NetworkVariable<Quaternion> Rotation = new NetworkVariable<Quaternion>();
    public NetworkVariable<Quaternion> UsernameRotation = new NetworkVariable<Quaternion>();
    public NetworkVariable<Quaternion> ChatBubbleRotation = new NetworkVariable<Quaternion>();
    private NetworkVariable<bool> isWalking = new NetworkVariable<bool>(false);

    //Animation Objects
    Animator animator;

    //Map Changer
    string mapName;
    /// <summary>
    /// Shared by all players. The local player jumps here whenever the active scene changes.
    /// </summary>
    public static Vector3 newCoords;

    //Publics
    public Rigidbody2D rig;

    /// <summary>
    /// Shared by all instances. Any player's Awake sets it back to true, including remote copies.
    /// </summary>
    public static bool canMove;

    /// <summary>
    /// Only the server writes these NetworkVariables. Clients ask through these RPCs.
    /// </summary>
    [ServerRpc]
    void SubmitMoveRequestServerRpc(float xPos, float yPos, ServerRpcParams rpcParams = default)
    {
        Position.Value = new Vector2(xPos, yPos);
    }

    [ServerRpc]
    void SubmitRotateRequestServerRpc(Quaternion rotation)
    {
        Rotation.Value = rotation;
        // The lock rotations are the ones captured in the server's own Awake, not values sent by
        // the client.
        UsernameRotation.Value = UsernameLockRotation;
        ChatBubbleRotation.Value = chatBubbleLockRotation;
    }

    [ServerRpc]
    void SetAnimationServerRpc(bool walkAnim)
    {
        isWalking.Value = walkAnim;
    }

    private void Awake()
    {
        // Kept across scene loads so the player survives map changes. Update then moves it to
        // newCoords.
        DontDestroyOnLoad(gameObject);
        canMove = true;
        animator = GetComponent<Animator>();

        UsernameLockRotation = usernameObject.transform.rotation;

        chatBubbleLockRotation = chatBubbleObject.transform.rotation;
    }

    private void Update()
    {
        if (IsLocalPlayer)
        {
            // mapName starts null, so the first frame also moves the player to newCoords.
            if(mapName != UnityEngine.SceneManagement.SceneManager.GetActiveScene().name)
            {
                mapName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
                gameObject.transform.position = newCoords;
            }

            if (canMove)
            {
                Move();
            } else
            {
                // While movement is blocked, walking is forced off locally and on the server every
                // frame.
                bool status = false;
                setAnimation("isWalking", status);
                SetAnimationServerRpc(status);
            }
        } else
        {
            // Remote copies still call Move, which only applies the replicated state for them.
            Move();
        }
    }

    private void setAnimation(string animbool, bool yesno)
    {
        animator.SetBool(animbool, yesno);
    }

    public void Move() //enables you to move the player
    {
        if (IsLocalPlayer) //checks if local player
        {
            var walkStatus = false; //sets default walkstatus to false
            var movement = Input.GetAxis("Horizontal"); //gets horizontal axis (left and right movement)

            if (movement != 0) //if you are moving
            {
                walkStatus = true; //set animation to true
            } else
            {
                walkStatus = false; //set animation to false
            }

            if (Input.GetKeyDown("space")) //if you press jump button (space)
            {
                Vector2 jumpVector = new Vector2(0, jumpForce); //make upwards vector
                rig.AddForce(jumpVector, ForceMode2D.Impulse); //jump up using vector
            }
            
            // Scaled by frame time: axis 1, speed 5 and deltaTime 0.02 give 0.1 units this frame.
            Vector2 vect = new Vector2(movement * movementSpeed * Time.deltaTime, 0); //creates vector of movement
            
            // Horizontal movement sets the transform directly. Only the jump goes through the
            // Rigidbody.
            transform.position += (Vector3)vect; //applies moving to position of the player

            setAnimation("isWalking", walkStatus);//changes animation of object
            SubmitMoveRequestServerRpc(transform.position.x, transform.position.y); //submits position change to server
            SetAnimationServerRpc(walkStatus); //submits animation change to server

            
            // With the axis at 0, the player keeps its last facing.
            if (movement > 0) //if you are moving right
            {
                transform.rotation = Quaternion.Euler(0, 0, 0); //point fowards
                //username and chat bubble rotation updating
                usernameObject.transform.rotation = UsernameLockRotation; 
                chatBubbleObject.transform.rotation = chatBubbleLockRotation;
            }

            if (movement < 0)//if you are moving left
            {
                transform.rotation = Quaternion.Euler(0, 180, 0); //rotate 180 degrees to point left
                //username and chat bubble rotation updating
                usernameObject.transform.rotation = UsernameLockRotation;
                chatBubbleObject.transform.rotation = chatBubbleLockRotation;
            }

            SubmitRotateRequestServerRpc(transform.rotation); //submit rotations to server to replicate on other clients
        }
        else
        {
            // No smoothing is applied. The copy jumps to each replicated value.
            transform.position = Position.Value; //applies player positioning
            transform.rotation = Rotation.Value; //applies player rotation

            usernameObject.transform.rotation = UsernameRotation.Value; //applies username rotation
            chatBubbleObject.transform.rotation = ChatBubbleRotation.Value; //applies chat bubble rotation

            setAnimation("isWalking", isWalking.Value); //applies walking animation state
        }
    }
}
