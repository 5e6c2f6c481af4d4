/*
 * Keeps the PropState children and hiding spots of a level and counts collected props. Only the
 * state authority writes the networked counts, and the other peers read them. The static helpers
 * work through the most recently spawned instance. Progress scales gameplay through an early-game
 * modifier and a squared action chance. Render starts the music once any prop has been collected.
 */
using Fusion;
using System.Collections.Generic;
using UnityEngine;

public class PropManager : NetworkBehaviour
{
    public PropState[] props;
    public Transform[] hidingSpots;

    [Networked] 
    public int propsCollected {get; set;}
    [Networked] 
    public int totalProps {get; set;}

    ChangeDetector _changeDetector;

    static PropManager current;
    public override void Spawned() {
        current = this;
        // Props are gathered from the children at spawn, so props added later are not included.
        props = GetComponentsInChildren<PropState>();

        // Only the state authority writes the counts; clients receive them over the network.
        if(HasStateAuthority) {
            totalProps = props.Length;
            propsCollected = 0;
        }

        _changeDetector = GetChangeDetector(ChangeDetector.Source.SimulationState);
    }

    public Transform GetRandomHidingSpot() {
        return hidingSpots[Random.Range(0, hidingSpots.Length)];
    }

    /// <summary>
    /// Reports whether any prop has no players nearby and is not sterilized; unlike
    /// GetRandomAvailableProp, possession is not checked. On peers without state authority it
    /// returns false.
    /// </summary>
    public bool HasAvailableProps() {
        if(HasStateAuthority) {
            for (int i = 0; i < props.Length; i++)
            {
                if(props[i].PlayersInProximity() == false && props[i].IsSterilized == false) {
                    return true;
                }
            }
        }else {
            Debug.LogError("Problem");
        }

        return false;
    }

    public PropState GetRandomAvailableProp() {
        List<PropState> availableProps = new List<PropState>();

        for (int i = 0; i < props.Length; i++)
        {
            if(props[i].PlayersInProximity() == false && props[i].IsPossesed == false && !props[i].IsSterilized)
            {
                availableProps.Add(props[i]);
            }
        }

        // Returns null when every prop is excluded.
        if(availableProps.Count == 0) {
            return null;
        }else {
            int rng = Random.Range(0, availableProps.Count);
            return availableProps[rng];
        }
    }

    public void PropCollected() {
        if(HasStateAuthority) {
            propsCollected++;
        }
    }

    /// <summary>
    /// Returns 0.5 until half the props, rounded, are collected, and 1 after that: with 6 props it
    /// is 0.5 for 0 to 2 collected.
    /// </summary>
    public static float GetEarlyModifier() {
        if(current.propsCollected < Mathf.RoundToInt(current.props.Length / 2f)) {
            return 0.5f;
        }
        return 1f;
    }

    /// <summary>
    /// Fraction of props collected, such as 3 of 6 giving 0.5.
    /// </summary>
    public static float GetProportionPropsCollected() {
        return (float)current.propsCollected / current.props.Length;
    }

    /// <summary>
    /// Scales a chance by the square of progress: 0.8 with 3 of 6 collected gives 0.8 × 0.25 = 0.2,
    /// and 0 before any prop is collected.
    /// </summary>
    public float GetActionChance(float chance) {
        return chance * Mathf.Pow((float)propsCollected / totalProps, 2f); // do funny math
    }

    public override void Render() {
        foreach (var change in _changeDetector.DetectChanges(this))
        {
            switch (change) {
                // Reacts only when the networked count changes, and requests music once it is
                // above zero.
                case nameof(propsCollected):
                    if(propsCollected > 0) {
                        MusicManager.RequestMusic(true);
                    }
                    break;
            }
        }
    }
}
