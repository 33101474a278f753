/*
 * Runs the intercom panel, where the player presses one of up to ten tenant buttons at an interior
 * and either gets no answer or hears a conversation. Start creates two anchor objects under this
 * component, takes the shared GUI from Game.Instance and routes its button and close handlers to
 * Clicked and Closed. Clicked picks a conversation list from InteriorsManager.intConversations by
 * interior, priority bucket and button, then starts a delayed conversation whose end callback,
 * TalkEnd, hands control back to the player controller. Show needs an interior whose attachedEvent
 * is set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Intercom : MonoBehaviour {

    private IntercomGUI gui = null;
    private Transform player = null;
    private Transform speaker = null;
    private Transform guiPlayer = null;
    private Transform guiSpeaker = null;

    private InteriorNPC interior = null;
    /// <summary>
    /// True from a click that found a conversation until TalkEnd runs; while it is set, Closed
    /// ignores close requests and Update keeps the anchors moving.
    /// </summary>
    public bool conversing = false;
    private List<string> conversations;
    /// <summary>
    /// The per-button flag, e.g. "intercom_3", set in Clicked and cleared in TalkEnd.
    /// </summary>
    private string idFlag = null;

    /// <summary>
    /// Tenant labels come from interiorDefaults under the attached event's interior key, so Show
    /// throws if attachedEvent is null.
    /// </summary>
    public void Show(InteriorNPC _interior) {
        this.interior = _interior;
        this.UpdateNames(this.interior.attachedEvent.interior);
        this.gui.gameObject.SetActive(true);
    }
    public void Hide() {
        this.gui.gameObject.SetActive(false);
    }
    public void Block() {
        this.gui.blocker.SetActive(true);
    }
    public void Unblock() {
        this.gui.blocker.SetActive(false);
    }

    private void Closed() {
        if (!this.conversing) {
            this.Hide();
            Game.Instance.PC.IntercomAbort();
        }
    }

    /// <summary>
    /// Writes one label per tenant slot, ten for any InteriorDefaults, so gui.names needs at least
    /// that many entries.
    /// </summary>
    public void UpdateNames(string interior) {
        for (int b = 0; b < InteriorsManager.interiorDefaults[interior].tenants.Length; ++b) {
            gui.names[b].text = InteriorsManager.interiorDefaults[interior].tenants[b];
        }
    }

    private void Clicked(int button) {
        this.Block();
        // Collapses priority into the two buckets InteriorsManager fills: priority 0 goes to
        // bucket 0 and any other value, e.g. 3, to bucket 1.
        int priority = this.interior.attachedEvent.priority == 0 ? 0 : 1;
        conversations = InteriorsManager.intConversations[this.interior.attachedEvent.interior][priority][button];
        // An empty list in the chosen bucket falls back to bucket 0 for the same button.
        if (conversations.Count == 0) {
            conversations = InteriorsManager.intConversations[this.interior.attachedEvent.interior][0][button];
        }
        if (conversations.Count == 0) {
            Debug.Log("[Intercom] Nobody home started");
            // With nothing in either bucket, input is unblocked after 0.5 to 0.7 seconds and no
            // flag or conversation is started.
            Invoke("EmptyEnd", UnityEngine.Random.Range(0.5f, 0.7f));
        }
        else {
            this.conversing = true;
            // Clears m_enter before the talk so TalkEnd sees it only if it is set again during
            // this conversation.
            Globals.ClearFlag("m_enter");
            this.UpdateSpeakersPosition();
            // Buttons are zero-based, so button 0 sets "intercom_1".
            this.idFlag = "intercom_" + (button + 1);
            Globals.SetFlag(idFlag);
            // The anchors are placed first so the speakers have world positions when the
            // conversation starts 1 to 2 seconds later.
            Invoke("StartConversation", UnityEngine.Random.Range(1f, 2f));
            Debug.Log("[Intercom] Conversation started");
        }
        Sounds.PostEvent("Play_Intercom", this.gameObject);
    }

    private void EmptyEnd() {
        this.Unblock();
    }
    
    /// <summary>
    /// m_enter takes precedence over m_intercom_exit; with neither set the panel stays open with
    /// its buttons usable again.
    /// </summary>
    private void TalkEnd() {
        this.conversing = false;
        this.Unblock();
        Globals.ClearFlag(this.idFlag);
        if (Globals.FlagIsSet("m_enter")) {
            Game.Instance.PC.IntercomContinue();
        } else if (Globals.FlagIsSet("m_intercom_exit")) {
            Game.Instance.PC.IntercomAbort();
            Globals.ClearFlag("m_intercom_exit");
        }
    }

    private void StartConversation() {
        Conversations.Instance.Talk(this.player.gameObject, this.speaker.gameObject, Globals.RandomElement(conversations), null, this.TalkEnd);
    }

    /// <summary>
    /// GUI element positions are treated as screen points, and ScreenToWorldPoint uses their z as
    /// the distance from the main camera.
    /// </summary>
    private void UpdateSpeakersPosition() {
        this.player.position = Camera.main.ScreenToWorldPoint(this.guiPlayer.position);
        this.speaker.position = Camera.main.ScreenToWorldPoint(this.guiSpeaker.position);
    }
    /// <summary>
    /// Cancels any pending EmptyEnd or StartConversation call so none fires after destruction.
    /// </summary>
    private void OnDestroy() {
        this.CancelInvoke();
    }
    private void Update() {
        if (this.conversing) {
            this.UpdateSpeakersPosition();
        }
	}
    
	/// <summary>
	/// Hides the panel at the end of setup so it starts closed until Show is called.
	/// </summary>
	private void Start () {
        this.player = new GameObject().transform;
        this.player.name = "IntercomPlayerAnchor";
        this.player.SetParent(transform);
        this.speaker = new GameObject().transform;
        this.speaker.name = "IntercomSpeakerAnchor";
        this.speaker.SetParent(transform);

        this.gui = Game.Instance.intercomGUI;
        this.guiPlayer = this.gui.player.transform;
        this.guiSpeaker = this.gui.speaker.transform;
        this.gui.buttonHandler = this.Clicked;
        this.gui.closeHandler = this.Closed;

        this.Hide();
	}
}
