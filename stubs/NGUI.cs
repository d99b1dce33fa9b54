// Stand-in for NGUI, the UI library that no registry serves: only the members the game's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using StandIn;
using UnityEngine;

public class DoNotObfuscateNGUI : Attribute { }

public class UIInput : MonoBehaviour { public string value = ""; }

public class UILabel : MonoBehaviour { public string text = ""; }

public class UISprite : MonoBehaviour { public string spriteName = ""; }

public class UITable : MonoBehaviour
{
    // Lays the active children out in rows, one under the other.
    public void Reposition()
    {
        int row = 0;
        foreach (Transform child in transform.children)
        {
            if (child.gameObject.activeSelf) child.localPosition = new Vector3(0f, -100f * row++);
        }
    }
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public VoidDelegate onClick;
    public static UIEventListener Get(GameObject go) => go.GetComponent<UIEventListener>() ?? go.AddComponent<UIEventListener>();
}

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch { public GameObject current; }
    // What was clicked last: the host sets it.
    public static MouseOrTouch currentTouch = new MouseOrTouch();
}

public class EventDelegate { public delegate void Callback(); }

// Moves the object's alpha towards the given one over the frames, then calls what AddOnFinished gave it, once.
public class TweenAlpha : MonoBehaviour
{
    public float value = 1f;
    float from, to, duration, elapsed;
    readonly List<EventDelegate.Callback> finished = new List<EventDelegate.Callback>();

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha tween = go.GetComponent<TweenAlpha>() ?? go.AddComponent<TweenAlpha>();
        bool running = tween.elapsed < tween.duration;
        (tween.from, tween.to, tween.duration, tween.elapsed) = (tween.value, alpha, duration, 0f);
        // As in NGUI, no duration sets the alpha at once and stops the tween without its callbacks.
        if (duration <= 0f) tween.value = alpha;
        else if (!running) tween.StartCoroutine(tween.Run());
        return tween;
    }

    IEnumerator Run()
    {
        while (elapsed < duration)
        {
            yield return null;
            if (elapsed >= duration) yield break;
            elapsed += Engine.deltaTime;
            value = from + (to - from) * Math.Min(1f, elapsed / duration);
            if (elapsed < duration) continue;
            EventDelegate.Callback[] callbacks = finished.ToArray();
            finished.Clear();
            Array.ForEach(callbacks, callback => callback());
        }
    }

    public void AddOnFinished(EventDelegate.Callback callback) => finished.Add(callback);
}
