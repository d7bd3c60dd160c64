using UnityEngine;

public class Host : MonoBehaviour
{
    public static string host;

    // Start is called before the first frame update
    void Start()
    {
        // GAME_HOST overrides the default. Every web request URL reads this.
        host = System.Environment.GetEnvironmentVariable("GAME_HOST") ?? "203.0.113.10";
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
