/*
 * Moves the scene's main camera so it follows the player object that this client owns. Whenever
 * the active scene changes, Instantiate looks up the camera and the objects tagged ground,
 * ceiling, leftWall and rightWall again, because a new scene holds new ones. Each frame the
 * owner's Track picks a target a little above the player and clamps it to bounds taken from those
 * objects. It then passes the target to SetDestination and eases the camera toward it.
 */
using UnityEngine;
using Unity.Netcode;
using UnityEngine.SceneManagement;
using System;

public class CameraController : NetworkBehaviour
{
    private GameObject[] cameras;
    private GameObject cameraObject;

    private GameObject groundObject;
    private Transform ground;
    private GameObject ceilingObject;
    private Transform ceiling;
    private GameObject leftWallObject;
    private Transform leftWall;
    private GameObject rightWallObject;
    private Transform rightWall;

    private float t = 0f;
    private float timeToReachTarget;
    private Vector2 startPosition;
    private Vector2 target;

    /// <summary>
    /// Holds the last scene name seen. Comparing it with the active scene each frame makes
    /// Instantiate run once per scene change.
    /// </summary>
    public string mapName;

    // Update is called once per frame
    void Update()
    {
        if (mapName != SceneManager.GetActiveScene().name)
        {
            mapName = SceneManager.GetActiveScene().name;
            Instantiate();
            mapName = SceneManager.GetActiveScene().name;
        }
        // Only the owning instance drives the camera, so other players' copies on this client
        // never move it.
        if (IsOwner)
        {
            Track();
        }
    }

    private void Instantiate()
    {
        // Lookups run only where IsClient is true, which includes a host.
        if (IsClient)
        {
            cameras = GameObject.FindGameObjectsWithTag("MainCamera");
            cameraObject = cameras[0];
            // Snaps the camera straight to this object, so it does not ease in from where the
            // previous scene left it.
            cameraObject.transform.position = gameObject.transform.position;

            groundObject = GameObject.FindGameObjectWithTag("ground");
            // Each boundary is optional here. Track does nothing while no ground was found.
            if (groundObject != null)
            {
                ground = groundObject.transform;
            }

            ceilingObject = GameObject.FindGameObjectWithTag("ceiling");
            if (ceilingObject != null)
            {
                ceiling = ceilingObject.transform;
            }

            leftWallObject = GameObject.FindGameObjectWithTag("leftWall");
            if (leftWallObject != null)
            {
                leftWall = leftWallObject.transform;
            }

            rightWallObject = GameObject.FindGameObjectWithTag("rightWall");
            if (rightWallObject != null)
            {
                rightWall = rightWallObject.transform;
            }
        }
    }

    public void SetDestination(Vector2 destination, float time)
    {
        // Restarting t at 0 means the lerp in Track measures progress from the camera's current
        // position on every call.
        t = 0f;
        startPosition = gameObject.transform.position;
        timeToReachTarget = time;
        target = destination;
    }

    private void Track()
    {
        if (ground != null)
        {
            bool finalDes = false;

            float desX = gameObject.transform.position.x;
            // The camera aims 2 units above the player.
            float varOffsetY = 2f;
            float desY = gameObject.transform.position.y + varOffsetY;

            // The horizontal limits sit 80% of the way from the ground's x to each wall. Example:
            // ground x=0, left wall x=-10 and right wall x=12 give minX=-8 and maxX=9.6.
            float minX = ground.position.x - Math.Abs(ground.position.x - leftWall.position.x) * 0.8f;
            float maxX = ground.position.x + Math.Abs(ground.position.x - rightWall.position.x) * 0.8f;
            // Keeps the camera's centre 1.5 units below the ceiling.
            float maxY = ceiling.position.y - 1.5f;

            float boxOffsetY;

            // Bit 3 selects only physics layer 3, and the ray reaches 2 units below the player.
            int layerMask = 1 << 3;
            RaycastHit2D hit = Physics2D.Raycast(gameObject.transform.position, Vector2.down, 2f, layerMask);
            if (hit.collider != null)
            {
                boxOffsetY = hit.transform.gameObject.transform.position.y + 3f;
                // When the player stands over something on that layer, the camera is kept at least
                // 3 units above that object's y. Example: with the object at y=1 and the player at
                // y=1.5, 3.5 <= 4, so desY becomes 4.
                if (gameObject.transform.position.y + varOffsetY <= boxOffsetY)
                {
                    finalDes = true;
                    desY = boxOffsetY;
                }
            }

            if (gameObject.transform.position.x <= minX)
            {
                desX = minX;
                finalDes = true;
            }

            else if (gameObject.transform.position.x >= maxX)
            {
                desX = maxX;
                finalDes = true;
            }
            // This is checked after the raycast, so the ceiling limit overrides the raise above a
            // box.
            if (gameObject.transform.position.y + varOffsetY >= maxY)
            {
                desY = maxY;
                finalDes = true;
            }
            if (finalDes == false)
            {
                SetDestination(new Vector2(gameObject.transform.position.x, gameObject.transform.position.y + varOffsetY), 1f);
            }
            else
            {
                SetDestination(new Vector2(desX, desY), 1f);
            }
            // Because Track calls SetDestination every frame, t is reset to 0 and becomes
            // deltaTime/1 here. Each frame therefore covers that fraction of the remaining gap,
            // about 1.7% at 60 fps, which gives a follow that slows as it closes in.
            t += Time.deltaTime / timeToReachTarget;
            cameraObject.transform.position = Vector2.Lerp(cameraObject.transform.position, target, t);
            // Vector2.Lerp sets z to 0, so z is put back to a fixed -10.3.
            cameraObject.transform.position = new Vector3(cameraObject.transform.position.x, cameraObject.transform.position.y, -10.3f);
        }
    }
}
