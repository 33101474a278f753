using System;
using Prime31.StateKitLite;
using UnityEngine;

//This class handles the time skipping
public class SkipTime : StateKitLite<SkipTimeStates>
{
    /// <summary>
    /// Stays true from Run until the fade-in ends.
    /// </summary>
    public static bool IsActive = false;

    public static event Action FadeOutComplete;

    public Story.Event attachedEvent;
    private int time;
    private string text;

    private float start;
    private float waitTime;

    public void Run()
    {
        //Cancel the player's movement to an item
        var player = Game.Instance.PC;
        // An approach to an item is cancelled so the player does not reach it during the skip.
        if(player.CurrentState == PlayerState.Move && player.stateWhenReached == PlayerState.Item) {
            player.ChangeState(PlayerState.Idle);
        }
        IsActive = true;
        initialState = SkipTimeStates.None;

        //Setup time
        time = Game.CorrectMilitaryTime(attachedEvent.aux[0]);

        text = string.Empty; //Make sure it's empty at first
        int numLines = attachedEvent.conversations == null || attachedEvent.conversations.Count == 0 ? 0 : Game.Instance.conversations.GetNumberOfLines(attachedEvent.conversations[0]);

        if(numLines != 0) {
            for(int line = 0; line < numLines; line++) {
                text += Game.Instance.conversations.GetLine(attachedEvent.conversations[0], line) + Environment.NewLine;
            }
        }

        // 130 gives hours 1 and minutes 30. A skip under an hour uses the short message.
        int hours = time / 100; //Division drops the remainder
        int minutes = time % 100;

        if (hours == 0) {
            text += String.Format(Strings.GetCodeString("M_SKIP_SHORT"), minutes);
        } else {
            text += String.Format(Strings.GetCodeString("M_SKIP_LONG"), hours, minutes);
        }

        currentState = SkipTimeStates.FadeOut;
        Debug.LogFormat("[Skip Time] Skipping {0}:{1:00}", hours, minutes);
    }

    #region State
        void FadeOut_Enter()
        {
            Game.Instance.screenFader.FadeOut();
        }

        void FadeOut_Tick()
        {
            if(Game.Instance.screenFader.IsBlack())
                currentState = SkipTimeStates.Wait;
        }

        void Wait_Enter()
        {
            //This box needs to be "permanently" on
            Globals.SetDailyFlag(attachedEvent.name);
            Globals.SetActive(attachedEvent.name);
            Globals.Rewards(attachedEvent.rewards);

            start = Time.time;
            // Text display time is never shorter than 3 seconds.
            waitTime = Mathf.Max(3, Game.TextVisibleTime(text.Length)); //Wait at least 3 seconds
            Game.Instance.guiHelpers.ShowTopText(text);

            // Listeners run while the screen is black, before the clock moves.
            if(FadeOutComplete != null)
                FadeOutComplete();
        }

        void Wait_Tick()
        {
            if(Time.time >= start + waitTime)
                currentState = SkipTimeStates.FadeIn;
        }

        void FadeIn_Enter()
        {
            Game.Instance.guiHelpers.HideTopText();

            int gameTime = Game.CurrentGameTime();
            // HHMM addition is normalised by CorrectMilitaryTime and then capped at 1755, so the
            // skip never passes that time.
            gameTime = Mathf.Min(Game.CorrectMilitaryTime(gameTime + time), 1755);
            Game.Instance.SkipToTime(Game.MilitaryTimeToSeconds(gameTime, 800));

            Game.Instance.screenFader.FadeIn();
        }

        void FadeIn_Tick()
        {
            if(Game.Instance.screenFader.IsClear())
                currentState = SkipTimeStates.None;
        }

        /// <summary>
        /// Penalties and the "done" set are applied when the fade-in ends, and then the object is
        /// destroyed.
        /// </summary>
        void FadeIn_Exit()
        {
            Globals.ClearActive(attachedEvent.name);
            Globals.Penalties(attachedEvent.penalties);
            Globals.Penalties(attachedEvent.done);
            IsActive = false;
            Destroy(gameObject);
        }
#endregion
}
