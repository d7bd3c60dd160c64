using UnityEngine;
using Unity.Netcode;

public class PlayerPhysics : NetworkBehaviour
{
    public BoxCollider2D col;

    private void Start()
    {
        // Non-owner copies become triggers, so they no longer collide with the local player.
        if (!IsOwner)
        {
            col.isTrigger = true; //turns physics off if not owner (for optimization)
        }
    }
}
