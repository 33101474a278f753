using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD row of the player's tools. IsActive turns the tools' buttons on and off as a whole (off
/// while the player is busy: talking, inside, winded, waiting for the squad car). A tool glows while
/// it can be used, such as the handcuffs near someone who can be arrested, and blinks to draw the
/// eye, such as the notebook on a new entry or the watch when a timer starts. The ticket book shows
/// only while tickets are enabled.
/// </summary>
public class Belt : MonoBehaviour
{
    public enum BeltElement { Handcuffs, Notebook, Watch }

    /// <summary>
    /// One tool: its button and the glow drawn over it.
    /// </summary>
    [Serializable]
    public class Element
    {
        public BeltElement type;
        public Button button;
        public GameObject glow;
    }

    public Element[] elements;

    /// <summary>
    /// The ticket book's place on the belt.
    /// </summary>
    public GameObject ticket;

    /// <summary>
    /// A blink flips the glow this many times, this many seconds apart, in real time so that it
    /// also runs while the game is paused.
    /// </summary>
    public int blinkCount = 6;
    public float blinkInterval = 0.25f;

    public static Belt Instance { get; private set; }

    private bool isActive = true;
    private Dictionary<BeltElement, bool> glowing = new Dictionary<BeltElement, bool>();
    private Dictionary<BeltElement, Coroutine> blinking = new Dictionary<BeltElement, Coroutine>();

    private void Awake()
    {
        Instance = this;
    }

    public bool IsActive
    {
        get { return isActive; }
        set
        {
            isActive = value;
            CheckElementAvailability();
        }
    }

    /// <summary>
    /// Tickets are enabled: ParkingSlotMenu's ticket switch, which the enable:tickets and
    /// disable:tickets rewards set.
    /// </summary>
    public bool isTicketVisible
    {
        get { return ParkingSlotMenu.buttons[ParkingSlotMenu.TICKET]; }
    }

    /// <summary>
    /// Brings the belt up to date: the tools can be clicked while the belt is active, and the ticket
    /// book is shown while tickets are enabled.
    /// </summary>
    public void CheckElementAvailability()
    {
        foreach (Element element in elements)
        {
            element.button.interactable = isActive;
        }
        ticket.SetActive(isTicketVisible);
    }

    public void SetGlow(BeltElement type, bool glow)
    {
        glowing[type] = glow;
        GetElement(type).glow.SetActive(glow);
    }

    /// <summary>
    /// A new blink of a tool replaces one still running; the glow ends as SetGlow left it.
    /// </summary>
    public void Blink(BeltElement type)
    {
        Coroutine running;
        if (blinking.TryGetValue(type, out running) && running != null)
        {
            StopCoroutine(running);
        }
        blinking[type] = StartCoroutine(BlinkCor(type));
    }

    private IEnumerator BlinkCor(BeltElement type)
    {
        GameObject glow = GetElement(type).glow;
        for (int i = 0; i < blinkCount; i++)
        {
            glow.SetActive(!glow.activeSelf);
            yield return new WaitForSecondsRealtime(blinkInterval);
        }
        glow.SetActive(IsGlowing(type));
        blinking[type] = null;
    }

    private bool IsGlowing(BeltElement type)
    {
        bool glow;
        return glowing.TryGetValue(type, out glow) && glow;
    }

    private Element GetElement(BeltElement type)
    {
        return Array.Find(elements, element => element.type == type);
    }
}
