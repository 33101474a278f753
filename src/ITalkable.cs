using UnityEngine;

/// <summary>
/// Someone the player talks to: it hands out the conversation to play and is told when the talk
/// begins and ends.
/// </summary>
public interface ITalkable
{
    /// <summary>The object that speaks, which the player's position and bubbles are set by.</summary>
    GameObject GetActorObject();

    /// <summary>The id of the conversation to play now.</summary>
    string GetConversation();

    void EnterConversation();

    void ExitConversation();
}
