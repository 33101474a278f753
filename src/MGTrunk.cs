using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The trunk search. One of the things lying in the trunk hides an item: contraband with
/// contrabandChance, else a legal item. Each click lifts one thing and uses a move. The game ends
/// when the item is found, when the moves run out or when timeLimit passes; the result stays on
/// screen for resultTime seconds before the trunk closes and the search ends.
/// </summary>
public class MGTrunk : MiniGame
{
    /// <summary>
    /// The things in the trunk; a click lifts one (hides it).
    /// </summary>
    public Button[] items;

    /// <summary>
    /// Shown where the item is found.
    /// </summary>
    public GameObject contraband;
    public GameObject legalItem;

    [Range(0.0f, 1.0f)]
    public float contrabandChance = 0.5f;
    public int moves = 3;
    public float timeLimit = 20f;
    public float resultTime = 2f;

    private int hiddenUnder;
    private bool hasContraband;
    private int movesLeft;

    /// <summary>
    /// The trunk always runs against its own timeLimit.
    /// </summary>
    public override void Init(int difficulty = 0, float duration = 0)
    {
        base.Init(difficulty, timeLimit);

        movesLeft = moves;
        hiddenUnder = Random.Range(0, items.Length);
        hasContraband = Random.value < contrabandChance;
        contraband.SetActive(false);
        legalItem.SetActive(false);

        for (int i = 0; i < items.Length; i++)
        {
            int index = i;
            items[i].onClick.AddListener(() => Lift(index));
        }
    }

    void Lift(int index)
    {
        if (isBlocked) return;

        items[index].gameObject.SetActive(false);
        movesLeft--;

        if (index == hiddenUnder)
        {
            GameObject found = hasContraband ? contraband : legalItem;
            found.transform.position = items[index].transform.position;
            found.SetActive(true);
            GameOver(hasContraband ? ResultType.TrunkContrabandFound : ResultType.TrunkLegalItemFound);
            return;
        }

        CheckEndGameConditions();
    }

    public override void CheckEndGameConditions()
    {
        if (movesLeft <= 0) GameOver(ResultType.TrunkNoMoreMoves);
    }

    /// <summary>
    /// success means contraband was found. Clearing isInitialized stops the timer, so the time
    /// cannot run out while the result is shown.
    /// </summary>
    public override void GameOver(ResultType type)
    {
        isBlocked = true;
        isInitialized = false;
        success = type == ResultType.TrunkContrabandFound;
        Debug.Log("[MGTrunk] Result: " + type);
        Invoke("Close", resultTime);
    }

    void Close()
    {
        MiniGamesManager.Instance.HideMiniGame(this);
    }
}
