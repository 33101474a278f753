// The game scene: the street of a day. Its managers (level, story, people, crowd, traffic, parking,
// interiors, props, garbage, puddles, mini-games, intercom, off-screen markers), the walk area, the
// spawn points and parking slots, the pools only the street spawns from (People, Markers,
// StoryItems, StoryFX, Timers, Traffic) and the prefabs the code loads by path. Art is blank.
//
// The street runs from x -960 to 960: the pavement (the walk area) from y -45 to 75 with the shop
// doors at its top, the parking slots at y -70, the traffic lane at y -100 and the middle of the
// street, where the police car and the dump truck stop, at y -130.
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using PathologicalGames;
using SWS;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class GameScene
{
    const float SlotY = -70f, LaneY = -100f, MiddleY = -130f, DoorY = 70f;

    // The people's models (the MODELs of ActorsDB) and the cars' (of the parking data).
    static readonly string[] PersonModels = { "m_generic", "f_generic", "m_police", "m_worker", "m_punk", "m_suit" };
    public static readonly string[] CarModels = { "sedan", "van" };

    // The shop doors (RandomSpawn points, as SpawnsDB and InteriorsDB name them).
    static readonly (string name, float x)[] Doors = { ("diner", -300f), ("pizza", 250f), ("laundry", 600f) };

    public static void Register()
    {
        SceneManager.RegisterScene("game", Build);
        RegisterPrefabs();
    }

    // Prefabs the code instantiates from Resources by path.
    static void RegisterPrefabs()
    {
        var sight = Make.Root("CrossSight");
        var crossSight = sight.AddComponent<CrossSight>();
        sight.AddComponent<SpriteRenderer>();
        crossSight.pointer = Make.Child("Pointer", sight.transform, true, false).transform;
        crossSight.pointer.gameObject.AddComponent<SpriteRenderer>();
        Resources.RegisterPrefab("CrossSight", sight);

        var cuffs = Make.Root("HandcuffsIcon");
        var icon = cuffs.AddComponent<HandcuffsIcon>();
        icon.red = Make.Child("Red", cuffs.transform, false, false);
        icon.red.AddComponent<SpriteRenderer>();
        icon.green = Make.Child("Green", cuffs.transform, false, false);
        icon.green.AddComponent<SpriteRenderer>();
        Resources.RegisterPrefab("Gameplay/HandcuffsIcon", cuffs);

        Resources.RegisterPrefab("Gameplay/WantedIconGreen", Make.Root("WantedIconGreen", typeof(SpriteRenderer)));
        Resources.RegisterPrefab("Gameplay/WantedIconRed", Make.Root("WantedIconRed", typeof(SpriteRenderer)));
        RegisterCutscenes();
    }

    // The cut scenes that "cutscene:" rewards name (CutsceneManager plays the clip of the prefab's
    // VideoPlayer): day 2's flashback.
    static void RegisterCutscenes()
    {
        var flashback = Make.Root("flashback", typeof(UnityEngine.Video.VideoPlayer));
        flashback.GetComponent<UnityEngine.Video.VideoPlayer>().clip = new UnityEngine.Video.VideoClip("flashback", 5.0);
        Resources.RegisterPrefab("Cutscenes/flashback", flashback);
    }

    static void Build()
    {
        BuildPools();
        AddWriter();

        // Prefabs that the managers copy with Instantiate sit, active, under this inactive holder,
        // so that they never wake and their copies do.
        var prefabs = Make.Root("Prefabs");

        var walkmesh = Make.Root("Walkmesh");
        var area = walkmesh.AddComponent<PolyNav2D>();
        area.center = new Vector2(0f, 15f);
        area.size = new Vector2(1920f, 120f);

        var start = Make.Root("StartPoint");
        start.tag = "StartPoint";

        var spawns = BuildSpawnPoints();
        var people = Make.Root("People", typeof(People));

        var traffic = BuildTraffic();
        var trafficManager = traffic.GetComponent<TrafficManager>();

        var crowd = Make.Root("Crowd");
        var generator = crowd.AddComponent<CrowdGenerator>();
        generator.walkmesh = area;
        generator.left = spawns.transform.Find("left_3");
        generator.right = spawns.transform.Find("right_3");
        generator.maxPeople = 12;

        // The radio's voice: a story NPC without a body, switched on by each radio event, and not
        // to be clicked.
        var radio = Make.Root("RadioNPC");
        var radioNPC = radio.AddComponent<StoryNPC>();
        radioNPC.enabled = false;
        radio.GetComponent<BoxCollider2D>().enabled = false;

        var story = Make.Root("Story");
        story.AddComponent<Story>();
        var storyManager = story.AddComponent<StoryManager>();
        storyManager.people = people.GetComponent<People>();
        storyManager.spawnPool = spawns.GetComponent<SpawnPointsPool>();
        storyManager.radioNPC = radioNPC;

        var level = Make.Root("Level", typeof(GameLevelController));
        var interiors = BuildInteriors();
        var props = Make.Root("Props", typeof(PropMaster));
        BuildProps(props.transform);
        var garbage = BuildGarbage(trafficManager.dumpTruck, prefabs.transform);

        var puddles = Make.Root("Puddles");
        var puddle = Make.Child<Puddle>("Puddle", prefabs.transform);
        puddle.sRenderer = puddle.gameObject.AddComponent<SpriteRenderer>();
        puddles.AddComponent<PuddleManager>().prefab = puddle;

        var miniGames = Make.Root("MiniGames", typeof(Canvas));
        var manager = miniGames.AddComponent<MiniGamesManager>();
        manager.container = miniGames.transform;
        manager.miniGames = new MiniGame[] { BuildTrunk(prefabs.transform) };

        var intercom = Make.Root("Intercom", typeof(Intercom));
        var markers = Make.Root("OffscreenMarkers", typeof(OffscreenMarkers));
        // The stats' changes float up over the player.
        var emitter = Make.Root("TextEmitter", typeof(TextEmitter));

        var storyPieces = BuildStoryPieces();

        // Spawn points and traffic before those who look them up in Awake (interiors, story).
        Make.Activate(false, walkmesh, start, spawns, people, traffic, crowd, radio, story, level,
            interiors, props, garbage, puddles, miniGames, intercom, markers, emitter, storyPieces);
        BuildEffects(trafficManager, interiors, start.transform);
    }

    #region Effects

    // What the street shows besides its people: the shadows over the day (five looks, from morning
    // to evening), the sky that follows the camera, the skew and size of the people's shadows, the
    // shadow occluders (the house that may burn; an interior while it is shown), the slots' timer
    // and cooldown labels (their canvas hidden) and the label that flies over the start point.
    static void BuildEffects(TrafficManager traffic, GameObject interiors, Transform start)
    {
        var shadows = Make.Root("Shadows");
        var controller = shadows.AddComponent<ShadowsController>();
        controller.shadows = new SpriteRenderer[5];
        for (int i = 0; i < 5; i++)
            controller.shadows[i] = Make.Child("Shadow" + i, shadows.transform, true, false).AddComponent<SpriteRenderer>();

        var sky = Make.Root("Sky", typeof(SpriteRenderer), typeof(SkyTracker));
        sky.transform.position = new Vector3(0f, 200f, 0f);
        var people = Make.Root("PeopleShadows");
        people.AddComponent<PeopleShadowController>().shadow = Game.Instance.gameCamera.GetComponent<ShadowEffect>();

        foreach (var interior in interiors.GetComponentsInChildren<InteriorNPC>(true))
            if (interior.interiorObject != null) interior.interiorObject.gameObject.AddComponent<ShadowsExcluder>();
        foreach (var building in interiors.GetComponent<InteriorsManager>().fireBuildings)
            building.gameObject.AddComponent<AutoOccluder>();

        var info = Make.Root("SlotsInfo", typeof(Canvas));
        info.AddComponent<InfoCanvas>().infoCanvas = info.GetComponent<Canvas>();
        foreach (var slot in traffic.slots)
        {
            var label = Make.Child<SlotInfo>("SlotInfo", info.transform);
            label.slot = slot;
            label.text = Make.LegacyText("Text", label.transform);
        }

        var flying = Make.Root("FlyingText", typeof(Canvas));
        flying.transform.position = start.position;
        var text = flying.AddComponent<FlyingText>();
        text.canvas = flying.GetComponent<Canvas>();
        text.panel = Make.Child<Image>("Panel", flying.transform);
        text.text = Make.Text("Text", text.panel.transform);
        Make.Activate(false, shadows, sky, people, info, flying);
    }

    #endregion

    #region Pools

    static void BuildPools()
    {
        var people = PoolManager.Pools.Create("People");
        foreach (string model in PersonModels) people.AddPrefab(Person(model));
        // The story NPCs' model (any person can be a story actor).
        people.AddPrefab(Person("f_story"));

        var markers = PoolManager.Pools.Create("Markers");
        markers.AddPrefab(Marker("marker_npc", false));
        markers.AddPrefab(Marker("marker_story", true));
        markers.AddPrefab(Make.Root("offscreen_left", typeof(SpriteRenderer)));
        markers.AddPrefab(Make.Root("offscreen_right", typeof(SpriteRenderer)));

        PoolManager.Pools.Create("StoryItems").AddPrefab(StoryItem("wallet"));
        PoolManager.Pools.Create("StoryFX");

        var timers = PoolManager.Pools.Create("Timers");
        var timer = new GameObject("StoryTimer", typeof(RectTransform));
        Make.Text("Text", timer.transform);
        timers.AddPrefab(timer);

        var cars = PoolManager.Pools.Create(TrafficManager.POOL);
        foreach (string model in CarModels) cars.AddPrefab(TrafficCarPrefab(model));
    }

    // A person of the street: a passer-by, a spectator, a driver, a policeman, a tow truck driver
    // or a thief (these add their own component), with the feet that panic looks for.
    static GameObject Person(string model)
    {
        var person = Make.Root(model, typeof(SpriteRenderer), typeof(Animator), typeof(MoveVector), typeof(AutoAnimate),
            typeof(PolyNavAgent), typeof(Actor), typeof(PassingNPC), typeof(SpectatorNPC), typeof(BoxCollider2D),
            typeof(BehaviorTree), typeof(Autosort));
        person.layer = LayerMask.NameToLayer("People");
        person.GetComponent<BoxCollider2D>().size = new Vector2(12f, 30f);
        // A gunman's animations are named after his controller (ArmedNPC).
        person.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = model };
        // Its StoryNPC, which the story manager switches on when a story actor uses the person.
        person.AddComponent<StoryNPC>().enabled = false;
        var feet = Make.Child("Feet", person.transform, true, false);
        feet.AddComponent<BoxCollider2D>().size = new Vector2(12f, 4f);
        return person;
    }

    // The writer of day 2's story: a story NPC's person who pours petrol and burns on his flags.
    static void AddWriter()
    {
        var writer = Person("m_writer");
        writer.AddComponent<WriterNPC>();
        PoolManager.Pools["People"].AddPrefab(writer);
    }

    static GameObject Marker(string name, bool story)
    {
        var marker = Make.Root(name, typeof(SpriteRenderer));
        marker.AddComponent<NPCMarker>().storyMarker = story;
        return marker;
    }

    #endregion

    #region Spawn points

    // Points tagged Spawn (the street's edges left_1..5 and right_1..5) and the shop doors tagged
    // RandomSpawn under RandomSpawns, where the interiors find theirs.
    static GameObject BuildSpawnPoints()
    {
        var root = Make.Root("SpawnPoints");
        root.AddComponent<SpawnPointsPool>().SpectatorsForbiddenSpawns = new List<GameObject>();
        for (int i = 1; i <= 5; i++)
        {
            Point("left_" + i, root.transform, new Vector2(-950f, -40f + i * 20f), "Spawn");
            Point("right_" + i, root.transform, new Vector2(950f, -40f + i * 20f), "Spawn");
        }
        var doors = Make.Child("RandomSpawns", root.transform, true, false);
        foreach (var door in Doors) Point(door.name, doors.transform, new Vector2(door.x, DoorY), "RandomSpawn");
        StoryPoints(root.transform);
        return root;
    }

    static GameObject Point(string name, Transform parent, Vector2 position, string tag = "Untagged")
    {
        var point = Make.Child(name, parent, true, false);
        point.tag = tag;
        point.transform.position = position;
        return point;
    }

    #endregion

    #region Traffic

    // The traffic manager with the parking slots and the vehicles that come for the player: the tow
    // truck, the police car and the dump truck (inactive until called) and the partner's squad car.
    static GameObject BuildTraffic()
    {
        var root = Make.Root("Traffic");
        var traffic = root.AddComponent<TrafficManager>();
        root.AddComponent<CarManager>();
        root.AddComponent<ParkingSlotManager>();

        traffic.laneStart = Point("LaneStart", root.transform, new Vector2(-1100f, LaneY)).transform;
        traffic.laneEnd = Point("LaneEnd", root.transform, new Vector2(1100f, LaneY)).transform;
        foreach (float x in new[] { -400f, 0f, 400f })
            traffic.middleSlots.Add(Point("MiddleSlot", root.transform, new Vector2(x, MiddleY)));
        traffic.carModels.AddRange(CarModels);
        // The dispute talks of the cars that come to park (day 000's conversations).
        traffic.disputeValid.Add("c_dispute_valid");
        traffic.disputeInvalid.Add("c_dispute_invalid");

        string[] streets = { "12 Main St", "14 Main St", "20 Main St", "26 Main St", "30 Main St", "34 Main St" };
        for (int i = 0; i < 6; i++)
        {
            var go = Point("Slot" + (i + 1), root.transform, new Vector2(-650f + i * 260f, SlotY), "ParkingSlot");
            go.AddComponent<BoxCollider2D>().size = new Vector2(80f, 30f);
            var slot = go.AddComponent<ParkingSlot>();
            slot.number = i + 1;
            slot.address = streets[i];
            slot.hasParkingMeter = i < 4;
            if (slot.hasParkingMeter)
            {
                var meter = Make.Child("Meter", go.transform, true, false);
                meter.transform.localPosition = new Vector3(45f, 30f, 0f);
                meter.AddComponent<Animator>();
                meter.AddComponent<ParkingMeter>().slot = slot;
            }
            traffic.slots.Add(slot);
        }

        var tow = Vehicle("TowTruck", root.transform, false);
        var towCar = traffic.towCar = tow.AddComponent<TowCar>();
        towCar.enterPoint = traffic.laneStart;
        towCar.leavePoint = traffic.laneEnd;
        towCar.stopOffset = new Vector3(60f, LaneY - SlotY, 0f);
        // The driver gets out beside the truck and walks to the car behind it.
        tow.GetComponent<Car>().towPath = Path("Tow", tow.transform, new Vector2(-20f, 0f), new Vector2(-60f, 30f));

        var police = Vehicle("PoliceCar", root.transform, false);
        var policeCar = traffic.policeCar = police.AddComponent<PoliceCar>();
        policeCar.enterPoint = traffic.laneStart;
        policeCar.leavePoint = traffic.laneEnd;
        // The policeman walks from the car to the pavement; the arrestee and he walk back.
        var car = police.GetComponent<Car>();
        car.arrestApproachPath = Path("ArrestApproach", police.transform, new Vector2(0f, 10f), new Vector2(0f, 90f));
        car.arrestPrisonerPath = Path("ArrestPrisoner", police.transform, new Vector2(15f, 90f), new Vector2(15f, 10f));
        car.arrestReturnPath = Path("ArrestReturn", police.transform, new Vector2(0f, 90f), new Vector2(0f, 10f));

        var dump = Vehicle("DumpTruck", root.transform, false);
        var dumpTruck = traffic.dumpTruck = dump.AddComponent<DumpTruck>();
        dumpTruck.enterPoint = traffic.laneStart;
        dumpTruck.leavePoint = traffic.laneEnd;

        var squad = Vehicle("SquadCar", root.transform, true);
        squad.transform.position = new Vector3(800f, MiddleY, 0f);
        traffic.squadCar = squad.AddComponent<TrafficCar>();
        return root;
    }

    // A vehicle of the street's own (not from the pool): a body and its Car.
    static GameObject Vehicle(string name, Transform parent, bool active)
    {
        var go = Make.Child(name, parent, active, false);
        Make.Child("body", go.transform, true, false).AddComponent<SpriteRenderer>();
        go.AddComponent<Car>();
        return go;
    }

    // A car of the Traffic pool: its body, outline, door and ticket, and under "Waypoints" the
    // paths of the driver, the passengers and the player's jobs at it, from the pavement (40 above
    // the car) to the car.
    static GameObject TrafficCarPrefab(string model)
    {
        var go = Make.Root(model);
        Make.Child("body", go.transform, true, false).AddComponent<SpriteRenderer>();
        Make.Child("outline", go.transform, false, false).AddComponent<SpriteRenderer>();
        Make.Child("door", go.transform, false, false).AddComponent<SpriteRenderer>();
        var car = go.AddComponent<Car>();
        go.AddComponent<TrafficCar>();
        go.AddComponent<RandomCarPaint>().colors = new[] { Color.red, Color.blue, Color.white, Color.gray };
        // Half the red cars passing by honk their horn near the player.
        go.AddComponent<GeneralLeeHorn>().chance = 50;
        car.ticket = Make.Child("ticket", go.transform, false, false);

        var w = Make.Child("Waypoints", go.transform, true, false).transform;
        car.driverPath = Path("Driver", w, new Vector2(-25f, 40f), new Vector2(-25f, 8f));
        // The robbers' paths run the other way, from the car to the pavement.
        car.robberyDriver = Path("RobberyDriver", w, new Vector2(-25f, 8f), new Vector2(-25f, 40f));
        car.robberyPassenger = Path("RobberyPassenger", w, new Vector2(20f, 8f), new Vector2(20f, 40f));
        car.tiresPath = Path("Tires", w, new Vector2(0f, 40f), new Vector2(30f, 8f), new Vector2(30f, -25f),
            new Vector2(-30f, -25f), new Vector2(-30f, 8f));
        car.lightsPath = Path("Lights", w, new Vector2(0f, 40f), new Vector2(48f, 0f), new Vector2(-48f, 0f));
        // The plates, the trunk and the windscreen are reached from the same place, as are the
        // car's side for the tow and the arrest.
        car.platesPath = car.searchPath = car.ticketPath = Path("Work", w, new Vector2(0f, 40f), new Vector2(10f, 8f));
        car.towPath = car.arrestApproachPath = car.arrestPrisonerPath = car.arrestReturnPath =
            Path("Side", w, new Vector2(20f, 40f), new Vector2(20f, 8f));
        car.passengerSpawns = new[] { Point("Passenger1", go.transform, new Vector2(20f, 8f)), Point("Passenger2", go.transform, new Vector2(-20f, -20f)) };
        return go;
    }

    // A waypoint path; the points are relative to the parent.
    static PathManager Path(string name, Transform parent, params Vector2[] points)
    {
        var path = Make.Child(name, parent, true, false).AddComponent<PathManager>();
        path.waypoints = new Transform[points.Length];
        for (int i = 0; i < points.Length; i++)
        {
            var point = Make.Child("Waypoint " + i, path.transform, true, false).transform;
            point.localPosition = points[i];
            path.waypoints[i] = point;
        }
        return path;
    }

    #endregion

    #region Buildings

    // One InteriorNPC per InteriorsDB row, named alike, at its door: clickable when the day opens
    // it, with the inside (player, middle and actor seats) shown on entering.
    static GameObject BuildInteriors()
    {
        var root = Make.Root("Interiors");
        root.AddComponent<InteriorsManager>().fireBuildings = new List<FireBuilding> { FireBuilding() };
        var diner = Interior("diner", -300f, root.transform);
        // Two patrons at the counter, each seen half the time unless the diner is closed to them.
        var patrons = Make.Child("Patrons", diner.interiorObject, true, false);
        diner.patrons = patrons.AddComponent<Patrons>();
        for (int i = 1; i <= 2; i++) Make.Child("patron" + i, patrons.transform, false, false).AddComponent<SpriteRenderer>();

        // The flats, whose intercom (InteriorsDB) rings the tenants before the inside opens; at
        // its window above, an onlooker shows now and then, snapped to whole units.
        var window = Make.Child("Window", Interior("flats", 0f, root.transform).transform, true, false);
        window.transform.localPosition = new Vector3(0f, 50f, 0f);
        window.AddComponent<SpriteRenderer>();
        window.AddComponent<Onlooker>().frequency = 3;
        window.AddComponent<AutoSnap>();
        return root;
    }

    static InteriorNPC Interior(string name, float x, Transform interiors)
    {
        var door = Make.Child(name, interiors, true, false);
        door.transform.position = new Vector3(x, DoorY + 10f, 0f);
        door.AddComponent<BoxCollider2D>().size = new Vector2(30f, 40f);
        var interior = door.AddComponent<InteriorNPC>();
        var inside = Make.Child("Inside", door.transform, false, false).transform;
        interior.interiorObject = inside;
        float seatX = -40f;
        foreach (string seat in new[] { "player", "middle", "actor" })
        {
            Make.Child(seat, inside, true, false).transform.localPosition = new Vector3(seatX, -20f, 0f);
            seatX += 40f;
        }
        return interior;
    }

    // The props under Props, named as their PropsDB rows: the road works' barrier that the story
    // shows and hides (woken hidden by PropMaster), the notice board that the player reads, and
    // the poster that is up from day 2.
    static void BuildProps(Transform props)
    {
        var barrier = Make.Child("barrier", props, false, false);
        barrier.transform.position = new Vector3(300f, -20f, 0f);
        barrier.AddComponent<SpriteRenderer>();
        barrier.AddComponent<StoryProp>();

        var board = Make.Child("noticeboard", props, true, false);
        board.transform.position = new Vector3(-150f, 65f, 0f);
        board.AddComponent<SpriteRenderer>();
        board.AddComponent<BoxCollider2D>().size = new Vector2(20f, 20f);
        board.AddComponent<InteractiveProp>().conversationPrefix = "prop_noticeboard";

        var poster = Make.Child("poster", props, true, false);
        poster.transform.position = new Vector3(150f, DoorY + 20f, 0f);
        poster.AddComponent<SpriteRenderer>();
        poster.AddComponent<ConditionalProp>().enableCondition = "day>=2";
    }

    // The laundry's house, which a fire event may set alight: three windows above the door, each
    // with its flames, sparks, smoke and burnt look (drawn on the "Fire" sorting layer). Not under
    // Interiors, whose children are all doors.
    static FireBuilding FireBuilding()
    {
        var building = Make.Root("LaundryBuilding").AddComponent<FireBuilding>();
        building.windows = new List<FireWindow>();
        for (int i = 0; i < 3; i++)
        {
            var go = Make.Child("Window" + (i + 1), building.transform, true, false);
            go.transform.position = new Vector3(560f + i * 40f, DoorY + 60f, 0f);
            var window = go.AddComponent<FireWindow>();
            window.fireBuilding = building;
            window.PSRoot = go.AddComponent<ParticleSystem>();
            window.PSSparks = Make.Child("Sparks", go.transform, true, false).AddComponent<ParticleSystem>();
            window.PSTopFire = Make.Child("TopFire", go.transform, true, false).AddComponent<ParticleSystem>();
            window.PSSmoke = Make.Child("Smoke", go.transform, true, false).AddComponent<ParticleSystem>();
            window.PSBottomFire = Make.Child("BottomFire", go.transform, true, false).AddComponent<ParticleSystem>();
            foreach (var ps in new[] { window.PSSparks, window.PSTopFire, window.PSSmoke, window.PSBottomFire })
                ps.gameObject.AddComponent<ParticleSystemRenderer>();
            window.burntWindow = Make.Child("Burnt", go.transform, true, false).AddComponent<SpriteRenderer>();
            building.windows.Add(window);
        }
        building.gameObject.SetActive(true);
        return building;
    }

    // Two bins of three bags each; the truck comes for them when one is full.
    static GameObject BuildGarbage(DumpTruck truck, Transform prefabs)
    {
        var root = Make.Root("Garbage");
        var garbage = root.AddComponent<GarbageManager>();
        garbage.truck = truck;
        garbage.arriveTimes = new List<int>();
        garbage.streetGarbageContainer = Make.Child("StreetGarbage", root.transform, true, false);
        garbage.garbage = Make.Child("Litter", prefabs, true, false).AddComponent<Garbage>();
        garbage.garbage.gameObject.AddComponent<Animator>();
        garbage.containers = new List<GarbageContainer>();
        foreach (float x in new[] { -500f, 450f })
        {
            var bin = Point("Bin", root.transform, new Vector2(x, DoorY));
            var container = bin.AddComponent<GarbageContainer>();
            container.pickupNode = Point("Pickup", bin.transform, new Vector2(x, DoorY - 20f));
            for (int i = 0; i < 3; i++) Point("garbageBag", bin.transform, new Vector2(x - 10f + i * 10f, DoorY)).AddComponent<SpriteRenderer>();
            garbage.containers.Add(container);
        }
        return root;
    }

    // The trunk search: four things in the trunk, the contraband and the legal item under one.
    static MGTrunk BuildTrunk(Transform prefabs)
    {
        var trunk = Make.Child<MGTrunk>("MGTrunk", prefabs);
        trunk.items = new Button[4];
        for (int i = 0; i < 4; i++) trunk.items[i] = Make.Button("Item" + (i + 1), trunk.transform, "Item " + (i + 1), null);
        trunk.contraband = Make.Child("Contraband", trunk.transform, false);
        Make.Text("Text", trunk.contraband.transform, "Contraband!");
        trunk.legalItem = Make.Child("LegalItem", trunk.transform, false);
        Make.Text("Text", trunk.legalItem.transform, "Nothing illegal.");
        return trunk;
    }

    #endregion

    #region Story pieces

    // The points the story events look up by tag: the walls a tagger paints (each with its hidden
    // painting), the preacher's corner, the place an attraction draws people to and the place a
    // story item lies.
    static void StoryPoints(Transform root)
    {
        foreach (var wall in new[] { ("diner_graffiti", -360f), ("wall_east", 420f) })
            Point("Painting", Point(wall.Item1, root, new Vector2(wall.Item2, DoorY), "GraffitiSpawn").transform, new Vector2(wall.Item2, DoorY))
                .AddComponent<SpriteRenderer>().enabled = false;
        Point("corner_west", root, new Vector2(-600f, 40f), "PreacherSpawn");
        Point("square", root, new Vector2(-100f, 30f), "AttractionSpawn");
        Point("bench", root, new Vector2(-450f, 0f), "StoryItemSpawn");
    }

    // A thing a find event leaves on the street for the player to pick up.
    static GameObject StoryItem(string name)
    {
        var item = Make.Root(name, typeof(SpriteRenderer), typeof(BoxCollider2D));
        item.GetComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(8, 8) { name = name }, new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f), 1f);
        item.GetComponent<BoxCollider2D>().size = new Vector2(10f, 10f);
        item.AddComponent<StoryItem>();
        return item;
    }

    // The partner's voice in the squad car, a story NPC without a body that car events switch on,
    // beside the car; and the alley's mouth, a zone that trigger events wait for the player in.
    static GameObject BuildStoryPieces()
    {
        var root = Make.Root("StoryPieces");
        var car = Point("CarTalk", root.transform, new Vector2(780f, -40f), "CarTalk");
        car.AddComponent<StoryNPC>().enabled = false;
        car.GetComponent<BoxCollider2D>().enabled = false;
        var alley = Point("alley", root.transform, new Vector2(760f, 60f));
        var zone = alley.AddComponent<BoxCollider2D>();
        zone.size = new Vector2(40f, 30f);
        zone.isTrigger = true;
        return root;
    }

    #endregion
}
