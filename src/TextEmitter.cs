using PathologicalGames;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Floating notices over the player (stat changes, notes, tickets), shown one after another as
/// BigText: the next one comes up when the last has gone. The queue is static, so texts queued
/// while no emitter runs wait for the next one.
/// </summary>
public class TextEmitter : MonoBehaviour
{
    private class Emission
    {
        public string text;
        public Color color;
    }

    private static List<Emission> queue = new List<Emission>();

    /// <summary>
    /// With unique set, a text already waiting in the queue is not queued again.
    /// </summary>
    public static void QueueEmit(string text, Color color, bool unique = false)
    {
        if (unique && queue.Exists(e => e.text == text)) {
            return;
        }
        queue.Add(new Emission { text = text, color = color });
    }

    /// <summary>
    /// Drops every text still waiting.
    /// </summary>
    public static void FlushQueue()
    {
        queue.Clear();
    }

    void Update()
    {
        if (queue.Count == 0 || PoolManager.Pools["BigText"].Any()) {
            return;
        }
        Emission next = queue[0];
        queue.RemoveAt(0);
        Player pc = Game.Instance.PC;
        BigText.Show(pc.AvatarTransform.position + pc.actor.GetBubbleAnchor(), next.text, next.color);
    }
}
