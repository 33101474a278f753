/*
 * Drives the game from its start scene through the host's text commands (wait, tap, click, slide)
 * and reads host.ScreenText to check the splash, the main menu, options, credits and quitting.
 * StartAtMenu waits past the splash and the fade, so the clicks that follow reach the menu.
 * Settings applied in one test are checked again after a second Start, which shows they persist
 * across a restart.
 */
using UnityEngine;
using Xunit;

// The first screens, played as a player does: the host's start, its commands and its screen text.
public class StartTests : HostTest
{
    // The splash clips last 13 s, the menu's fade-in 1 s.
    void StartAtMenu()
    {
        Start();
        // Thirteen seconds of clips plus one of fade leaves the menu fully shown.
        Run("wait 14");
    }

    [Fact]
    public void SplashPlaysAClickSkipsAClipAndTheMenuFadesInWithoutSaves()
    {
        Start();
        Run("wait 1");
        Assert.StartsWith("scene splash", host.ScreenText());

        // A tap at the centre of a 1920 by 1080 screen skips one clip. After 1 plus 10.5 seconds
        // the menu is up but still fading in.
        Run("tap 960 540", "wait 10.5");
        Assert.StartsWith("scene menu", host.ScreenText());
        Assert.False(Game.Instance.screenFader.IsClear());

        Run("wait 1");
        Assert.True(Game.Instance.screenFader.IsClear());
        string screen = host.ScreenText();
        // With no saves, Continue and Load are both disabled.
        Assert.Contains("[Continue] \"Continue\" (can't be pressed)", screen);
        Assert.Contains("[Load] \"Load Game\" (can't be pressed)", screen);
        // Carriage returns are removed so the line ending matches on either newline style. The
        // newline straight after the label shows New Game carries no "(can't be pressed)".
        Assert.Contains("[NewGame] \"New Game\"\n", screen.Replace("\r", ""));
    }

    [Fact]
    public void OptionsApplyKeepsTheSettingsAcrossARestart()
    {
        StartAtMenu();
        Run("click Options", "slide Volume 40", "click LanguageUp", "click SpeedUp", "click ResolutionDown", "click Windowed", "click Apply");
        Assert.Equal(40f, AkSoundEngine.RTPCValues["MasterVolume"]);
        // One SpeedUp gives 150, which the options screen shows as "1.50x".
        Assert.Equal(150f, Conversations.conversationSpeedValue);
        // One ResolutionDown from the default 1920 by 1080 gives 1600 by 900.
        Assert.Equal((1600, 900, false), (Screen.width, Screen.height, Screen.fullScreen));

        Run("click Options");
        // LanguageUp switched the labels to Polish.
        Assert.Contains("\"Głośność\"", host.ScreenText());

        // A second Start followed by the menu wait plays the role of a restart.
        StartAtMenu();
        Run("click Options");
        string screen = host.ScreenText();
        Assert.Contains("\"Głośność\"", screen);
        Assert.Contains("\"Polski\"", screen);
        Assert.Contains("\"1.50x\"", screen);
        Assert.Contains("[Volume] 40", screen);
        Assert.Contains("\"1600 x 900\"", screen);
        Assert.Contains("[Windowed] on", screen);
    }

    // Settings without conversation speeds still open the whole options screen.
    [Fact]
    public void OptionsOpenWithoutConversationSpeeds()
    {
        StartAtMenu();
        GameSettings.ConversationSpeed = null;
        Run("click Options");
        Assert.Contains("\"Volume\"", host.ScreenText());
    }

    [Fact]
    public void OptionsBackWithChangesAsksAndRestoresTheOldValues()
    {
        StartAtMenu();
        Run("click Options", "slide Volume 70", "click ResolutionUp", "click Back");
        // Back with unapplied changes asks for confirmation instead of leaving.
        Assert.Contains("\"Are you sure?\"", host.ScreenText());

        Run("click Yes");
        // Yes discards the changes, so the volume returns to 100 and the resolution to 1920 by
        // 1080.
        Assert.Equal(100f, AkSoundEngine.RTPCValues["MasterVolume"]);
        Run("click Options");
        string screen = host.ScreenText();
        Assert.Contains("[Volume] 100", screen);
        Assert.Contains("\"1920 x 1080\"", screen);
        Assert.DoesNotContain("Are you sure?", screen);
    }

    [Fact]
    public void CreditsRollAndAClickGoesBackToTheMainMenu()
    {
        StartAtMenu();
        Run("click Credits", "wait 3");
        string screen = host.ScreenText();
        Assert.StartsWith("scene credits", screen);
        Assert.Contains("Thank you for playing!", screen);

        Run("tap 960 540", "wait 3");
        Assert.StartsWith("scene menu", host.ScreenText());
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        StartAtMenu();
        // Execute returns true while the program runs and false once it has quit.
        Assert.True(host.Execute("click Quit"));
        Assert.False(host.Execute("wait 3"));
        Assert.True(Application.isQuitting);
    }
}
