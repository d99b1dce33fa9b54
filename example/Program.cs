// The example: does Unity's part for the game's scripts. It starts the game server's stand-in, builds scenes 0 and 1
// as the Unity scenes would, runs the frames in real time and takes the player's clicks as typed commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Builds scenes 0 and 1 as plain objects and fills the public fields of their scripts, init and
/// start. Engine.Frame runs a builder right after it destroys the previous scene's unkept roots, so
/// every object exists before any Start is called in that same frame.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        Engine.scenes[0] = BuildInit;
        Engine.scenes[1] = BuildStart;
    }

    /// <summary>
    /// A new object starts as a root in Engine.roots, and giving it a parent moves its transform
    /// into the parent's children. An inactive object hides its whole subtree from Engine.Objects,
    /// so none of it is printed, clicked or given Start and Update until the script activates it.
    /// </summary>
    static GameObject Make(string name, GameObject parent = null, bool active = true)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Returns the added component rather than the object, so callers that need the object read its
    /// gameObject.
    /// </summary>
    static T Make<T>(string name, GameObject parent = null, bool active = true) where T : Component, new() =>
        Make(name, parent, active).AddComponent<T>();

    // A template kept out of the scene, its first child a sprite when it has one, the others labels.
    static GameObject Prefab(string name, string sprite, params string[] labels)
    {
        // Engine.Prefab takes the template out of the roots. Children added later hang under it
        // and stay out of the scene with it, while copies made by Instantiate are live.
        GameObject template = Make(name);
        Engine.Prefab(template);
        if (sprite != null) Make<UISprite>(sprite, template);
        foreach (string label in labels) Make<UILabel>(label, template);
        return template;
    }

    // A window starts closed; its close button, named after it, calls closew as the scene's button does.
    static GameObject Window(string name, GameObject root, start script)
    {
        GameObject window = Make(name, root, false);
        // The listener ignores its argument. Program.Command stores the clicked button in
        // UICamera.currentTouch.current just before it calls this listener.
        UIEventListener.Get(Make("close" + name, window)).onClick = go => script.closew();
        return window;
    }

    static void BuildInit()
    {
        init script = Make<init>("init");
        script.logo = Make("logo");
        // The two texts, the background and the nickname row start hidden so the intro can show
        // them.
        script.t1 = Make("t1", null, false);
        script.t2 = Make("t2", null, false);
        script.bg1 = Make("bg1", null, false);
        script.nickinput = Make("nickinput", null, false);
        // The input lies under the hidden nickinput, so until the intro shows that row, "type"
        // finds no active UIInput and First throws.
        script.nick = Make<UIInput>("nick", script.nickinput);
        script.model = Make("model");
        // FindGameObjectWithTag finds the player's object through this tag, but only while the
        // object is active.
        script.model.tag = "model";
        script.model.AddComponent<person>();
        // The music source sits on the same object as person.
        script.music = script.model.AddComponent<AudioSource>();
    }

    static void BuildStart()
    {
        start script = Make<start>("start");
        GameObject root = Make("UI Root");
        // NGUI's UIRoot scales the UI by 2 / screen height.
        root.transform.localScale = 2f / 1080f;
        script.cloudlist = new List<GameObject>();
        for (int i = 0; i < 3; i++)
        {
            GameObject cloud = Make<UISprite>("cloud" + i, root).gameObject;
            // The three clouds start at local x -600, -100 and 400, all at y 300.
            cloud.transform.localPosition = new Vector3(-600f + 500f * i, 300f);
            script.cloudlist.Add(cloud);
        }
        script.kjw = Window("kjw", root, script);
        // UITable.Reposition stacks its active children 100 units apart, putting row n at y -100n.
        script.kjroot = Make<UITable>("kjroot", script.kjw).gameObject;
        script.point = Make<UILabel>("point", script.kjw);
        script.kjmodel = Prefab("kjmodel", "icon");
        // The children of an upgrade row come in the order icon, button, des, cost, level, so
        // indices 2 to 4 are its three labels.
        Make("button", script.kjmodel);
        Array.ForEach(new[] { "des", "cost", "level" }, label => Make<UILabel>(label, script.kjmodel));
        script.phnw = Window("phnw", root, script);
        script.phbroot = Make<UITable>("phbroot", script.phnw).gameObject;
        script.num = Make<UILabel>("num", script.phnw);
        script.mark = Make<UILabel>("mark", script.phnw);
        // Leaderboard rows have no sprite, so rank, money and nick are children 0, 1 and 2.
        script.phbmodel = Prefab("phbmodel", null, "rank", "money", "nick");
        script.cjw = Window("cjw", root, script);
        script.cjroot = Make<UITable>("cjroot", script.cjw).gameObject;
        // In an achievement row the icon is child 0 and state is child 1.
        script.cjmodel = Prefab("cjmodel", "icon", "state");
        script.cjw2 = Window("cjw2", root, script);
        script.cj2 = Make<UISprite>("cj2", script.cjw2).gameObject;
        script.mew = Window("mew", root, script);
        script.meroot = Make("meroot", script.mew);
        script.meheart = Prefab("meheart", "heart");
        // The log and the mask start hidden.
        script.log = Make<UILabel>("log", root, false);
        script.mask = Make("mask", root, false);
    }
}

public static class Program
{
    public static void Main()
    {
        // When GAME_SERVER is unset, this starts a GameServer on loopback and points GAME_SERVER
        // at it. The server keeps its players in GAME_SERVER_DATA, or in gameserver.json. WWW then
        // uses that address in place of each request's scheme and host. A GAME_SERVER that is
        // already set is left as it is.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_SERVER")))
            Environment.SetEnvironmentVariable("GAME_SERVER", new GameServer(Environment.GetEnvironmentVariable("GAME_SERVER_DATA") ?? "gameserver.json").Url);
        Scenes.Register();
        // This only records the index; the first Engine.Frame builds scene 0.
        SceneManager.LoadScene(0);
        ConcurrentQueue<string> typed = new ConcurrentQueue<string>();
        bool ended = false;
        // Console.ReadLine blocks, so a background thread reads the lines into a queue that the
        // frame loop drains. ended marks the end of input, and IsBackground keeps the thread from
        // holding the process open after Main returns.
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) typed.Enqueue(line);
            ended = true;
        }) { IsBackground = true }.Start();
        Stopwatch clock = Stopwatch.StartNew();
        bool busy = true;
        // Loading scene 2 ends the loop; no builder is registered for it.
        while (Engine.scene != 2)
        {
            // Each frame gets the real seconds since the previous one: about 15 ms of sleep plus
            // the time the frame's own work takes.
            Engine.Frame((float)clock.Elapsed.TotalSeconds);
            clock.Restart();
            // At most one command runs per frame, and the screen is printed after each one.
            if (typed.TryDequeue(out string command))
            {
                Command(command);
                Screen();
            }
            else if (busy && !Engine.Pending) Screen();
            else if (ended && !Engine.Pending) return;
            busy = Engine.Pending;
            Thread.Sleep(15);
        }
        Console.WriteLine("Scene 2, the game itself, is not in this code.");
    }

    // A handler's name on the scene's script (with a text for one that takes it), "type TEXT" or "click NAME".
    public static void Command(string line)
    {
        // The line splits into at most two parts: the first word, and the rest with its spaces
        // kept. So "type" alone sets the input to "".
        string[] words = line.Trim().Split(' ', 2);
        if (words[0] == "type")
        {
            // Fills the first active UIInput, searching parents before children.
            Engine.Objects().Select(g => g.GetComponent<UIInput>()).First(i => i != null).value = words.Length > 1 ? words[1] : "";
        }
        else if (words[0] == "click")
        {
            // Takes the first active object of that name, parents first, so a hidden object can't
            // be clicked.
            GameObject clicked = Engine.Objects().FirstOrDefault(g => g.name == words[1]);
            // The field is set before the call, and it is null when nothing matched.
            UICamera.currentTouch.current = clicked;
            if (clicked?.GetComponent<UIEventListener>()?.onClick is UIEventListener.VoidDelegate onClick) onClick(clicked);
            else Console.WriteLine("Nothing to click: " + words[1]);
        }
        else Handle(words);
    }

    static void Handle(string[] words)
    {
        // The cast lets ?? choose between the two script types. The script used is on the first
        // active object that carries start, or else init.
        MonoBehaviour script = Engine.Objects().Select(g => (MonoBehaviour)g.GetComponent<start>() ?? g.GetComponent<init>()).FirstOrDefault(s => s != null);
        // Looks for a public method of exactly that name whose parameters are all strings, one for
        // each word after the name. Because the line splits in two, that means at most one
        // parameter; "cancle", for example, finds a method with none.
        MethodInfo handler = script?.GetType().GetMethods().FirstOrDefault(m => m.Name == words[0]
            && m.GetParameters().Length == words.Length - 1 && m.GetParameters().All(p => p.ParameterType == typeof(string)));
        // A handler's return value is printed. A void handler gives null, so nothing is printed.
        object result = handler == null ? "No such command here: " + words[0] : handler.Invoke(script, words.Skip(1).ToArray());
        if (result != null) Console.WriteLine(result);
    }

    // The active objects with their alpha, label texts, sprite names and local x, and the input's value.
    static void Screen()
    {
        Console.WriteLine("---- scene " + Engine.scene);
        foreach (GameObject g in Engine.Objects())
        {
            string line = g.name;
            // Two spaces per ancestor show the nesting.
            for (Transform t = g.transform.parent; t != null; t = t.parent) line = "  " + line;
            if (g.GetComponent<TweenAlpha>() is TweenAlpha tween) line += $" alpha {tween.value:0.00}";
            if (g.GetComponent<UILabel>() is UILabel label) line += " \"" + label.text + "\"";
            if (g.GetComponent<UISprite>() is UISprite sprite) line += $" [{sprite.spriteName}] x {g.transform.localPosition.x:0.0}";
            if (g.GetComponent<UIInput>() is UIInput input) line += " <" + input.value + ">";
            Console.WriteLine(line);
        }
    }
}
