// The start scene: the objects the game keeps for the whole run, wired as its code reads them and
// kept with DontDestroyOnLoad. Built once, before the first frame; the game then goes on by itself
// (Initialization, splash, menu).
using BehaviorDesigner.Runtime;
using Com.LuisPedroFonseca.ProCamera2D;
using SWS;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Builds the roots the game keeps for the whole run: settings, the Game object with its managers,
/// the camera, the overlay, the letterbox bars, the in-game menus, the street HUD, the briefing
/// notebook, the player and a go-to marker. Every root is made inactive through Make or by hand,
/// and fields are wired between them freely while nothing is awake. All roots are then woken in one
/// Activate call with keep set, and the shared pools are built last. The player is built before the
/// HUD because BuildHud hooks belt and menu buttons to the player's methods. BuildHud then calls
/// BuildPlayerHud, which calls BuildCloseUps, to fill the player's HUD fields.
/// </summary>
static class StartScene
{
    /// <summary>
    /// Nothing here checks for an earlier run, so a second call would make a second full set of
    /// kept roots.
    /// </summary>
    public static void Build()
    {
        // GameSettings gets a root of its own so that Activate can wake it first, ahead of every
        // other root.
        var settings = Make.Root("GameSettings", typeof(GameSettings));

        // Game's fields are filled from components on this same object here, and further down from
        // the camera, the overlay, the HUD and the player, all before any of them wakes.
        var main = Make.Root("Game");
        var game = main.AddComponent<Game>();
        main.AddComponent<VideoPlayer>();
        game.sceneManager = main.AddComponent<GameScenesManager>();
        main.AddComponent<Strings>();
        main.AddComponent<GlobalInput>();
        main.AddComponent<HardwareFX>();
        game.trees = main.AddComponent<ExBTrees>();
        game.conversations = main.AddComponent<Conversations>();
        // The sign-in service (a stand-in that never runs) and the achievements that the counters
        // and flags make ready.
        main.AddComponent<SteamManager>();
        main.AddComponent<BCAchievements>();

        // Tagged MainCamera so that Camera.main finds it. At z = -1000 it sits in front of objects
        // at z = 0, and because it is orthographic that distance does not change their size.
        var cam = Make.Root("Main Camera");
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0f, 0f, -1000f);
        cam.AddComponent<Camera>().orthographic = true;
        // Each AddComponent call adds a separate ColorCorrectionRampLerp, so the controller gets
        // four distinct instances in correction1 to correction4.
        var correction = cam.AddComponent<ColorCorrectionController>();
        correction.correction1 = cam.AddComponent<ColorCorrectionRampLerp>();
        correction.correction2 = cam.AddComponent<ColorCorrectionRampLerp>();
        correction.correction3 = cam.AddComponent<ColorCorrectionRampLerp>();
        correction.correction4 = cam.AddComponent<ColorCorrectionRampLerp>();
        // ProCamera2D and its extensions all sit on the camera object, but the player becomes its
        // target only further down, once the player exists.
        var proCamera = cam.AddComponent<ProCamera2D>();
        cam.AddComponent<ProCamera2DForwardFocus>();
        cam.AddComponent<ProCamera2DCameraWindow>();
        cam.AddComponent<ProCamera2DNumericBoundaries>();
        cam.AddComponent<ProCamera2DShake>();
        game.gameCamera = cam.AddComponent<GameCamera>();
        // The borders are symmetric about x = 0 and 1920 units apart, running from -960 to 960.
        game.gameCamera.leftBorder = -960f;
        game.gameCamera.rightBorder = 960f;
        cam.AddComponent<ShadowEffect>();
        cam.AddComponent<GameCameraPost>();
        cam.AddComponent<CV_Camera>();

        // Fader, messages, cursor and the pause video, over everything.
        var overlay = Make.Root("Overlay", typeof(Canvas));
        // The fader and GUI helper components live on the overlay root, and their image and text
        // fields point at children of that same canvas.
        game.screenFader = overlay.AddComponent<ScreenFader>();
        game.screenFader.faderTexture = Make.Child<RawImage>("Fader", overlay.transform);
        game.guiHelpers = overlay.AddComponent<GUIHelpers>();
        game.guiHelpers.topText = Make.Text("TopText", overlay.transform);
        game.guiHelpers.messageText = Make.Text("MessageText", Make.Child("Message", overlay.transform).transform);
        overlay.AddComponent<CustomCursor>();
        // The pause video's image starts inactive, unlike the fader and the texts above it.
        game.playerImage = Make.Child<RawImage>("PauseVideo", overlay.transform, false);
        game.beatCatVideo = new VideoClip("pause", 10.0);

        // Every root built from here on starts inactive, so their fields can be cross-wired in any
        // order without a component waking early.
        var bars = BuildBars();
        var menus = BuildMenus();
        // The player must exist before BuildHud, whose buttons call the player's methods and which
        // fills the player's HUD fields.
        var player = BuildPlayer(game);
        var hud = BuildHud(game, player);
        var briefing = Make.Root("Briefing", typeof(Canvas));
        var briefingNotebook = briefing.AddComponent<BriefingNotebook>();
        // The briefing page starts hidden, and because title, contents and scrollbar are its
        // children, hiding the page hides them all.
        briefingNotebook.page = Make.Child("Page", briefing.transform, false);
        briefingNotebook.title = Make.Text("Title", briefingNotebook.page.transform);
        briefingNotebook.contents = Make.Child("Contents", briefingNotebook.page.transform).transform;
        briefingNotebook.scrollbar = Make.Child<Scrollbar>("Scrollbar", briefingNotebook.page.transform);

        // The player is added with 1 and 0 as ProCamera2D's horizontal and vertical influence, so
        // the camera follows the player sideways only.
        proCamera.AddCameraTarget(player.transform, 1f, 0f);
        // The marker is a root of its own, not a child of the player, so it does not move with the
        // player.
        var marker = Make.Root("GotoMarker");
        player.gotoMarker = marker.transform;

        // The order the code needs: settings before everything, Game before the GUI helpers, the
        // menus and the player.
        Make.Activate(true, settings, main, cam, overlay, bars, menus, hud, briefing, player.gameObject, marker);
        // Activate wakes and keeps the marker along with the others, and it is hidden again
        // straight away.
        marker.SetActive(false);

        // The game's scenes register their pools and prefabs here (with their builders).
        Pools.Build();
    }

    // The bars that frame the picture on a screen of another shape: across the top and the bottom
    // (as wide as the canvas) and down the sides (as high).
    static GameObject BuildBars()
    {
        // The root is made with its RectTransform and Canvas and deactivated at once, the same
        // state Make.Root leaves other roots in.
        var root = new GameObject("Bars", typeof(RectTransform), typeof(Canvas));
        root.SetActive(false);
        var canvas = (RectTransform)root.transform;
        // The size is read from Screen.width and Screen.height once, when Build runs, and every
        // bar gets this RectTransform as its canvasRectTransform.
        canvas.sizeDelta = new Vector2(Screen.width, Screen.height);
        // Top and bottom bars get Letterbox and the side bars get Pillarbox, and all four are
        // active children of this one canvas.
        foreach (string bar in new[] { "LetterboxTop", "LetterboxBottom" })
            Make.Child<Image>(bar, canvas).gameObject.AddComponent<Letterbox>().canvasRectTransform = canvas;
        foreach (string bar in new[] { "PillarboxLeft", "PillarboxRight" })
            Make.Child<Image>(bar, canvas).gameObject.AddComponent<Pillarbox>().canvasRectTransform = canvas;
        return root;
    }

    // The in-game menu with its windows: top menu, options, rewind time and the confirmation.
    static GameObject BuildMenus()
    {
        // Menus gets the blocker, the container and each window below, and the top menu's buttons
        // call Menus's handlers directly.
        var root = Make.Root("Menus", typeof(Canvas));
        var menus = root.AddComponent<Menus>();
        menus.blocker = Make.Child<Image>("Blocker", root.transform);
        var container = Make.Child("MenuContainer", root.transform);
        menus.menuContainer = container;
        var top = menus.topMenu = Make.Child("TopMenu", container.transform);
        Make.Button("Resume", top.transform, "Resume", menus.ContinueBtnHandler);
        Make.Button("Options", top.transform, "Options", menus.OptionsBtnHandler);
        Make.Button("RestartDay", top.transform, "Restart Day", menus.RestartDayBtnHandler);
        Make.Button("MainMenu", top.transform, "Main Menu", menus.BackToMainMenu);
        // Leaving the game is for the computer's version only.
        Make.Button("Exit", top.transform, "Exit", menus.ExitBtnHandler).gameObject.AddComponent<PlatformSpecific>().standalone = true;
        // The options window is a sibling of the top menu inside MenuContainer, as are the rewind
        // and confirmation windows built next.
        menus.optionsMenu = BuildOptions(container.transform, menus);

        // RewindTimeMenu sits on the RewindTime window. Its three day texts are children of
        // DayInfo, so DayInfo's CanvasGroup acts on all of them at once, while the arrows, Play
        // and Close buttons sit outside DayInfo.
        var rewind = menus.rewindTime = Make.Child("RewindTime", container.transform);
        var rewindMenu = menus.rewindTimeMenu = rewind.AddComponent<RewindTimeMenu>();
        rewindMenu.DayInfo = Make.Child("DayInfo", rewind.transform);
        rewindMenu.dayInfoCGroup = rewindMenu.DayInfo.AddComponent<CanvasGroup>();
        rewindMenu.DayCounterText = Make.Text("Day", rewindMenu.DayInfo.transform);
        rewindMenu.DayTitle = Make.Text("DayTitle", rewindMenu.DayInfo.transform);
        rewindMenu.DayStats = Make.Text("DayStats", rewindMenu.DayInfo.transform);
        rewindMenu.PrevDayBtn = Make.Button("PrevDay", rewind.transform, "<", rewindMenu.PrevDayBtnHandler);
        rewindMenu.NextDayBtn = Make.Button("NextDay", rewind.transform, ">", rewindMenu.NextDayBtnHandler);
        rewindMenu.PlayBtn = Make.Button("PlayDay", rewind.transform, "Play", rewindMenu.PlayBtnHandler);
        rewindMenu.ExitBtn = Make.Button("Close", rewind.transform, "Close", rewindMenu.ExitBtnHandler);

        var window = Make.Child("Confirmation", container.transform);
        var confirmation = menus.confirmationWindow = window.AddComponent<ConfirmationWindow>();
        confirmation.textfield = Make.Text("Question", window.transform);
        // Yes and No get no listener here, so anything they do has to be attached to them
        // elsewhere.
        confirmation.acceptBtn = Make.Button("Yes", window.transform, "Yes", null);
        confirmation.cancelBtn = Make.Button("No", window.transform, "No", null);

        // Pause and Play are children of the root rather than of MenuContainer, so hiding the
        // container would leave them in place.
        menus.pauseButton = Make.Button("Pause", root.transform, "Pause", menus.PauseButtonClicked);
        menus.playButton = Make.Button("Play", root.transform, "Play", menus.PlayButtonClicked);
        return root;
    }

    // OptionsMenu adds its own listeners.
    static GameObject BuildOptions(Transform parent, Menus menus)
    {
        var go = Make.Child("OptionsMenu", parent);
        var t = go.transform;
        // OptionsMenu gets a reference to the Menus built by the caller.
        var options = go.AddComponent<OptionsMenu>();
        options.menus = menus;
        options.volumeText = Make.Text("VolumeLabel", t);
        options.slider = Make.Child<Slider>("Volume", t);
        // The minimum stays at the slider's default of 0 and wholeNumbers is on, so a drag yields
        // 0, 1, up to 100 and never a fraction such as 37.5.
        options.slider.maxValue = 100f;
        options.slider.wholeNumbers = true;
        options.windowedText = Make.Text("WindowedLabel", t);
        options.windowedToggle = Make.Child<Toggle>("Windowed", t);
        options.resolutionDownBtn = Make.Button("ResolutionDown", t, "<", null);
        options.resolutionText = Make.Text("Resolution", t);
        options.resolutionUpBtn = Make.Button("ResolutionUp", t, ">", null);
        // The language controls sit in a group of their own so that one CanvasGroup covers the
        // label and both arrows.
        var language = Make.Child("LanguageGroup", t);
        options.languageCanvasGroup = language.AddComponent<CanvasGroup>();
        options.languageDownBtn = Make.Button("LanguageDown", language.transform, "<", null);
        options.languageText = Make.Text("Language", language.transform);
        options.languageUpBtn = Make.Button("LanguageUp", language.transform, ">", null);
        options.conversationDownBtn = Make.Button("SpeedDown", t, "<", null);
        options.conversationText = Make.Text("Speed", t);
        options.conversationUpBtn = Make.Button("SpeedUp", t, ">", null);
        options.applyBtn = Make.Button("Apply", t, "Apply", null);
        options.backBtn = Make.Button("Back", t, "Back", null);
        return go;
    }

    // The HUD of the street (Game.gameCanvases): clock, belt, notebook, intercom and the player's
    // menus. The camera's fixed mode hides it outside the game.
    static GameObject BuildHud(Game game, Player player)
    {
        // The HUD root carries GUIScaler beside its Canvas and is the only entry in
        // Game.gameCanvases.
        var hud = Make.Root("HUD", typeof(Canvas), typeof(GUIScaler));
        game.gameCanvases = new[] { hud };

        // The clock's digits are legacy Text, one component per digit, with hours and minutes each
        // split into a left and a right digit, plus a colon and AM and PM marks.
        var clock = Make.Child("Clock", hud.transform);
        var timer = clock.AddComponent<GameTimer>();
        timer.display = Make.Child("Display", clock.transform);
        var d = timer.display.transform;
        timer.hoursL = Make.LegacyText("HoursL", d);
        timer.hoursR = Make.LegacyText("HoursR", d);
        timer.colon = Make.LegacyText("Colon", d);
        timer.minutesL = Make.LegacyText("MinutesL", d);
        timer.minutesR = Make.LegacyText("MinutesR", d);
        timer.am = Make.LegacyText("AM", d);
        timer.pm = Make.LegacyText("PM", d);
        timer.zzzImage = Make.Child<Image>("Zzz", clock.transform, false);
        // An EventTrigger reports pointer down and pointer up separately, so GameTimer sees a
        // press and its release rather than a click. The ignored lambda parameter is the event
        // data.
        var trigger = clock.AddComponent<EventTrigger>();
        var down = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
        down.callback.AddListener(_ => timer.ButtonDown());
        var up = new EventTrigger.Entry { eventID = EventTriggerType.PointerUp };
        up.callback.AddListener(_ => timer.ButtonUp());
        trigger.triggers.Add(down);
        trigger.triggers.Add(up);

        var page = Make.Child("Notebook", hud.transform);
        var notebook = page.AddComponent<Notebook>();

        // The belt's tools; the watch is the clock.
        var beltObject = Make.Child("Belt", hud.transform);
        var belt = beltObject.AddComponent<Belt>();
        var b = beltObject.transform;
        belt.elements = new[]
        {
            BeltElement(Belt.BeltElement.Handcuffs, Make.Button("Handcuffs", b, "Handcuffs", player.Detain)),
            BeltElement(Belt.BeltElement.Notebook, Make.Button("NotebookButton", b, "Notebook", notebook.Open)),
            BeltElement(Belt.BeltElement.Watch, clock.AddComponent<Button>()),
        };
        // TicketBook is a plain child of the belt that holds the ticket button. That button is
        // stored on the player and is not one of belt.elements.
        belt.ticket = Make.Child("TicketBook", b);
        player.ticketButton = Make.Button("TicketBook", belt.ticket.transform, "Ticket", player.ActivateTicket);
        Make.Button("Revolver", b, "Revolver", player.GetRevolver);
        Make.Button("Tow", b, "Tow", player.TowBtnHandler);
        Make.Button("ReportCar", b, "Report Car", player.ReportCarBtnHandler);
        Make.Button("ReportPerson", b, "Report Person", player.ReportPersonBtnHandler);
        player.radioSpeakerBelt = (RectTransform)Make.Child("RadioSpeaker", b).transform;
        // These tools can't be used while the player is busy.
        foreach (string tool in new[] { "Revolver", "Tow", "ReportCar", "ReportPerson" })
        {
            // Transform.Find matches direct children by name, so these names must match the
            // buttons made above. A renamed button makes Find return null and the GetComponent
            // call throw.
            var button = b.Find(tool).GetComponent<Button>();
            button.gameObject.AddComponent<BusyCheck>().button = button;
        }

        notebook.title = Make.Text("Title", page.transform);
        // There is one tab for each name in Notebook.Tabs, in the order Enum.GetNames returns
        // them, and buttons, tabs and unseen marks all share that index.
        string[] tabs = System.Enum.GetNames(typeof(Notebook.Tabs));
        notebook.buttons = new Button[tabs.Length];
        notebook.tabs = new GameObject[tabs.Length];
        notebook.unseen = new GameObject[tabs.Length];
        for (int i = 0; i < tabs.Length; i++)
        {
            // This copy is needed because the lambda would otherwise capture the single loop
            // variable i. With three tabs, every button would then call Switch(3) once the loop
            // ended.
            int tab = i;
            notebook.buttons[i] = Make.Button("Tab" + tabs[i], page.transform, tabs[i], () => notebook.Switch(tab));
            // The Unseen mark is a hidden child of each tab button, and each tab's page is a
            // hidden child of the notebook page.
            notebook.unseen[i] = Make.Child("Unseen", notebook.buttons[i].transform, false);
            notebook.tabs[i] = Make.Child(tabs[i], page.transform, false);
        }
        // Indexing with (int)Notebook.Tabs.Stats assumes each enum value equals its position in
        // GetNames, which holds for the default values 0, 1, 2 and so on.
        var stats = notebook.tabs[(int)Notebook.Tabs.Stats].transform;
        notebook.statsText = Make.Text("Stats", stats);
        // The Stats tab holds eight sliders, then four standing texts and four faction labels, all
        // created directly under it.
        notebook.sliders = new Slider[8];
        // Each shows a standing's size, 0 to 100 (Notebook.DisplayStats).
        for (int i = 0; i < 8; i++) (notebook.sliders[i] = Make.Child<Slider>("Standing" + i, stats)).maxValue = 100f;
        notebook.standingsTexts = new TMPro.TextMeshProUGUI[4];
        notebook.factionAndValue = new TMPro.TextMeshProUGUI[4];
        for (int i = 0; i < 4; i++)
        {
            notebook.standingsTexts[i] = Make.Text("StandingText" + i, stats);
            notebook.factionAndValue[i] = Make.Text("Faction" + i, stats);
        }
        // The entry list sits on the notebook page itself, outside every tab, with the scrollbar
        // beside its contents.
        notebook.scrollPanel = Make.Child("Entries", page.transform);
        notebook.contents = Make.Child("Contents", notebook.scrollPanel.transform).transform;
        notebook.scrollbar = Make.Child<Scrollbar>("Scrollbar", notebook.scrollPanel.transform);
        Make.Button("CloseNotebook", page.transform, "Close", notebook.Close);

        var intercomPanel = Make.Child("Intercom", hud.transform, false);
        var intercom = game.intercomGUI = intercomPanel.AddComponent<IntercomGUI>();
        // The two arrays are filled in step, so buttons[i] and names[i] always belong to the same
        // bell, from Bell1 to Bell10.
        intercom.buttons = new Button[10];
        intercom.names = new TMPro.TextMeshProUGUI[10];
        for (int i = 0; i < 10; i++)
        {
            // With a null label, Make.Button adds no Label text, so the Name text below is the
            // only text under each bell. bell is declared inside the loop body, so each listener
            // hands its own button to Clicked.
            var bell = intercom.buttons[i] = Make.Button("Bell" + (i + 1), intercomPanel.transform, null, null);
            bell.onClick.AddListener(() => intercom.Clicked(bell));
            intercom.names[i] = Make.Text("Name", bell.transform);
        }
        Make.Button("CloseIntercom", intercomPanel.transform, "Close", intercom.Closed);
        intercom.blocker = Make.Child("Blocker", intercomPanel.transform, false);
        intercom.speaker = (RectTransform)Make.Child("Speaker", intercomPanel.transform).transform;
        intercom.player = (RectTransform)Make.Child("PlayerSpeaker", intercomPanel.transform).transform;
        // Built last, so the player's menus are the HUD's last children and Unity UI draws them
        // over the clock, belt, notebook and intercom.
        BuildPlayerHud(player, hud.transform);
        return hud;
    }

    // The player's body and avatar; the game's scenes place it.
    static Player BuildPlayer(Game game)
    {
        // The player root is not a UI object, and BehaviorTree and splineMove sit on it beside
        // Player.
        var root = Make.Root("Player");
        var player = game.PC = root.AddComponent<Player>();
        root.AddComponent<BehaviorTree>();
        // The player walks the paths at a car at his walking speed.
        root.AddComponent<splineMove>().speed = player.playerSpeed;
        // ui is false, so the avatar has a plain Transform, as a sprite in the world needs.
        var avatar = player.avatar = Make.Child("avatar", root.transform, true, false);
        // The texture is a blank 32 by 64 cut whole, with its pivot at bottom centre (0.5, 0) and
        // one pixel per unit. The sprite is therefore 32 by 64 world units and stands on the
        // avatar's position.
        avatar.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(32, 64), new Rect(0, 0, 32, 64), new Vector2(0.5f, 0f), 1f);
        avatar.AddComponent<Animator>();
        avatar.AddComponent<Actor>();
        avatar.AddComponent<ParkedSort>();
        avatar.AddComponent<Autosort>();
        // The stars over an arrestee: a blank sprite, kept (inactive) with the player.
        player.arrestCloudPrefab = Make.Child("ArrestCloud", root.transform, false, false);
        player.arrestCloudPrefab.AddComponent<SpriteRenderer>();
        return player;
    }

    /// <summary>
    /// Pairs a belt slot type with its button and a hidden Glow child made under that button.
    /// </summary>
    static Belt.Element BeltElement(Belt.BeltElement type, Button button)
    {
        return new Belt.Element { type = type, button = button, glow = Make.Child("Glow", button.transform, false) };
    }

    // The close-ups the checks at a parked car show (hidden until then): a plate for each car model,
    // on which the check writes the registration number; the tires, named by their state; and for
    // each car model its lights, front and rear, working or broken.
    static void BuildCloseUps(Player player, Transform hud)
    {
        // Makes one hidden child per name in GameScene.CarModels, named after that model, each
        // holding a Number text.
        player.registrationsParent = Make.Child("Registrations", hud).transform;
        foreach (string model in GameScene.CarModels)
            Make.Text("Number", Make.Child(model, player.registrationsParent, false).transform);
        var tires = Make.Child("Tires", hud).transform;
        // tiresRefs[0] is the okay close-up and tiresRefs[1] is the flat one.
        player.tiresRefs = new[] { TiresCloseUp("okay", "Tires: okay", tires), TiresCloseUp("flat", "Tires: flat", tires) };
        // CarLights itself is active, and only the four state children under each model's set
        // start hidden.
        player.carLights = Make.Child<CarLights>("CarLights", hud);
        foreach (string model in GameScene.CarModels)
        {
            var set = Make.Child(model, player.carLights.transform).transform;
            Make.Text("Text", Make.Child("frontGood", set, false).transform, "Front lights: working");
            Make.Text("Text", Make.Child("frontBad", set, false).transform, "Front lights: broken");
            Make.Text("Text", Make.Child("rearGood", set, false).transform, "Rear lights: working");
            Make.Text("Text", Make.Child("rearBad", set, false).transform, "Rear lights: broken");
        }
    }

    /// <summary>
    /// Makes a hidden child named after the tire state, gives it one Text and returns its
    /// transform.
    /// </summary>
    static Transform TiresCloseUp(string name, string text, Transform parent)
    {
        var tires = Make.Child(name, parent, false);
        Make.Text("Text", tires.transform, text);
        return tires.transform;
    }

    // The player's menus on the HUD: run meter, slot menu, ticket form and the pictures of checks.
    static void BuildPlayerHud(Player player, Transform hud)
    {
        // The run meter starts hidden, and its Fill image is a separate child kept in
        // runIndicatorFill.
        player.runIndicator = Make.Child<Slider>("RunIndicator", hud, false);
        player.runIndicatorFill = Make.Child<Image>("Fill", player.runIndicator.transform);
        BuildCloseUps(player, hud);
        player.interiorShadow = Make.Child("InteriorShadow", hud, false);
        player.interiorShadow.AddComponent<InteriorShadow>();
        player.meter = Make.Child("Meter", hud, false);
        // The meter's twelve faces, from expired to 90 minutes and more, with the minutes they show.
        var meterDisplay = player.meter.AddComponent<ParkingMeterDisplay>();
        meterDisplay.meterTransform = (RectTransform)player.meter.transform;
        // There are twelve labels, one per face, so values[i] always matches faces[i].
        string[] faces = { "EXPIRED", "1", "2", "3", "4-7", "8-12", "13-17", "18-22", "23-27", "28-44", "45-89", "90+" };
        meterDisplay.values = new GameObject[faces.Length];
        for (int i = 0; i < faces.Length; i++)
        {
            meterDisplay.values[i] = Make.Child("Face" + i, player.meter.transform, false);
            // Face 0 shows EXPIRED on its own, and every other face is prefixed, so i = 4 shows
            // Meter: 4-7 min.
            Make.Text("Minutes", meterDisplay.values[i].transform, i == 0 ? faces[i] : "Meter: " + faces[i] + " min");
        }
        Make.Button("CloseMeter", player.meter.transform, "Close", meterDisplay.Close);

        // ParkingSlotMenu sits on the slot menu; its first child is the panel placed at the slot.
        var slotMenu = player.slotMenu = Make.Child("SlotMenu", hud, false);
        var slots = slotMenu.AddComponent<ParkingSlotMenu>();
        var t = Make.Child("Panel", slotMenu.transform).transform;
        // meterButton stores the GameObject while the other slot fields store the Button. Each
        // button passes its choice to SetMenuSelection, the meter as a literal string and the rest
        // as ParkingSlotMenu constants.
        slots.meterButton = Make.Button("Meter", t, "Meter", () => player.SetMenuSelection("meter")).gameObject;
        slots.platesButton = Make.Button("Plates", t, "Plates", () => player.SetMenuSelection(ParkingSlotMenu.PLATES));
        slots.tiresButton = Make.Button("Tires", t, "Tires", () => player.SetMenuSelection(ParkingSlotMenu.TIRES));
        slots.lightsButton = Make.Button("Lights", t, "Lights", () => player.SetMenuSelection(ParkingSlotMenu.LIGHTS));
        slots.searchButton = Make.Button("Search", t, "Search", () => player.SetMenuSelection(ParkingSlotMenu.SEARCH));
        slots.ticketButton = Make.Button("Ticket", t, "Ticket", () => player.SetMenuSelection(ParkingSlotMenu.TICKET));
        // The search cooldown bar is an Image child of the search button.
        slots.searchBtnCooldownBar = Make.Child<Image>("SearchCooldown", slots.searchButton.transform);
        Make.Button("CloseSlotMenu", t, "Close", player.CloseSlotMenu);
        // Make.Button leaves each new button active, so the special ticket and skip buttons are
        // hidden right after they are made.
        player.ticketSpecialButton = Make.Button("SpecialTicket", hud, "Ticket", player.SpecialTicketButtonPressed);
        player.ticketSpecialButton.gameObject.SetActive(false);
        player.skipBtn = Make.Button("Skip", hud, "Skip", player.SkipCheckBtnHandler).gameObject;
        player.skipBtn.SetActive(false);

        // The ticket form is a hidden menu with the Ticket component on a child. The Issue and
        // Cancel buttons sit on the menu itself, beside that child.
        var ticketMenu = player.carTicketMenu = Make.Child("CarTicketMenu", hud, false);
        var ticket = player.ticket = Make.Child<Ticket>("Ticket", ticketMenu.transform);
        ticket.platesNo = Make.Text("Plates", ticket.transform);
        ticket.parking = Make.Child<Toggle>("Parking", ticket.transform);
        ticket.tires = Make.Child<Toggle>("TiresBox", ticket.transform);
        ticket.lights = Make.Child<Toggle>("LightsBox", ticket.transform);
        ticket.progressBar = Make.Child<Image>("TimeLeft", ticket.transform);
        Make.Button("IssueTicket", ticketMenu.transform, "Issue", player.IssueTicket);
        Make.Button("CancelTicket", ticketMenu.transform, "Cancel", player.CancelTicket);
    }
}
