using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts the example's Main Scene afresh and plays it through the example's
/// commands, as a player at the console would.</summary>
public abstract class Session
{
    protected readonly List<string> Printed = new List<string>();

    protected Session()
    {
        Game.Print = Printed.Add;
        Game.Start();
        EngineHost.Output = Printed.Add;
    }

    protected static void Do(params string[] commands)
    {
        foreach (string command in commands) Game.Do(command);
    }

    protected static void Host(string name = "ann", int seed = 2) =>
        Do($"seed {seed}", "wait 0.2", $"type name {name}", "click Host", "wait 0.5");

    protected static PlayerMovement Me => Game.LocalPlayer;
    protected static string Text(string name) => Find<TMP_Text>(name).text;
    protected static bool Active(string name) => EngineHost.FindAll<Transform>().Any(t => t.name == name && t.gameObject.activeInHierarchy);
    protected static T Find<T>(string name = null) => EngineHost.FindAll<T>().First(c => name == null || (c as Component).name == name);
    protected bool Saw(string line) => Printed.Any(p => p.EndsWith(line));

    /// <summary>Runs frames until the condition holds or the time is up; returns whether it held.</summary>
    protected static bool Until(Func<bool> condition, float seconds)
    {
        for (float t = 0; t < seconds && !condition(); t += EngineHost.FrameTime) Game.Frame();
        return condition();
    }

    /// <summary>Turns the local player toward the point and walks there, stopping short by the given distance.</summary>
    protected static void WalkTo(Vector3 target, float shortBy = 0)
    {
        Face(target);
        Vector3 to = target - Me.transform.position;
        to.y = 0;
        float distance = to.magnitude - shortBy;
        if (distance > 0) Do($"hold W {distance / 5f}");
    }

    protected static void Face(Vector3 target)
    {
        Vector3 to = target - Me.transform.position;
        double yaw = Math.Atan2(to.x, to.z) * 180 / Math.PI - Me.transform.rotation.eulerAngles.y;
        Do($"look {((yaw % 360 + 540) % 360 - 180).ToString(System.Globalization.CultureInfo.InvariantCulture)} 0");
    }

    protected static object Call(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);

    protected static void SetProperty(object target, string property, object value) =>
        target.GetType().GetProperty(property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
}
