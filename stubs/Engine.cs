// The engine's own entry, not Unity's: a host or a test registers the scenes' builders and runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace StandIn;

public static class Engine
{
    public static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
    public static int scene = -1;
    public static float time;
    internal static float deltaTime;
    internal static int next = -1;
    internal static readonly List<Transform> roots = new List<Transform>();
    internal static readonly HashSet<GameObject> kept = new HashSet<GameObject>();
    internal static readonly List<(MonoBehaviour owner, float due, Action act)> invokes = new List<(MonoBehaviour, float, Action)>();
    internal static readonly List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new List<(MonoBehaviour, IEnumerator)>();

    // Whether a scene load, an invoke, a coroutine, a tween, a request or an ad still waits.
    public static bool Pending => next >= 0 || invokes.Count > 0 || coroutines.Count > 0;

    // The active objects of the scene, parents before their children.
    public static IEnumerable<GameObject> Objects() => roots.ToArray().SelectMany(Walk);

    static IEnumerable<GameObject> Walk(Transform t) =>
        t.gameObject.activeSelf ? t.children.ToArray().SelectMany(Walk).Prepend(t.gameObject) : Enumerable.Empty<GameObject>();

    // Keeps a template (a prefab) out of the scene: it is neither shown nor run, its copies are.
    public static void Prefab(GameObject template) => roots.Remove(template.transform);

    // Destroys every object, kept ones too, and drops what waits.
    public static void Reset()
    {
        roots.ToList().ForEach(t => UnityEngine.Object.Destroy(t.gameObject));
        kept.Clear();
        invokes.Clear();
        coroutines.Clear();
        next = scene = -1;
        time = 0f;
    }

    // One frame: a pending scene load, then Start once and Update for each active behaviour, due invokes, coroutines.
    public static void Frame(float seconds)
    {
        deltaTime = seconds;
        time += seconds;
        if (next >= 0)
        {
            roots.Where(t => !kept.Contains(t.gameObject)).ToList().ForEach(t => UnityEngine.Object.Destroy(t.gameObject));
            scene = next;
            next = -1;
            if (scenes.TryGetValue(scene, out Action build)) build();
        }
        MonoBehaviour[] live = Objects().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray();
        foreach (MonoBehaviour behaviour in live.Where(b => !b.started))
        {
            behaviour.started = true;
            Call(behaviour, "Start");
        }
        foreach (MonoBehaviour behaviour in live.Where(b => !b.gameObject.destroyed)) Call(behaviour, "Update");
        foreach (var invoke in invokes.Where(i => i.due < time).ToList())
        {
            invokes.Remove(invoke);
            if (invoke.owner?.gameObject.destroyed != true) invoke.act();
        }
        foreach (var coroutine in coroutines.ToList())
        {
            if (coroutine.owner.gameObject.destroyed) coroutines.Remove(coroutine);
            else if (!(coroutine.routine.Current is WWW www && !www.isDone) && !coroutine.routine.MoveNext()) coroutines.Remove(coroutine);
        }
    }

    // Runs act on the first frame after the delay, unless its owner is destroyed first.
    internal static void Schedule(MonoBehaviour owner, float delay, Action act) => invokes.Add((owner, time + delay, act));

    // Calls a behaviour's method by its name, as Unity does, private ones too.
    internal static void Call(MonoBehaviour behaviour, string methodName) => behaviour.GetType()
        .GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        ?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
}
