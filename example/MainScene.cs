// Does what Unity's editor and loader would: registers "Main Scene" (build index 0) with a builder
// that creates the scene's objects and sets the fields the inspector would, and builds the player
// and network manager prefabs. Placeholder art: empty objects, blank clips and materials.
using System;
using System.Collections.Generic;
using System.Reflection;
using Fusion;
using Starter.Shooter;
using TMPro;
using Unity.Services.Vivox;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Animations.Rigging;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Keeps no state between calls: Register hands EngineHost two prefab builders and a scene builder,
/// and the scene builder captures the network manager prefab so the main menu can be given it.
/// </summary>
public static class MainScene
{
    /// <summary>
    /// BuildScene puts the main camera 1.1 above this point and the first case 2.5 to its left.
    /// </summary>
    public static readonly Vector3 Spawn = new Vector3(0, 0, -10.5f);
    /// <summary>
    /// Layer numbers. Masks are built from them by shifting, so PropLayer 8 gives 1 &lt;&lt; 8 =
    /// 256 and PlayerLayer 7 gives 128.
    /// </summary>
    const int Environment = 6, PlayerLayer = 7, PropLayer = 8;

    /// <summary>
    /// The player prefab is made first because the network manager's builder wraps it in a
    /// NetworkPrefabRef. The scene builder is a lambda, so BuildScene runs only when EngineHost
    /// builds the scene, with the prefab already made.
    /// </summary>
    public static void Register()
    {
        GameObject player = EngineHost.Prefab("Player", BuildPlayer);
        // _playerPrefab is a private field of BasicSpawner, so it is set by name through Set.
        GameObject networkManager = EngineHost.Prefab("Network Manager", root =>
            Set(root.AddComponent<BasicSpawner>(), "_playerPrefab", new NetworkPrefabRef(player)));
        EngineHost.RegisterScene("Main Scene", 0, () => BuildScene(networkManager));
    }

    /// <summary>
    /// Components go on the root first and child objects are made next. The fields are wired at the
    /// end, because most of them point at those children.
    /// </summary>
    static void BuildPlayer(GameObject root)
    {
        root.AddComponent<NetworkObject>();
        root.AddComponent<NetworkCharacterController>().maxSpeed = 5;
        var movement = root.AddComponent<PlayerMovement>();
        var spectate = root.AddComponent<PlayerSpectate>();
        var carry = root.AddComponent<PlayerCarry>();
        Set(root.AddComponent<MoveTowardTransform>(), "followSpeed", 5f);
        var nickname = root.AddComponent<PlayerNickname>();
        var voice = root.AddComponent<VoiceChat>();
        // Each name is followed by its value. A name with no matching field makes Set throw
        // MissingFieldException.
        Set(voice, "audibleDistance", 125, "conversationalDistance", 7, "audioFadeIntensityByDistance", 0.98f, "audioFadeModel", AudioFadeModel.ExponentialByDistance);
        var bioVac = root.AddComponent<BioVacHandler>();
        var sensor = root.AddComponent<ProximitySensorHandler>();
        var anim = root.AddComponent<AnimEquippedHandler>();
        var input = root.AddComponent<PlayerInput>();

        // The Animator and both rigs sit under Model; AnimEquippedHandler gets the two rigs at the
        // end.
        GameObject model = Obj("Model", root);
        model.AddComponent<Animator>();
        Rig heldRig = Obj("Held Items Rig", model).AddComponent<Rig>(), carryRig = Obj("Carrying Rig", model).AddComponent<Rig>();
        // Obj takes positions in world space, so the hand is 1.1 above the world origin, the same
        // height the camera has above Spawn.
        GameObject hand = Obj("Hand", root, new Vector3(0, 1.1f, 0));
        hand.AddComponent<Light>().intensity = 2;
        hand.AddComponent<RandomFlicker>();
        // The torch starts inactive, and only its reference reaches AnimEquippedHandler.
        GameObject torch = Obj("Torch", hand, active: false);
        // Body is the player's solid collider. Its box, centred at 1 with a height of 2, spans y 0
        // to 2, and the tag Player is what DoorPlate counts.
        GameObject body = Obj("Body", root, tag: "Player", layer: PlayerLayer);
        Box(body, new Vector3(0, 1, 0), new Vector3(0.6f, 2, 0.6f));
        // Starts inactive and is handed to PlayerMovement as respawnerBox.
        GameObject respawn = Obj("Respawn", root, tag: "Respawn", layer: PlayerLayer, active: false);
        Box(respawn, new Vector3(0, 0.75f, 0), new Vector3(1, 1.5f, 1));

        // The third-person tools start inactive and are handed to PlayerCarry as its equip
        // objects.
        GameObject bioVac3P = Obj("BioVac", root, active: false);
        GameObject particles = Obj("Particles", bioVac3P, active: false);
        GameObject capsule = Obj("Capsule", bioVac3P, new Vector3(0, 1, 1), active: false);
        // A trigger box, 1 unit ahead of the BioVac object, is given to BioVacHandler as the
        // capsule.
        Box(capsule, Vector3.zero, new Vector3(1, 1, 1.2f), true);
        capsule.AddComponent<BioVacTriggerHandler>();
        GameObject sensor3P = Obj("Proximity Sensor", root, active: false);
        GameObject nick = Obj("Nickname", root, new Vector3(0, 2.2f, 0));
        nick.AddComponent<FaceCamera>();

        // Each Sound call adds another AudioSource to root, and each one's clip is named after
        // root. The masks select one layer each: 256 for props and 128 for players.
        Set(movement, "player", model, "handObject", hand, "runSource", Sound(root, 0.5f), "sprintSource", Sound(root, 0.4f),
            "torchClick", Sound(root, 0.1f), "respawnerBox", respawn, "propLayer", (LayerMask)(1 << PropLayer), "playerLayer", (LayerMask)(1 << PlayerLayer));
        // Input is set directly rather than through Set, so it is reachable without reflection.
        movement.Input = input;
        spectate.Input = input;
        Set(carry, "playerHandTransform", hand.transform, "bioVacEquip", bioVac3P, "proximitySensorEquip", sensor3P);
        Set(nickname, "nickNameRender", nick.AddComponent<TextMeshPro>());
        Set(bioVac, "particleSystem", particles.AddComponent<ParticleSystem>(), "bioVacColliderCapsule", capsule);
        // Battery adds four bars and an inactive LED under the sensor object and returns its
        // BatteryLevelRender.
        Set(sensor, "beepSound", Sound(sensor3P, 0.1f), "switchSound", Sound(sensor3P, 0.1f), "materialToFlash", new Material(),
            "batteryLevelRender", Battery(sensor3P));
        Set(anim, "heldItemsRig", heldRig, "carryingRig", carryRig, "torch", torch);
    }

    /// <summary>
    /// Objects are made in the order their references are needed. The camera comes before
    /// BuildFirstPerson reads its position, and the menu's controls come before Set wires them into
    /// MainMenu.
    /// </summary>
    static void BuildScene(GameObject networkManager)
    {
        GameObject camera = Obj("Main Camera", null, new Vector3(0, 1.1f, -10.5f), tag: "MainCamera");
        camera.AddComponent<Camera>();
        // Program's click command selects the button through EventSystem.current, so an
        // EventSystem must exist.
        Obj("EventSystem").AddComponent<EventSystem>();

        GameObject canvas = Obj("Canvas");
        GameObject menuObject = Obj("Main Menu", canvas);
        var menu = menuObject.AddComponent<MainMenu>();
        GameObject buttons = Obj("Menu Buttons", menuObject);
        var nameField = Obj("Name Field", buttons).AddComponent<TMP_InputField>();
        var roomField = Obj("Room Field", buttons).AddComponent<TMP_InputField>();
        // SubmitOnEnter sits on the room field itself, and its event is wired to the same client
        // start as the Join button.
        var submit = roomField.gameObject.AddComponent<SubmitOnEnter>();
        submit.inputField = roomField;
        submit.onSubmit = new UnityEngine.Events.UnityEvent();
        submit.onSubmit.AddListener(menu.StartGameAsClient);
        // Program's click command picks the first active button with a given name. Two buttons are
        // named Quit, so it reaches this one while the pause menu is inactive.
        Button(buttons, "Host", menu.StartGameAsHost);
        Button(buttons, "Join", menu.StartGameAsClient);
        Button(buttons, "Quit", menu.Quit);
        GameObject pause = Obj("Pause Menu", menuObject, active: false);
        Button(pause, "Resume", menu.Unpause);
        // The returned object is kept because MainMenu gets it as restartButton.
        GameObject restart = Button(pause, "Restart", menu.Reload);
        Button(pause, "Quit", menu.Quit);
        GameObject spectate = Obj("Spectate Prompt", menuObject, active: false);
        Text(spectate, "Spectate Text").text = "SPECTATING: FIRE FOR NEXT PLAYER";
        // The loading, room code and error texts are made inline here as children of the menu.
        Set(menu, "mainMenuButtons", buttons, "mainMenu", menuObject, "loadingRoom", Text(menuObject, "Loading Text"), "inputField", roomField,
            "playerName", nameField, "roomCodeText", Text(menuObject, "Room Code Text"), "errorText", Text(menuObject, "Error Text"),
            "pauseMenu", pause, "networkManager", networkManager, "restartButton", restart, "spectatePrompt", spectate);
        Text(canvas, "Message Text").gameObject.AddComponent<MessageHandler>();
        Text(canvas, "Prompt Text").gameObject.AddComponent<PromptHandler>();

        // The NetworkObject lets the runner attach MenuManager when it spawns scene objects.
        GameObject menuManager = Obj("Menu Manager", canvas);
        menuManager.AddComponent<NetworkObject>();
        GameObject captured = Obj("Captured Panel", menuManager, active: false);
        Text(captured, "Captured Text").text = "SPECIMEN CAPTURED";
        // Play Again reloads through the same MainMenu method as Restart.
        Set(menuManager.AddComponent<MenuManager>(), "specimenCaptured", captured, "playAgainButton", Button(captured, "PlayAgain", menu.Reload));

        Obj("Vivox").AddComponent<InitializeVivox>();
        BuildFirstPerson(camera);

        // The box is centred at y -0.5 with a height of 1, so its top face is y = 0, the height
        // the character controller treats as ground.
        GameObject floor = Obj("Floor", layer: Environment);
        Box(floor, new Vector3(0, -0.5f, 0), new Vector3(60, 1, 60));

        GameObject props = Obj("Prop Manager");
        props.AddComponent<NetworkObject>();
        var propManager = props.AddComponent<PropManager>();
        // Each position gets its own networked case with a collider, outline and proximity
        // trigger.
        foreach (Vector3 at in new[] { new Vector3(-2.5f, 0, -10.5f), new Vector3(3, 0, 0), new Vector3(-5, 0, 4), new Vector3(5, 0, 8), new Vector3(-3, 0, 12) })
            Case(props, at);
        // The three spots share one name and differ only in position.
        propManager.hidingSpots = new[] { Obj("Hiding Spot", props, new Vector3(0, 0, 6)).transform, Obj("Hiding Spot", props, new Vector3(6, 0, 14)).transform, Obj("Hiding Spot", props, new Vector3(-6, 0, 10)).transform };
        BuildAlien(propManager);

        GameObject music = Obj("Music Manager");
        music.AddComponent<NetworkObject>();
        // Sound(music, 60) makes a 60-second clip, which is 60000 samples at 1000 per second.
        Sound(music, 60);
        music.AddComponent<MusicManager>();
        GameObject warnings = Obj("Warning Noises", null, new Vector3(0, 0, 5));
        warnings.AddComponent<NetworkObject>();
        Sound(warnings, 2);
        // Three blank 2-second clips, separate from the AudioSource's own 2-second clip.
        Set(warnings.AddComponent<WarningNoises>(), "audioClips", new[] { Clip("Warning 1", 2), Clip("Warning 2", 2), Clip("Warning 3", 2) });

        GameObject station = Obj("Sterilizing Station", null, new Vector3(-4, 0, -12));
        // The last argument makes this box a trigger, so objects pass through it.
        Box(station, new Vector3(0, 1, 0), new Vector3(2, 2, 2), true);
        station.AddComponent<OnPropEnter>();

        GameObject closet = Obj("Closet", null, new Vector3(4, 0, -12));
        closet.AddComponent<NetworkObject>();
        Set(closet.AddComponent<OpenCloseDoor>(), "door", Obj("Door", closet), "openCloseSound", Sound(closet, 0.5f));
        // The position is in world space, which puts the handle 1 unit left of the closet at (4,
        // 0, -12).
        Box(Obj("Door Handle", closet, new Vector3(3, 0, -12), tag: "Door", layer: PropLayer), new Vector3(0, 1, 0), new Vector3(0.2f, 2, 1.2f));

        GameObject doorway = Obj("Doorway", null, new Vector3(0, 0, -5));
        doorway.AddComponent<NetworkObject>();
        // The plate has no parent. Its thin trigger box at floor level is what DoorPlate counts
        // Player- and Prop-tagged colliders against.
        GameObject plate = Obj("Door Plate", null, new Vector3(-3, 0, -7));
        Box(plate, new Vector3(0, 0.1f, 0), new Vector3(1, 0.2f, 1), true);
        // The opener gets a one-element plate array, so this one plate is the only plate it has.
        Set(doorway.AddComponent<DoorwayOpener>(), "doorPlates", new[] { plate.AddComponent<DoorPlate>() }, "doorway", Obj("Doorway Wall", doorway), "audioSource", Sound(doorway, 1));

        // The torch is 0.9 ahead of Spawn at the hand's height of 1.1, and the two tools below sit
        // 1.5 to either side.
        GameObject torch = Obj("Torch", null, new Vector3(0, 1.1f, -9.6f), tag: "Torch", layer: PropLayer);
        torch.AddComponent<NetworkObject>();
        torch.AddComponent<TorchPickup>();
        Box(torch, Vector3.zero, new Vector3(0.3f, 0.3f, 0.3f));
        Equipment("BioVac", EquipmentType.BioVac, new Vector3(-1.5f, 0, -9.6f));
        Equipment("Proximity Sensor", EquipmentType.ProximitySensor, new Vector3(1.5f, 0, -9.6f));
        BuildSucker();

        // Three lights at height 3, at z 0, 6 and 12.
        for (int i = 0; i < 3; i++)
        {
            GameObject lamp = Obj("Ceiling Light", null, new Vector3(0, 3, i * 6));
            lamp.AddComponent<Light>();
            var flicker = lamp.AddComponent<RandomFlicker>();
            flicker.flickerMaterial = lamp.AddComponent<Renderer>();
            flicker.glowIntensity = 3;
            Set(flicker, "flickerSound", Sound(lamp, 0.2f));
        }
        GameObject drip = Obj("Dripping Pipe", null, new Vector3(4, 2, 3));
        drip.AddComponent<RandomSoundReplay>().soundSource = Sound(drip, 0.5f);
        GameObject outlines = Obj("Outline Zone", null, new Vector3(0, 0, 8));
        // The zone is a trigger spanning x -15 to 15 and z -5 to 21, since the object is at z 8
        // and the box is 26 deep. Spawn, at z -10.5, is outside it.
        Box(outlines, new Vector3(0, 1, 0), new Vector3(30, 2, 26), true);
        outlines.AddComponent<OutlineSetter>();
    }

    /// <summary>
    /// The rig starts at weight 0. CameraFollower tracks the camera's transform at a smoothing
    /// speed of 20.
    /// </summary>
    static void BuildFirstPerson(GameObject camera)
    {
        GameObject fp = Obj("First Person Equipment", null, camera.transform.position);
        var rig = fp.AddComponent<Rig>();
        rig.weight = 0;
        Set(fp.AddComponent<CameraFollower>(), "target", camera.transform, "smoothSpeed", 20f);
        GameObject sensor = Obj("FP Proximity Sensor", fp, active: false);
        GameObject bioVac = Obj("FP BioVac", fp, active: false);
        var lights = new Renderer[11];
        // Eleven renderers, Light 0 to Light 10, all under the first-person BioVac.
        for (int i = 0; i < lights.Length; i++) lights[i] = Obj("Light " + i, bioVac).AddComponent<Renderer>();
        Set(bioVac.AddComponent<BioVacLights>(), "lights", lights, "progressSource", Sound(bioVac, 0.2f), "allOtherSources", Sound(bioVac, 1),
            "progressSound", Clip("Progress", 0.2f), "pendingSound", Clip("Pending", 1), "failureSound", Clip("Failure", 1), "successSound", Clip("Success", 1));
        // Battery(sensor) gives the first-person sensor its own four bars and LED, separate from
        // the third-person ones.
        Set(fp.AddComponent<FirstPersonEquipment>(), "rig", rig, "proximitySensor", sensor, "bioVac", bioVac, "torch", Obj("FP Torch", fp, active: false),
            "bioVacParticles", Obj("FP Particles", fp, active: false), "batteryLevelRender", Battery(sensor));
    }

    /// <summary>
    /// The alien stands at (0, 0, 16). Its own box starts inactive and carries the Prop tag and
    /// layer, like the cases.
    /// </summary>
    static void BuildAlien(PropManager propManager)
    {
        GameObject alien = Obj("Alien", null, new Vector3(0, 0, 16));
        alien.AddComponent<NetworkObject>();
        var ai = alien.AddComponent<AlienAI>();
        Set(alien.AddComponent<MoveTo>(), "hideSpeed", 2f, "chaseSpeed", 4.5f);
        alien.AddComponent<NavMeshAgent>();
        GameObject box = Obj("Alien Box", alien, active: false, tag: "Prop", layer: PropLayer);
        Box(box, new Vector3(0, 0.6f, 0), new Vector3(0.6f, 1.2f, 0.6f));
        // Set's return value is dropped, so the PropState is fetched again with GetComponent for
        // myCustomBox.
        Set(box.AddComponent<PropState>(), "alienGuts", Obj("Guts", box));
        ProximityTrigger(box);
        GameObject toucher = Obj("Player Toucher", alien);
        // A trigger 1.2 wide and 2 high, given to OnPlayerEnter together with the AlienAI.
        Box(toucher, new Vector3(0, 1, 0), new Vector3(1.2f, 2, 1.2f), true);
        Set(toucher.AddComponent<OnPlayerEnter>(), "alien", ai);
        Obj("Prop Sensor", alien).AddComponent<OnAlienEnterProp>();
        Set(ai, "myCustomBox", box.GetComponent<PropState>(), "alien", new List<GameObject> { Obj("Alien Model", alien) }, "propManager", propManager,
            "playerToucher", toucher, "alienScream", Sound(alien, 2));
    }

    /// <summary>
    /// The sucker hangs at y 2.2, and its trigger is placed in world space at floor height directly
    /// below it.
    /// </summary>
    static void BuildSucker()
    {
        GameObject sucker = Obj("Sucker", null, new Vector3(8, 2.2f, -8));
        sucker.AddComponent<NetworkObject>();
        var handler = sucker.AddComponent<SuckerHandler>();
        GameObject trigger = Obj("Sucker Trigger", sucker, new Vector3(8, 0, -8));
        Box(trigger, new Vector3(0, 1, 0), new Vector3(1.5f, 2, 1.5f), true);
        var enter = trigger.AddComponent<OnPlayerEnterSucker>();
        // The NetworkObject was added without keeping the result, so it is looked up here.
        Set(enter, "suckToward", sucker.GetComponent<NetworkObject>(), "suckerHandler", handler);
        Set(handler, "stateAuthorityCollider", trigger);
        GameObject collider = Obj("Sucker Collider", sucker, tag: "Sucker", layer: PropLayer);
        // The box is centred 0.7 below the sucker, at y 1.5, and is 3 high, so it spans y 0 to 3.
        Box(collider, new Vector3(0, -0.7f, 0), new Vector3(1, 3, 1));
        Set(collider.AddComponent<SuckerDropPlayerHandler>(), "suckerHandler", handler, "range", 10f, "onEnterSucker", enter,
            "someoneLookingParticles", Obj("Looking Particles", sucker).AddComponent<ParticleSystem>(),
            "dropPlayerParticles", Obj("Drop Particles", sucker).AddComponent<ParticleSystem>(), "burnSound", Sound(collider, 1));
        var line = Obj("Beam", sucker).AddComponent<LineRenderer>();
        // Only point 1 is set, 2 below the beam's origin; point 0 keeps its default.
        line.SetPosition(1, new Vector3(0, -2, 0));
        Set(sucker.AddComponent<SuckerLineRenderer>(), "suckerHandler", handler, "lineRenderer", line);
    }

    /// <summary>
    /// Each case is its own networked object with a PropState, follow sound, renderer, outline and
    /// a 0.6 by 1.2 collider.
    /// </summary>
    static void Case(GameObject props, Vector3 at)
    {
        GameObject box = Obj("Case", props, at, tag: "Prop", layer: PropLayer);
        box.AddComponent<NetworkObject>();
        Set(box.AddComponent<PropState>(), "alienGuts", Obj("Guts", box));
        Set(box.AddComponent<FollowPlayer>(), "audioSource", Sound(box, 0.5f));
        box.AddComponent<Renderer>().SetMaterials(new List<Material> { new Material() });
        Set(box.AddComponent<OutlineHandler>(), "outlineMaterial", new Material());
        // The box centre is raised by half its 1.2 height, so the case stands on y = 0.
        Box(box, new Vector3(0, 0.6f, 0), new Vector3(0.6f, 1.2f, 0.6f));
        ProximityTrigger(box);
    }

    static void ProximityTrigger(GameObject box)
    {
        GameObject trigger = Obj("Proximity Trigger", box);
        Sound(trigger, 1);
        // Each trigger gets its own AudioSource and the warning times (4, 8).
        Set(trigger.AddComponent<PropProximityTrigger>(), "warningTimes", new Vector2(4, 8));
    }

    static void Equipment(string name, EquipmentType type, Vector3 at)
    {
        GameObject item = Obj(name, null, at, layer: PropLayer);
        item.AddComponent<NetworkObject>();
        // The model child is named after the item, as in BioVac Model.
        Set(item.AddComponent<HeldEquipment>(), "model", Obj(name + " Model", item), "equipmentType", type);
        // Unlike Case, no audioSource is set on this FollowPlayer.
        item.AddComponent<FollowPlayer>();
        Box(item, new Vector3(0, 0.6f, 0), new Vector3(0.4f, 1.2f, 0.4f));
    }

    /// <summary>
    /// SetBatteryLevel shows ceil(4 × level) bars, so a level of 0.3 lights ceil(1.2) = 2 bars and
    /// 0 lights none.
    /// </summary>
    static BatteryLevelRender Battery(GameObject holder)
    {
        var bars = new GameObject[4];
        for (int i = 0; i < bars.Length; i++) bars[i] = Obj("Bar " + i, holder);
        return Set(holder.AddComponent<BatteryLevelRender>(), "led", Obj("LED", holder, active: false), "bars", bars);
    }

    /// <summary>
    /// Tag and layer are set on creation. The position is always in world space: the given point if
    /// any, otherwise the parent's position, otherwise the origin.
    /// </summary>
    static GameObject Obj(string name, GameObject parent = null, Vector3? at = null, bool active = true, string tag = "Untagged", int layer = 0)
    {
        var go = new GameObject(name) { tag = tag, layer = layer };
        // SetParent comes before the position is set; the next line places the object in world
        // space either way.
        if (parent != null) go.transform.SetParent(parent.transform);
        go.transform.position = at ?? parent?.transform.position ?? Vector3.zero;
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Adds a new BoxCollider on every call; centre and size are local to the object.
    /// </summary>
    static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger = false)
    {
        var box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    static TextMeshProUGUI Text(GameObject parent, string name) => Obj(name, parent).AddComponent<TextMeshProUGUI>();

    /// <summary>
    /// Each button also gets UnselectButton, and the click handler is the only listener added here.
    /// </summary>
    static GameObject Button(GameObject parent, string name, UnityEngine.Events.UnityAction onClick)
    {
        GameObject go = Obj(name, parent);
        go.AddComponent<Button>().onClick.AddListener(onClick);
        go.AddComponent<UnselectButton>();
        return go;
    }

    /// <summary>
    /// A mono clip at 1000 samples per second, so 0.2 seconds gives 200 samples.
    /// </summary>
    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);

    /// <summary>
    /// The clip takes the object's name, so every source added to the same object has a clip of the
    /// same name.
    /// </summary>
    static AudioSource Sound(GameObject go, float seconds)
    {
        var source = go.AddComponent<AudioSource>();
        source.clip = Clip(go.name, seconds);
        return source;
    }

    /// <summary>Sets serialized fields by name, private ones and [SerializeField] properties too, as
    /// Unity's loader does.</summary>
    static T Set<T>(T target, params object[] namesAndValues)
    {
        // Arguments are read as name and value pairs. An odd count throws when the last name has
        // no value after it.
        for (int i = 0; i < namesAndValues.Length; i += 2)
        {
            // A name that is not a string throws InvalidCastException.
            string name = (string)namesAndValues[i];
            FieldInfo field = null;
            // The search walks from the runtime type up through its base types, because with
            // DeclaredOnly a private field is found only on the type that declares it. An
            // auto-property is matched through its backing field name.
            for (Type t = target.GetType(); field == null && t != null; t = t.BaseType)
                field = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    ?? t.GetField($"<{name}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            // The exception carries the runtime type's name and the field name asked for.
            if (field == null) throw new MissingFieldException(target.GetType().Name, name);
            field.SetValue(target, namesAndValues[i + 1]);
        }
        // Returning the target lets a call be used inline, as Battery does.
        return target;
    }
}
