/*
 * Plays each gameplay job as a scripted session on Session. Each test feeds Do command strings
 * (wait, click, type, press, hold, look, peer, room, seed) and then checks UI texts, lines in
 * Printed, component state and positions. Most tests begin with Host(); menu tests start with a
 * short wait and click for themselves. Game.Start() begins a fresh session when a second scenario
 * is needed. Points such as (-4, 0, -12), the station, and (4, 0, -12), the closet, recur across
 * tests.
 */
using System.Linq;
using Fusion;
using Unity.Services.Vivox;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>One test a job of the plan, each played from the example's scene.</summary>
public class JobTests : Session
{
    /// <summary>
    /// Clicking Host with an empty name only sets the name error. A hosted name is reformatted, so
    /// "jane_DOE" becomes the tag "Dr Jane Doe". The room code is three capitals, shown while
    /// creating and then in the room text.
    /// </summary>
    [Fact]
    public void HostingOpensARoomAndSpawnsTheNamedPlayer()
    {
        Do("wait 0.2", "click Host");
        Assert.Equal("PLAYER NAME REQUIRED", Text("Error Text"));
        Host("jane_DOE");
        string code = BasicSpawner.Instance.GetRoomCode();
        Assert.Matches("^[A-Z]{3}$", code);
        Assert.True(Saw("Loading Text: CREATING ROOM: " + code));
        Assert.Equal("ROOM: " + code, Text("Room Code Text"));
        Assert.Equal("", Text("Loading Text"));
        Assert.True(Saw("Message Text: Proximity voice chat connected"));
        Assert.Equal(MainScene.Spawn, Me.transform.position);
        Assert.Equal("Dr Jane Doe", Me.GetComponentInChildren<TMPro.TextMeshPro>().text);
    }

    /// <summary>
    /// Two missing fields give two error lines joined by a newline. The unopened room ZZZ fails,
    /// brings back the menu buttons and leaves no spawner. Once "room QQQ" opens a room, typing the
    /// lower-case qqq still joins it as a client, and ending that room brings up a new MainMenu.
    /// </summary>
    [Fact]
    public void JoiningNeedsNameAndCodeFindsOnlyOpenRoomsAndLeavesWhenTheRoomEnds()
    {
        Do("wait 0.2", "click Join");
        Assert.Equal("PLAYER NAME REQUIRED\nROOM CODE REQUIRED", Text("Error Text"));
        BasicSpawner first = BasicSpawner.Instance;
        Do("type name bob", "type room zzz", "click Join", "wait 0.2");
        Assert.Equal("CANNOT JOIN ROOM: Room not found.", Text("Error Text"));
        Assert.True(Active("Menu Buttons"));
        Assert.True(BasicSpawner.Instance == null);
        Do("room QQQ", "type room qqq", "click Join", "wait 0.2");
        Assert.NotSame(first, BasicSpawner.Instance);
        Assert.False(BasicSpawner.Instance.GetRunner().IsServer);
        Assert.Equal("", Text("Loading Text"));
        MainMenu menu = MainMenu.Instance;
        Do("room QQQ end", "wait 0.1");
        Assert.NotSame(menu, MainMenu.Instance);
        Assert.True(Active("Menu Buttons"));
        Assert.Equal("", Text("Room Code Text"));
    }

    /// <summary>
    /// The field keeps only letters, upper-cased and cut to three, so typing "a1b-cd" keeps a, b, c
    /// and d and ends as "ABC". Then "enter room" starts joining that code.
    /// </summary>
    [Fact]
    public void RoomFieldKeepsThreeUpperCaseLettersAndEnterJoins()
    {
        Do("wait 0.2", "room ABC", "type name bob", "type room a1b-cd");
        Assert.Equal("ABC", Find<TMPro.TMP_InputField>("Room Field").text);
        Do("enter room");
        Assert.Equal("JOINING ROOM: ABC", Text("Loading Text"));
    }

    /// <summary>
    /// Escape toggles the pause menu, showing the cursor and then locking it again. Resume leaves
    /// nothing selected, and Quit sets EngineHost.QuitRequested.
    /// </summary>
    [Fact]
    public void EscapePausesAndFreesTheCursorAndQuitEndsTheProgram()
    {
        Host();
        Do("press Escape");
        Assert.True(Active("Pause Menu"));
        Assert.True(Cursor.visible);
        Do("press Escape");
        Assert.False(Active("Pause Menu"));
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Do("press Escape", "click Resume");
        Assert.False(Active("Pause Menu"));
        Assert.Null(EventSystem.current.currentSelectedGameObject);
        Do("press Escape", "click Quit");
        Assert.True(EngineHost.QuitRequested);
    }

    /// <summary>
    /// Walking 0.5 s first moves the player away, so being back at MainScene.Spawn proves a
    /// respawn. PlayAgain is hidden for a client of room QQQ.
    /// </summary>
    [Fact]
    public void RestartReloadsTheSceneAndRespawnsThePlayerButNotForAClient()
    {
        Host();
        Do("hold W 0.5", "press Escape", "click Restart", "wait 0.1");
        PlayerMovement player = Me;
        Assert.Equal(MainScene.Spawn, player.transform.position);
        Assert.False(Active("Pause Menu"));
        Assert.True(Find<UnityEngine.UI.Button>("PlayAgain").gameObject.activeSelf);
        Game.Start();
        Do("wait 0.2", "room QQQ", "type name bob", "type room QQQ", "click Join", "wait 0.2");
        Assert.False(Find<UnityEngine.UI.Button>("PlayAgain").gameObject.activeSelf);
    }

    /// <summary>
    /// Precision 1 compares the values rounded to one decimal. After a 90 degree turn, W moves
    /// along x. Two 0.5 s sprints raise maxSpeed to 8, but the warning is printed once. The camera
    /// sits 1.1 above the player, and CameraFollower stays within 0.1 of it.
    /// </summary>
    [Fact]
    public void PlayerWalksLooksAndSprintsWithFootstepsAndEyeHeightCamera()
    {
        Host();
        Do("hold W 1");
        Assert.Equal(-5.5f, Me.transform.position.z, 1);
        Assert.True(Me.GetComponentsInChildren<AudioSource>()[0].isPlaying);
        Do("look 90 0", "hold W 0.4");
        Assert.Equal(2f, Me.transform.position.x, 1);
        Do("hold Shift,W 0.5", "hold Shift,W 0.5");
        Assert.Equal(8f, Me.networkCharacter.maxSpeed);
        Assert.Single(Printed, p => p.EndsWith("Message Text: RUNNING IS DANGEROUS"));
        Do("wait 0.1");
        Assert.Equal(Me.transform.position + Vector3.up * 1.1f, Camera.main.transform.position);
        Assert.True(Vector3.Distance(Find<CameraFollower>().transform.position, Camera.main.transform.position) < 0.1f);
    }

    /// <summary>
    /// E takes the torch and F lights it. After it is switched off, standing at the station must
    /// bring the charged message within 4 s.
    /// </summary>
    [Fact]
    public void TorchIsPickedUpToggledAndRechargedAtTheStation()
    {
        Host();
        Do("press E", "press F");
        Assert.True(Me.TorchEquipped && Me.FlashIsOn);
        Assert.True(Me.handObject.GetComponent<Light>().enabled);
        Assert.True(Until(() => Saw("Message Text: Flashlight (F)"), 3));
        Do("press F");
        Assert.False(Me.handObject.GetComponent<Light>().enabled);
        WalkTo(new Vector3(-4, 0, -12));
        Assert.True(Until(() => Saw("Message Text: BATTERIES ARE CHARGED"), 4));
    }

    /// <summary>
    /// From (2, 0, -12), facing the closet, the prompt reads Open and then Close. The carried case
    /// rides 0.9 above the player. When dropped, Rigidbody.Step lets it fall 0.9 at 9.81 in about
    /// 0.43 s, well within the 1 s wait.
    /// </summary>
    [Fact]
    public void PromptsNameWhatIsAheadAndACarriedCaseFollowsThenFalls()
    {
        Host();
        Do("wait 0.1");
        Assert.Equal("Pickup (E)", Text("Prompt Text"));
        WalkTo(new Vector3(2, 0, -12));
        Face(new Vector3(4, 0, -12));
        Assert.Equal("Open (E)", Text("Prompt Text"));
        Do("press E");
        Assert.Equal("Close (E)", Text("Prompt Text"));
        PropState box = Find<PropState>("Case");
        WalkTo(box.transform.position, 1);
        Do("press E", "wait 0.1");
        Assert.True(Me.GetComponent<PlayerCarry>().IsCarrying());
        Assert.Equal(Me.transform.position.y + 0.9f, box.transform.position.y, 2);
        Do("press E", "wait 1");
        Assert.False(Me.GetComponent<PlayerCarry>().IsCarrying());
        Assert.Equal(0f, box.transform.position.y, 2);
    }

    /// <summary>
    /// Carrying the case into the station hides its Guts, makes propsCollected 1 and starts the
    /// music. The message may take up to 6 s.
    /// </summary>
    [Fact]
    public void ACaseCarriedIntoTheStationIsSterilized()
    {
        Host();
        PropState box = Find<PropState>("Case");
        WalkTo(box.transform.position, 1);
        Do("press E");
        WalkTo(new Vector3(-4, 0, -12));
        Assert.True(box.IsSterilized);
        Assert.False(box.GetComponentsInChildren<Transform>().First(t => t.name == "Guts").gameObject.activeSelf);
        Assert.Equal(1, Find<PropManager>().propsCollected);
        Assert.True(Find<MusicManager>().GetComponent<AudioSource>().isPlaying);
        Assert.True(Until(() => Saw("Message Text: CASE STERILIZED"), 6));
    }

    /// <summary>
    /// Closing the closet from inside hides the player, so a forced chase finds no target. Standing
    /// on the plate at (-3, 0, -7) removes Doorway Wall, and walking off for 0.5 s brings it back.
    /// </summary>
    [Fact]
    public void ClosetDoorOpensClosesAndHidesWhileAPressedPlateOpensTheDoorway()
    {
        Host();
        WalkTo(new Vector3(2, 0, -12));
        Face(new Vector3(4, 0, -12));
        Do("press E", "wait 0.1");
        Assert.False(Active("Door"));
        WalkTo(new Vector3(4, 0, -12));
        Do("look 180 0", "press E", "wait 0.1");
        Assert.True(Active("Door"));
        Assert.True(Me.Hidden);
        AlienAI.RPC_ChasePlayer(BasicSpawner.Instance.GetRunner());
        Assert.True(Until(() => Saw("No valid nearest player."), 3));
        Assert.False(Me.IsDead);
        WalkTo(new Vector3(-3, 0, -7));
        Do("wait 0.1");
        Assert.False(Active("Doorway Wall"));
        Do("hold W 0.5", "wait 0.1");
        Assert.True(Active("Doorway Wall"));
    }

    /// <summary>
    /// Sprinting 1.5 s and then turning 180 degrees keeps the player pacing, for up to eight
    /// rounds, until RUN appears. A different PlayerMovement must then stand at the spawn within 4
    /// s of the death.
    /// </summary>
    [Fact]
    public void SprintingInTheFacilityAngersTheHiddenAlienWhichChasesKillsAndTheMissionRestarts()
    {
        Host();
        Assert.True(Until(AlienAI.IsHiding, 15));
        WalkTo(new Vector3(0, 0, -3));
        for (int i = 0; i < 8 && !Saw("Message Text: RUN"); i++) Do("hold Shift,W 1.5", "look 180 0");
        Assert.True(Saw("Message Text: RUN"));
        PlayerMovement player = Me;
        Assert.True(Until(() => player.IsDead, 15));
        Assert.True(Saw("Message Text: MISSION FAILED"));
        Assert.True(Until(() => Me != player, 4));
        Assert.Equal(MainScene.Spawn, Me.transform.position);
    }

    /// <summary>
    /// Fire reports no case when aimed at nothing and no specimen at the empty case. At the case
    /// that IsPossessed finds, it must print ROLLING exactly three times within 14 s and end with
    /// the alien captured.
    /// </summary>
    [Fact]
    public void BioVacReportsAnEmptyAimThenAnEmptyCaseThenRollsOnTheSpecimensCase()
    {
        Host();
        Do("hold A 0.3", "press E", "press Fire");
        Assert.True(Until(() => Saw("Message Text: NO CASE DETECTED"), 4));
        WalkTo(Find<PropState>("Case").transform.position, 1);
        Do("press Fire");
        Assert.True(Until(() => Saw("Message Text: NO SPECIMEN IN CASE"), 4));
        Assert.True(Until(AlienAI.IsHiding, 15));
        PropState possessed = EngineHost.FindAll<PropState>().First(p => p.IsPossessed());
        WalkTo(possessed.transform.position, 1.2f);
        Do("press Fire", "wait 14");
        Assert.Equal(3, Printed.Count(p => p.StartsWith("ROLLING")));
        Assert.True(AlienAI.IsCaptured && Active("Captured Panel"));
    }

    /// <summary>
    /// Each interval is the last word of a "Distance is" line. The first being larger than the last
    /// shows the beeps quicken nearer the alien.
    /// </summary>
    [Fact]
    public void ProximitySensorBeepsFasterNearerTheAlienAndChargesAtTheStation()
    {
        Host();
        Do("hold D 0.3", "press E", "press Fire", "wait 0.2");
        HeldEquipment sensor = Find<HeldEquipment>("Proximity Sensor");
        Assert.True(sensor.turnedOn);
        Assert.True(Active("LED"));
        WalkTo(Find<AlienAI>().transform.position, 3);
        Do("wait 0.5");
        float[] intervals = Printed.Where(p => p.StartsWith("Distance is")).Select(p => float.Parse(p.Split(' ').Last())).ToArray();
        Assert.True(intervals.First() > intervals.Last());
        float drained = sensor.BatteryLevel;
        Assert.True(drained < 0.9f);
        WalkTo(new Vector3(-4, 0, -12));
        Assert.True(sensor.BatteryLevel > 0.99f);
        Do("press Fire", "wait 0.1");
        Assert.False(sensor.turnedOn);
    }

    /// <summary>
    /// The peer is grabbed within 0.5 s. Under the torch the grab still holds 4.5 s later and is
    /// gone 6 s later. Moving the peer away and back within 0.2 s shows a cooldown.
    /// </summary>
    [Fact]
    public void SuckerGrabsAPlayerUntilTorchesShineOnItForFiveSecondsThenCoolsDown()
    {
        Host();
        Do("press E", "press F", "peer join");
        WalkTo(new Vector3(2.5f, 0, -8));
        Face(new Vector3(8, 0, -8));
        Do("peer move 1 8 -8", "wait 0.5");
        MoveTowardTransform peer = Game.Peer(1).GetComponent<MoveTowardTransform>();
        Assert.True(peer.HasObjectToFollow());
        Do("wait 4");
        Assert.True(peer.HasObjectToFollow());
        Do("wait 1.5");
        Assert.False(peer.HasObjectToFollow());
        Do("peer move 1 0 -10", "wait 0.1", "peer move 1 8 -8", "wait 0.1");
        Assert.False(peer.HasObjectToFollow());
    }

    /// <summary>
    /// Moving a peer onto the alien's x and z kills it. After 11 s the host is offered Revive. The
    /// revive sets marked, and a later death shows Dead, not Revive.
    /// </summary>
    [Fact]
    public void ADownedPeerIsRevivedOnceByTheHost()
    {
        Host();
        Do("peer join", "wait 0.5");
        PlayerMovement peer = Game.Peer(1);
        Vector3 alien = Find<AlienAI>().transform.position;
        Do($"peer move 1 {alien.x} {alien.z}", "wait 0.1");
        Assert.True(peer.IsDead);
        Do("wait 11");
        WalkTo(peer.transform.position, 1);
        Face(peer.transform.position);
        Assert.Equal("Revive (E)", Text("Prompt Text"));
        Do("press E", "wait 0.1");
        Assert.False(peer.IsDead);
        Assert.True(peer.marked);
        peer.Kill();
        Do("wait 0.1");
        Assert.Equal("Dead", Text("Prompt Text"));
    }

    /// <summary>
    /// Two deaths with RPC_Respawn between them leave the host spectating from 1 above the peer.
    /// With two players, each Fire alternates the view.
    /// </summary>
    [Fact]
    public void AFullyDeadPlayerSpectatesAndFireCyclesThroughPlayers()
    {
        Host();
        Do("peer join", "wait 0.1");
        Me.Kill();
        Call(Me, "RPC_Respawn");
        Me.Kill();
        Do("wait 0.1");
        Assert.True(Active("Spectate Prompt"));
        Vector3 peer = Game.Peer(1).transform.position + Vector3.up;
        Assert.Equal(peer, Camera.main.transform.position);
        Do("press Fire", "wait 0.1");
        Assert.Equal(Me.transform.position + Vector3.up, Camera.main.transform.position);
        Do("press Fire", "wait 0.1");
        Assert.Equal(peer, Camera.main.transform.position);
    }

    /// <summary>
    /// Unity's Object equality makes the departed peer compare equal to null. The case it carried
    /// at 0.9 falls back to 0.
    /// </summary>
    [Fact]
    public void APeerJoinsAtTheSpawnAndWhatItCarriedDropsWhenItLeaves()
    {
        Host();
        Do("peer join");
        PlayerMovement peer = Game.Peer(1);
        Assert.Equal(MainScene.Spawn, peer.transform.position);
        Assert.Equal(2, BasicSpawner.Instance.GetPlayerMovers().Length);
        PropState box = Find<PropState>("Case");
        Call(peer.GetComponent<PlayerCarry>(), "RPC_PickUpObject", peer.Object, box.Object);
        Do("wait 0.1");
        Assert.Equal(0.9f, box.transform.position.y, 2);
        Do("peer leave 1", "wait 1");
        Assert.True(peer == null);
        Assert.Single(BasicSpawner.Instance.GetPlayerMovers());
        Assert.Equal(0f, box.transform.position.y, 2);
    }

    /// <summary>
    /// Clicking Host directly must report the voice failure within 1 s. A fresh Host() then logs in
    /// as "Dr Ann", and the room's channel follows the main camera.
    /// </summary>
    [Fact]
    public void VoiceSignsInLogsInJoinsTheRoomChannelAndSendsThePosition()
    {
        Find<TMPro.TMP_InputField>("Name Field").text = "ann";
        Do("click Host");
        Assert.True(Until(() => Saw("Message Text: Proximity Voice Failed: try restarting in game, or try later.."), 1));
        Game.Start();
        Host();
        Assert.True(VivoxService.Instance.IsLoggedIn);
        Assert.Equal("Dr Ann", VivoxService.Instance.DisplayName);
        string room = BasicSpawner.Instance.GetRoomCode();
        Do("hold W 1", "wait 0.5");
        Assert.Equal(Camera.main.transform.position, VivoxService.Instance.ActiveChannels[room]);
    }

    /// <summary>
    /// A dot product above 0.99 keeps the tag within about 8 degrees of facing the camera
    /// horizontally. Walking 1.4 s more takes the host past seven units and empties the text.
    /// </summary>
    [Fact]
    public void NicknamesShowToOthersWithinSevenUnitsFacingTheCamera()
    {
        Host();
        Do("peer join bob_SMITH");
        PlayerNickname nickname = Game.Peer(1).GetComponent<PlayerNickname>();
        Do("look 180 0", "hold W 0.2");
        TMPro.TextMeshPro tag = nickname.GetComponentInChildren<TMPro.TextMeshPro>();
        Assert.Equal("Dr Bob Smith", tag.text);
        Vector3 toCamera = Camera.main.transform.position - tag.transform.position;
        Assert.True(Vector3.Dot(tag.transform.forward, new Vector3(toCamera.x, 0, toCamera.z).normalized) > 0.99f);
        Do("hold W 1.4");
        Assert.Equal("", tag.text);
    }

    /// <summary>
    /// SECOND waits behind FIRST's 1 s. Passing true as the last argument drops the queued DROPPED,
    /// so KEPT shows, and the text clears after its 1 s.
    /// </summary>
    [Fact]
    public void MessagesQueueForTheirTimeAndColourAndAnOverwriteDropsTheQueue()
    {
        Do("wait 0.1");
        MessageHandler.EnqueueMessage("FIRST", 1, Color.red);
        MessageHandler.EnqueueMessage("SECOND", 1, Color.green);
        Assert.Equal(Color.red, Find<TMPro.TMP_Text>("Message Text").color);
        Do("wait 1");
        Assert.Equal("SECOND", Text("Message Text"));
        Assert.Equal(Color.green, Find<TMPro.TMP_Text>("Message Text").color);
        MessageHandler.EnqueueMessage("DROPPED", 1, Color.red);
        MessageHandler.EnqueueMessage("KEPT", 1, Color.red, true);
        Do("wait 1");
        Assert.Equal("KEPT", Text("Message Text"));
        Do("wait 1");
        Assert.Equal("", Text("Message Text"));
        Assert.False(Saw("Message Text: DROPPED"));
    }

    /// <summary>
    /// Seed 4 makes the warning noise play at once, and it plays again after 2.1 s with the same
    /// seed. Picking up with E sets both equipment rigs to 1 and the carrying rig to 0.
    /// </summary>
    [Fact]
    public void AmbientLightsFlickerSoundsReplayOutlinesShowAndRigsWeighTheTorch()
    {
        Host();
        Light lamp = Find<Light>("Ceiling Light");
        Assert.True(Until(() => lamp.intensity == 0, 5));
        Assert.True(Until(() => Find<AudioSource>("Dripping Pipe").isPlaying, 5));
        Do("seed 4");
        WarningNoises.PlayWarningNoise();
        Assert.True(Until(() => Find<AudioSource>("Warning Noises").isPlaying, 0.1f));
        Do("wait 2.1", "seed 4");
        WarningNoises.PlayWarningNoise();
        Assert.True(Until(() => Find<AudioSource>("Warning Noises").isPlaying, 0.1f));
        Assert.Equal(1.05f, EngineHost.FindAll<OutlineHandler>().Last().GetComponent<Renderer>().materials[1].GetFloat("_Scale"));
        Do("press E", "wait 0.1");
        Assert.Equal(1f, Find<Rig>("First Person Equipment").weight);
        Assert.Equal(1f, Find<Rig>("Held Items Rig").weight);
        Assert.Equal(0f, Find<Rig>("Carrying Rig").weight);
    }
}
