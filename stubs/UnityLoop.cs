// Stand-in for Unity's engine (UnityEngine, UnityEngine.SceneManagement): the player loop,
// coroutines, scenes, Time, Application and Debug, and the host's API (Engine) that registers
// scenes and templates, steps frames, feeds input and resets the world. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        private static readonly Dictionary<(Type, string, Type), MethodInfo> messages = new Dictionary<(Type, string, Type), MethodInfo>();
        private static long made;
        private static int building;
        private static bool endOfFrame;
        internal static bool quitRequested;
        internal static int? pendingScene;
        internal static Scene activeScene;

        /// <summary>Input values that the host feeds, by action name, held until changed.</summary>
        public static readonly Dictionary<string, float> input = new Dictionary<string, float>();
        public static bool Running { get; private set; } = true;
        public static int Frame { get; private set; }

        /// <summary>Registers a scene under the next build index; its builder makes its objects.</summary>
        public static void RegisterScene(string name, Action build) => scenes.Add((name, build));

        /// <summary>A prefab template: it belongs to no scene, runs nothing and is found by no search.</summary>
        public static GameObject Template(string name)
        {
            var go = new GameObject(name) { template = true };
            objects.Remove(go);
            return go;
        }

        /// <summary>Clears every object, scene, coroutine, input and event between runs.</summary>
        public static void Reset()
        {
            objects.Clear(); components.Clear(); destroyQueue.Clear(); coroutines.Clear(); scenes.Clear();
            input.Clear(); InputSystem.InputAction.enabledActions.Clear();
            pendingScene = null; activeScene = default; Running = true; Frame = 0;
            Time.time = 0; quitRequested = false;
            SceneManager.sceneLoaded = null; Application.quitting = null;
            Random.InitState(1);
            BoltNetwork.Reset();
        }

        /// <summary>One frame of the player loop.</summary>
        public static void Step()
        {
            Frame++;
            Time.time += Time.deltaTime;
            Application.isPlaying = true;
            while (pendingScene is int index) LoadNow(index);
            InputSystem.InputAction.UpdateAll();
            foreach (var c in Snapshot()) {
                if (!c.started && Runs(c)) {
                    c.started = true;
                    c.Send("Start");
                }
            }
            // FixedUpdate runs exactly once per Step here, followed by one physics step, whereas
            // Unity runs it zero or more times per frame depending on how much real time has
            // passed against the fixed timestep.
            Call("FixedUpdate");
            Physics2D.Simulate();
            BoltNetwork.Tick();
            Call("Update");
            RunCoroutines(false);
            DestroyQueued();
            endOfFrame = true;
            RunCoroutines(true);
            endOfFrame = false;
            DestroyQueued();
            if (quitRequested) {
                Running = Application.isPlaying = false;
                Application.quitting?.Invoke();
            }
        }

        internal static IEnumerable<T> Live<T>() => components.Where(c => !c.destroyed && c.gameObject.activeInHierarchy).OfType<T>();
        private static List<Component> Snapshot() => components.ToList();
        private static bool Runs(Component c) => !c.destroyed && ((c as Behaviour)?.isActiveAndEnabled ?? c.gameObject.activeInHierarchy);

        private static void Call(string message)
        {
            foreach (var c in Snapshot()) {
                if (c.started && Runs(c)) c.Send(message);
            }
        }

        internal static void Send(Component c, string message, object[] args)
        {
            var key = (c.GetType(), message, args.FirstOrDefault()?.GetType());
            if (!messages.TryGetValue(key, out var method)) {
                for (var t = c.GetType(); t != null && method == null; t = t.BaseType) {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, args.Select(a => a.GetType()).ToArray(), null);
                }
                messages[key] = method;
            }
            try {
                method?.Invoke(c, args);
            }
            catch (TargetInvocationException e) {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        internal static void Attach(GameObject go, Component c)
        {
            c.gameObject = go;
            c.name = go.name;
            c.order = made++;
            go.components.Add(c);
            components.Add(c);
        }

        internal static IEnumerable<GameObject> Tree(GameObject go) => new[] { go }.Concat(go.transform.children.SelectMany(t => Tree(t.gameObject)));

        /// <summary>Awake and OnEnable, in the order the components were made, for what became active.</summary>
        internal static void Activate(params GameObject[] roots)
        {
            if (building > 0) return;
            foreach (var c in roots.Where(go => go.activeInHierarchy).SelectMany(Tree).SelectMany(g => g.components).OrderBy(c => c.order).ToList()) {
                if (c.destroyed || !c.gameObject.activeInHierarchy) continue;
                if (!c.awoken) {
                    c.awoken = true;
                    c.Send("Awake");
                }
                if (c is Behaviour b && b.enabled && !c.enableCalled && !c.destroyed) {
                    c.enableCalled = true;
                    c.Send("OnEnable");
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            var tree = Tree(go).ToList();
            foreach (var c in tree.SelectMany(g => g.components).Where(c => c.enableCalled).OrderBy(c => c.order)) {
                c.enableCalled = false;
                c.Send("OnDisable");
            }
            coroutines.RemoveAll(r => tree.Contains(r.owner.gameObject));
        }

        internal static T Copy<T>(T original, (Vector3 position, Quaternion rotation)? at) where T : Object
        {
            var source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            var root = CopyTree(source, map);
            root.name = source.name + "(Clone)";
            if (at is var (position, rotation)) {
                root.transform.localPosition = position;
                root.transform.localRotation = rotation;
            }
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform))) {
                var copy = (Component)pair.Value;
                for (var t = copy.GetType(); t != typeof(Component); t = t.BaseType) {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        if (f.GetValue(copy) is Object o && map.TryGetValue(o, out var mapped)) f.SetValue(copy, mapped);
                    }
                }
                copy.Cloned((Component)pair.Key, map);
            }
            Activate(root);
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (var c in source.components.Where(c => !(c is Transform) && !c.destroyed)) {
                var copy = c.Clone();
                copy.awoken = copy.enableCalled = copy.started = copy.destroyed = false;
                map[c] = copy;
                Attach(go, copy);
            }
            foreach (var child in source.transform.children) CopyTree(child.gameObject, map).transform.parent = go.transform;
            if (!source.activeSelf) go.SetActive(false);
            return go;
        }

        internal static void DestroyQueued()
        {
            var queue = destroyQueue.ToList();
            destroyQueue.Clear();
            foreach (var o in queue) DestroyNow(o);
        }

        private static void DestroyNow(Object o)
        {
            if (!o) return;
            var go = o as GameObject;
            var doomed = go != null ? Tree(go).SelectMany(g => g.components).ToList() : new List<Component> { (Component)o };
            foreach (var c in doomed.OrderBy(c => c.order)) c.Destroying();
            foreach (var c in doomed.Where(c => c.enableCalled).OrderBy(c => c.order)) {
                c.enableCalled = false;
                c.Send("OnDisable");
            }
            foreach (var c in doomed.Where(c => c.awoken).OrderBy(c => c.order)) c.Send("OnDestroy");
            foreach (var c in doomed) {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                components.Remove(c);
            }
            coroutines.RemoveAll(r => doomed.Contains(r.owner));
            if (go == null) return;
            foreach (var g in Tree(go).ToList()) {
                g.destroyed = true;
                objects.Remove(g);
            }
            go.transform.parent?.children.Remove(go.transform);
        }

        private static void LoadNow(int index)
        {
            pendingScene = null;
            foreach (var go in objects.Where(g => g.transform.parent is null && !g.kept).ToList()) DestroyNow(go);
            activeScene = new Scene { name = scenes[index].name };
            var first = objects.Count;
            building++;
            try {
                scenes[index].build();
            }
            finally {
                building--;
            }
            Activate(objects.Skip(first).Where(g => g.transform.parent is null).ToArray());
            SceneManager.sceneLoaded?.Invoke(activeScene, LoadSceneMode.Single);
        }

        internal static int SceneIndex(string name) => scenes.FindIndex(s => s.name == name);

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        private static void RunCoroutines(bool atEndOfFrame)
        {
            foreach (var co in coroutines.ToList()) {
                if (co.done || !coroutines.Contains(co)) continue;
                var later = Frame > co.yieldFrame;
                var ready = co.wait switch {
                    WaitForEndOfFrame _ => atEndOfFrame && (later || !co.yieldedAtEnd),
                    _ when atEndOfFrame || !later => false,
                    WaitForSeconds w => Time.time >= w.until,
                    WaitUntil w => w.predicate(),
                    Coroutine c => c.done,
                    _ => true,
                };
                if (ready) Advance(co);
            }
        }

        /// <summary>Runs a coroutine until it yields something to wait for, or ends.</summary>
        private static void Advance(Coroutine co)
        {
            while (true) {
                co.wait = null;
                if (co.stack.Count == 0 || co.owner.destroyed) {
                    co.done = true;
                    coroutines.Remove(co);
                    return;
                }
                var top = co.stack.Peek();
                if (!top.MoveNext()) {
                    co.stack.Pop();
                    continue;
                }
                switch (top.Current) {
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    case WaitUntil w when w.predicate():
                        continue;
                    case WaitForSeconds w:
                        w.until = Time.time + w.seconds;
                        break;
                }
                co.wait = top.Current;
                co.yieldFrame = Frame;
                co.yieldedAtEnd = endOfFrame;
                return;
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int yieldFrame;
        internal bool done, yieldedAtEnd;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float until;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// deltaTime is always 0.02 in this stub, so every Step moves Time.time forward by exactly
        /// 0.02 seconds, while in Unity deltaTime is the measured length of the last frame.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
        /// <summary>
        /// fixedDeltaTime is a constant here and has no setter, unlike Unity, where it defaults to
        /// 0.02 but can be assigned.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
    }

    public static class Application
    {
        public static bool isPlaying { get; internal set; }
        public static Action quitting;
        /// <summary>
        /// Quit only sets a flag here, so the current Step runs to its end, then Running turns
        /// false and quitting is raised; in the Unity editor, Application.Quit is ignored.
        /// </summary>
        public static void Quit() => Engine.quitRequested = true;
    }

    public static class Debug
    {
        /// <summary>
        /// Log and LogWarning only write one line to standard output here, while Unity also sends
        /// them to its log and console with a stack trace.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    public static class LayerMask
    {
        private static readonly Dictionary<string, int> layers = new Dictionary<string, int> {
            ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5,
        };

        public static int NameToLayer(string name)
        {
            // A name that is not in the table gets a new layer here, where Unity returns -1. With
            // the five built-in entries, the first unknown name gets 8 + 5 - 5 = 8, the next gets
            // 9, and so on.
            if (!layers.TryGetValue(name, out var layer)) layers[name] = layer = 8 + layers.Count - 5;
            return layer;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static Action<Scene, LoadSceneMode> sceneLoaded;
        public static void LoadScene(int index) => Engine.pendingScene = index;
        /// <summary>
        /// A name that was never registered gives index -1 here, so the next Step throws when it
        /// indexes the scene list, where Unity logs an error and loads nothing.
        /// </summary>
        public static void LoadScene(string name) => LoadScene(Engine.SceneIndex(name));
        public static Scene GetActiveScene() => Engine.activeScene;
    }
}
