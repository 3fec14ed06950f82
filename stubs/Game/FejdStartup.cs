// Stand-in for the game's start screen (FejdStartup). Its scene is gone once the world is loaded, so in this world,
// which starts in the game, nothing builds one and `instance` stays null.
using UnityEngine;

public class FejdStartup : MonoBehaviour
{
    public static FejdStartup instance;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}
