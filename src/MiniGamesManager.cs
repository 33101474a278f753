using UnityEngine;

/// <summary>
/// Shows the mini-games. Each show is a fresh copy of the game's prefab (MiniGame.Init adds its own
/// canvas), placed under container and removed when the game reports its end.
/// </summary>
public class MiniGamesManager : MonoBehaviour
{
    public enum MiniGameName
    {
        MGTrunk
    }

    public static MiniGamesManager Instance { get; private set; }

    /// <summary>
    /// The mini-game prefabs, in the order of MiniGameName.
    /// </summary>
    public MiniGame[] miniGames;
    public Transform container;

    void Awake()
    {
        Instance = this;
    }

    public void ShowMiniGame(MiniGameName name)
    {
        MiniGame game = Instantiate(miniGames[(int)name], container);
        game.gameObject.SetActive(true);
        game.Init();
        Debug.Log("[MiniGamesManager] Showing " + name);
    }

    /// <summary>
    /// Removes a finished game. The trunk is the wait step of the player's search tree, which
    /// waits without end, so the search is ended here by stopping the tree; Player then leaves
    /// SearchCar on its next tick.
    /// </summary>
    public void HideMiniGame(MiniGame game)
    {
        Destroy(game.gameObject);
        if (Game.Instance.PC.CurrentState == PlayerState.SearchCar)
        {
            Game.Instance.PC.behaviorTree.DisableBehavior();
        }
    }
}
