// Stand-in for the game's main object (Game): runs the per-frame input bookkeeping before the rest of the game.
using UnityEngine;

[DefaultExecutionOrder(-1000)]
public class Game : MonoBehaviour
{
    public static Game instance;

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        ZInput.Update();
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}
