/*
 * While an object is inside this trigger, collisions between upperCol and that object's
 * BoxCollider2D are ignored. Leaving the trigger turns them back on.
 */
using UnityEngine;

public class LowerColliderPassthrough : MonoBehaviour
{
    public BoxCollider2D upperCol;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        Physics2D.IgnoreCollision(upperCol, collision.gameObject.GetComponent<BoxCollider2D>());
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        Physics2D.IgnoreCollision(upperCol, collision.gameObject.GetComponent<BoxCollider2D>(),false);
    }
}
