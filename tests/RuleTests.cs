/*
 * Checks game rules by hosting a fresh game through console commands and reading the results from
 * scene objects, printed lines and reflection. Every test except the title-case one calls Host
 * before touching the local player, a peer or the session's managers. Private members are reached
 * by name through Call and SetProperty, so renaming them breaks these tests.
 */
using System.Linq;
using System.Reflection;
using Fusion;
using UnityEngine;
using Xunit;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests : Session
{
    [Fact]
    public void NicknamesAreTitleCasedOnSpacesHyphensAndUnderscores()
    {
        // Underscores and hyphens become spaces, and each word keeps only its first letter upper
        // case.
        Assert.Equal("Jane Doe Smith", BasicSpawner.ToTitleCase("jane_DOE-smith"));
        // An empty nickname comes back empty.
        Assert.Equal("", BasicSpawner.ToTitleCase(""));
    }

    [Fact]
    public void NextPlayerWrapsAroundThePlayers()
    {
        Host();
        Do("peer join");
        NetworkObject host = Me.Object, peer = Game.Peer(1).Object;
        Assert.Same(host, BasicSpawner.Instance.GetNextPlayer(0));
        Assert.Same(peer, BasicSpawner.Instance.GetNextPlayer(1));
        // With two players the index wraps: 2 picks the host again.
        Assert.Same(host, BasicSpawner.Instance.GetNextPlayer(2));
        // 5 wraps to the peer, since 5 leaves 1 over two players.
        Assert.Same(peer, BasicSpawner.Instance.GetNextPlayer(5));
    }

    [Fact]
    public void NearestPlayerSkipsTheDeadAndOnRequestTheHidden()
    {
        Host();
        // The peer stands at (1, 0, 5), about 5.1 units from the query point (0, 0, 10).
        Do("peer join", "peer move 1 0 5");
        PlayerMovement peer = Game.Peer(1);
        Vector3 from = new Vector3(0, 0, 10);
        Assert.Same(peer.transform, BasicSpawner.Instance.GetNearestPlayer(from));
        peer.Kill();
        Assert.Same(Me.transform, BasicSpawner.Instance.GetNearestPlayer(from));
        Me.Hidden = true;
        // Passing false excludes hidden players, and the peer is dead, so no one is left.
        Assert.Null(BasicSpawner.Instance.GetNearestPlayer(from, false));
        // The default call still counts a hidden player.
        Assert.Same(Me.transform, BasicSpawner.Instance.GetNearestPlayer(from));
        // A peer's death alone must not end the mission.
        Assert.False(Saw("Message Text: MISSION FAILED"));
    }

    [Fact]
    public void ASecondDeathUnequipsOnlyThisMachinesOwnFirstPersonTools()
    {
        Host();
        Do("press E", "press F", "peer join");
        foreach (PlayerMovement player in new[] { Game.Peer(1), Me })
        {
            player.Kill();
            // The respawn RPC is private, so it is invoked by name.
            Call(player, "RPC_Respawn");
            player.Kill();
            // Only the local player's second death turns off the first-person torch; the peer's
            // does not.
            Assert.Equal(player == Game.Peer(1), Active("FP Torch"));
        }
    }

    [Fact]
    public void BeepIntervalClampsAtItsEndsAndInaccuracyFadesAsCasesAreCollected()
    {
        Host();
        var sensor = Me.GetComponent<ProximitySensorHandler>();
        float Interval(float distance) => (float)Call(sensor, "GetBeepInterval", distance);
        // At 10 units the interval sits at its lower end, 0.2.
        Assert.Equal(0.2f, Interval(10), 3);
        // At 40 units it sits at its upper end, 1.5.
        Assert.Equal(1.5f, Interval(40), 3);
        // 22.5 yields 0.85, halfway between 0.2 and 1.5.
        Assert.Equal(0.85f, Interval(22.5f), 3);
        Find<PropManager>().propsCollected = 3;
        // After three cases, 12.5 gives what 22.5 gave before.
        Assert.Equal(0.85f, Interval(12.5f), 3);
    }

    [Fact]
    public void TorchFlickersInItsWindowsAndGoesDarkWhenFlat()
    {
        Host();
        Do("press E", "press F");
        var flicker = Me.handObject.GetComponent<RandomFlicker>();
        var light = Me.handObject.GetComponent<Light>();
        // Each pair is a timer value and whether the torch should flicker there.
        foreach ((float timer, bool flickers) in new[] { (50.5f, true), (60f, false), (76f, true), (80f, false), (90f, true) })
        {
            SetProperty(Me, "torchTimer", timer);
            Do("wait 0.02");
            Assert.Equal(flickers, flicker.enabled);
            Assert.True(light.enabled);
        }
        // At 100 the battery is flat and the light goes out.
        SetProperty(Me, "torchTimer", 100f);
        Do("wait 0.02");
        Assert.False(light.enabled);
        // Switching off and on again lights the flat torch briefly.
        Do("press F", "wait 0.02", "press F");
        Assert.True(light.enabled);
        // After 1.1 seconds it is dark again.
        Do("wait 1.1");
        Assert.False(light.enabled);
    }

    [Fact]
    public void EquipmentBatteryDrainsOnlyWhileOnWithinZeroToOne()
    {
        Host();
        HeldEquipment sensor = Find<HeldEquipment>("Proximity Sensor");
        sensor.TurnOn();
        Do("wait 10");
        // Ten seconds switched on cost 0.25 of the charge.
        Assert.Equal(0.75f, sensor.BatteryLevel, 2);
        sensor.TurnOff();
        Do("wait 5");
        Assert.Equal(0.75f, sensor.BatteryLevel, 2);
        sensor.TurnOn();
        // Another 31 seconds would cost more than the 0.75 left, so the level stops at 0.
        Do("wait 31");
        Assert.Equal(0f, sensor.BatteryLevel);
        sensor.Charge();
        Do("wait 0.02");
        Assert.True(sensor.BatteryLevel > 0.99f);
    }

    [Fact]
    public void EarlyModifierHalvesUntilHalfTheCasesAreCollected()
    {
        Host();
        PropManager props = Find<PropManager>();
        // With nothing collected the modifier is 0.5.
        Assert.Equal(0.5f, PropManager.GetEarlyModifier());
        props.PropCollected();
        Assert.Equal(0.5f, PropManager.GetEarlyModifier());
        props.PropCollected();
        // After two cases, which is 0.4 of the total, it rises to 1.
        Assert.Equal(1f, PropManager.GetEarlyModifier());
        Assert.Equal(0.4f, PropManager.GetProportionPropsCollected());
    }

    [Fact]
    public void LingeringByTheSpecimensCaseMakesItLeave()
    {
        Host();
        Assert.True(Until(AlienAI.IsHiding, 15));
        PropState possessed = EngineHost.FindAll<PropState>().First(p => p.IsPossessed());
        // The player stops 3 units short of the possessed case.
        WalkTo(possessed.transform.position, 3);
        Assert.True(Until(() => !possessed.IsPossessed(), 13));
    }

    [Fact]
    public void CaptureRollsOnceTheBarIsAThirdFullAndAFailedRollLetsTheSpecimenEscape()
    {
        Host();
        Do("hold A 0.3", "press E");
        Assert.True(Until(AlienAI.IsHiding, 15));
        PropState possessed = EngineHost.FindAll<PropState>().First(p => p.IsPossessed());
        WalkTo(possessed.transform.position, 1.2f);
        // Seed 1 makes the capture roll fail.
        Do("seed 1", "press Fire");
        Assert.True(Until(() => Saw("Touching alien"), 0.1f));
        Do("wait 3.8");
        // At 3.8 seconds the bar has not yet filled far enough to roll.
        Assert.DoesNotContain(Printed, p => p.StartsWith("ROLLING"));
        Do("wait 0.4");
        // By 4.2 seconds exactly one roll has happened.
        Assert.Single(Printed, p => p.StartsWith("ROLLING"));
        Assert.True(Until(() => Saw("Message Text: SPECIMEN ESCAPED"), 3));
        // The escape clears possession, the box lock and the capture flag.
        Assert.False(possessed.IsPossessed() || possessed.boxLocked || AlienAI.IsCaptured);
    }
}
