// Stand-in for the game's start screen (FejdStartup). This world starts in the game; the start screen is built only
// when the player leaves the world (GameWorld's `logout`), and its scene is gone again on entering it.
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
