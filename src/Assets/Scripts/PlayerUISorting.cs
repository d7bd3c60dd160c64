using UnityEngine;
using Unity.Netcode;
using UnityEngine.Rendering;

public class PlayerUISorting : NetworkBehaviour
{
    public SortingGroup sg;

    private void Start()
    {
        if (!IsOwner) //if you are NOT the owner (OTHER clients)
        {
            // Other players' labels drop to order 0. Only the owner's copy keeps its configured
            // order.
            sg.sortingOrder = 0; //makes sure you dont overlay and obstruct other players usernames.
        }
    }
}
