// Stand-in for the Unity engine, which can't be had here: only the members the game's scripts call.
// StandIn.Engine (Engine.cs) is not Unity's: it runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using StandIn;

namespace UnityEngine;

/// <summary>
/// Has only x and y, unlike Unity's Vector3, which also has z.
/// </summary>
public struct Vector3
{
    public float x, y;
    public Vector3(float x, float y) => (this.x, this.y) = (x, y);
}

public class Object
{
    public virtual string name { get; set; }

    // Copies a GameObject with its children and components under the parent.
    public static T Instantiate<T>(T original, Transform parent) where T : Object
    {
        // Only a GameObject can be copied here, while Unity also copies components. The Transform
        // is not copied, so the copy's localPosition starts at zero. Fields are copied shallowly,
        // without Unity's remapping of references into the copied hierarchy.
        GameObject source = original as GameObject, copy = new GameObject(source.name);
        copy.SetActive(source.activeSelf);
        copy.transform.parent = parent;
        foreach (Component component in source.components.Where(c => !(c is Transform)))
        {
            copy.Add(component.Clone());
        }
        foreach (Transform child in source.transform.children)
        {
            Instantiate(child.gameObject, copy.transform);
        }
        return (T)(Object)copy;
    }

    // Takes the object out of the scene at once; its invokes and coroutines stop.
    public static void Destroy(Object obj)
    {
        // Unity destroys after the current Update loop rather than at once. Passing a component
        // here throws, because it must be a GameObject.
        GameObject gameObject = (GameObject)obj;
        gameObject.transform.siblings.Remove(gameObject.transform);
        gameObject.Kill();
    }

    public static void DontDestroyOnLoad(Object target) => Engine.kept.Add((GameObject)target);
}

public sealed class GameObject : Object
{
    /// <summary>
    /// Null until set, unlike Unity's default "Untagged". FindGameObjectWithTag gives null for any
    /// tag that matches nothing, whereas Unity throws for a tag that is not defined.
    /// </summary>
    public string tag;
    internal readonly List<Component> components = new List<Component>();
    internal bool destroyed;

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        Engine.roots.Add(transform);
    }

    public Transform transform { get; }
    public bool activeSelf { get; private set; } = true;
    public void SetActive(bool value) => activeSelf = value;
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public static GameObject FindGameObjectWithTag(string tag) => Engine.Objects().FirstOrDefault(g => g.tag == tag);

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T();
        Add(component);
        return component;
    }

    internal void Add(Component component)
    {
        component.gameObject = this;
        components.Add(component);
    }

    internal void Kill()
    {
        destroyed = true;
        transform.children.ForEach(child => child.gameObject.Kill());
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public override string name
    {
        get => gameObject.name;
        set => gameObject.name = value;
    }

    internal Component Clone()
    {
        Component copy = (Component)MemberwiseClone();
        if (copy is MonoBehaviour behaviour) behaviour.started = false;
        return copy;
    }
}

public class Transform : Component
{
    internal readonly List<Transform> children = new List<Transform>();
    Transform parentTransform;
    public Vector3 localPosition;
    // One scale for both axes: the host sets the UI root's.
    public float localScale = 1f;

    internal List<Transform> siblings => parentTransform?.children ?? Engine.roots;
    float scale => parentTransform == null ? localScale : parentTransform.scale * localScale;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];

    public Transform parent
    {
        get => parentTransform;
        set
        {
            // The local position is kept, unlike Unity's parent setter, which keeps the world
            // position.
            siblings.Remove(this);
            parentTransform = value;
            siblings.Add(this);
        }
    }

    // The parent's position plus the parent's scale times localPosition.
    public Vector3 position
    {
        get
        {
            if (parentTransform == null) return localPosition;
            Vector3 origin = parentTransform.position;
            return new Vector3(origin.x + parentTransform.scale * localPosition.x, origin.y + parentTransform.scale * localPosition.y);
        }
        set
        {
            Vector3 origin = parentTransform?.position ?? new Vector3(0f, 0f);
            float s = parentTransform?.scale ?? 1f;
            localPosition = new Vector3((value.x - origin.x) / s, (value.y - origin.y) / s);
        }
    }
}

public class MonoBehaviour : Component
{
    internal bool started;

    public static void print(object message) => Console.WriteLine(message);
    public void Invoke(string methodName, float time) => Engine.Schedule(this, time, () => Engine.Call(this, methodName));
    public void CancelInvoke() => Engine.invokes.RemoveAll(i => i.owner == this);

    // Runs to the first yield now, then on later frames: null waits a frame, a WWW its response.
    public void StartCoroutine(IEnumerator routine)
    {
        if (routine.MoveNext()) Engine.coroutines.Add((this, routine));
    }
}

public class AudioSource : Component
{
    public bool isPlaying { get; private set; }
    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;
}

// Kept in the file that the setting PLAYERPREFS names (playerprefs.txt by default): key, i or s, value, a line.
public static class PlayerPrefs
{
    static Dictionary<string, object> values;
    static string file => Environment.GetEnvironmentVariable("PLAYERPREFS") ?? "playerprefs.txt";

    static Dictionary<string, object> Values => values ??= (File.Exists(file) ? File.ReadAllLines(file) : new string[0])
        .Select(line => line.Split('\t', 3)).ToDictionary(f => f[0], f => f[1] == "i" ? (object)int.Parse(f[2]) : f[2]);

    static void Set(string key, object value)
    {
        Values[key] = value;
        File.WriteAllLines(file, values.Select(v => v.Key + "\t" + (v.Value is int ? "i" : "s") + "\t" + v.Value));
    }

    public static bool HasKey(string key) => Values.ContainsKey(key);
    public static int GetInt(string key) => Values.TryGetValue(key, out object value) && value is int i ? i : 0;
    public static string GetString(string key) => Values.TryGetValue(key, out object value) && value is string s ? s : "";
    public static void SetInt(string key, int value) => Set(key, value);
    public static void SetString(string key, string value) => Set(key, value);

    public static void DeleteAll()
    {
        Values.Clear();
        File.WriteAllText(file, "");
    }
}

public static class Random
{
    static readonly System.Random random = new System.Random();
    /// <summary>
    /// NextSingle never returns 1, whereas Unity's Random.value can be 1.
    /// </summary>
    public static float value => random.NextSingle();
}

public static class Mathf
{
    public static int FloorToInt(float f) => (int)Math.Floor(f);
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    public static void LogError(object message) => Console.WriteLine("Error: " + message);
}

public static class Application
{
    public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
}

public class WWWForm
{
    internal readonly Dictionary<string, string> fields = new Dictionary<string, string>();
    public void AddField(string fieldName, string value) => fields[fieldName] = value;
    public void AddField(string fieldName, int i) => fields[fieldName] = i.ToString();
}

// Posts the form's fields over HTTP. The setting GAME_SERVER takes the place of the scheme and host of the URL.
public class WWW
{
    static readonly HttpClient http = new HttpClient();
    readonly Task<string> request;

    public WWW(string url, WWWForm form)
    {
        string server = Environment.GetEnvironmentVariable("GAME_SERVER");
        request = Post(string.IsNullOrEmpty(server) ? url : server.TrimEnd('/') + new Uri(url).PathAndQuery, form);
    }

    static async Task<string> Post(string url, WWWForm form)
    {
        HttpResponseMessage response = await http.PostAsync(url, new FormUrlEncodedContent(form.fields));
        return await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
    }

    public bool isDone => request.IsCompleted;
    public string error => request.IsFaulted ? request.Exception.InnerException.Message : null;
    public string text => request.Result;
}
