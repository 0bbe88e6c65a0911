// Stand-in for the Unity engine: the player loop (lifecycle, coroutines, Invoke, SendMessage), Time and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// The stand-in's own surface: one static world driven frame by frame by Main and the tests.
    /// Frame order: time; pending scene load; NextFrame actions; Start; Update; coroutines waiting on
    /// null or WaitForSeconds; due Invokes; WaitForEndOfFrame coroutines; per-frame input cleared.
    /// </summary>
    public static class EngineLoop
    {
        public static string ResourcesRoot = Path.Combine(AppContext.BaseDirectory, "Resources");

        // Float game time summed frame by frame can fall a hair short of a deadline; this absorbs it.
        private const double TimeEpsilon = 1e-5;

        internal static readonly List<GameObject> World = new List<GameObject>();
        internal static double now;
        internal static int frameCount;
        internal static string activeScene = "";
        internal static string pendingScene;

        private static readonly List<GameObject> pending = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour Owner, string Method, double Due)> invokes = new List<(MonoBehaviour, string, double)>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
        private static readonly Dictionary<string, GameObject> prefabAssets = new Dictionary<string, GameObject>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static List<Action> nextFrame = new List<Action>();
        private static int buildDepth;
        private static bool assetMode;
        private static bool atEndOfFrame;

        /// <summary>Wipes the world and every piece of engine state (no OnDestroy runs).</summary>
        public static void Reset()
        {
            foreach (GameObject go in World.Concat(prefabAssets.Values.SelectMany(asset => Subtree(asset))))
            {
                MarkDestroyed(go);
            }
            World.Clear();
            pending.Clear();
            coroutines.Clear();
            invokes.Clear();
            scenes.Clear();
            prefabBuilders.Clear();
            prefabAssets.Clear();
            nextFrame.Clear();
            buildDepth = 0;
            assetMode = false;
            atEndOfFrame = false;
            now = 0;
            frameCount = 0;
            Time.deltaTime = 0;
            activeScene = "";
            pendingScene = null;
            Resources.Clear();
            PlayerPrefs.DeleteAll();
            Input.Clear();
            Application.Reset();
            Screen.width = 1080;
            Screen.height = 1920;
            GUIUtility.systemCopyBuffer = "";
            EventSystem.current = null;
            EventSystem.PointerOverGameObject = false;
            AndroidJavaClass.ClearStatics();
        }

        /// <summary>The builder creates the scene's objects; Awake runs on all of them once it returns.</summary>
        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        /// <summary>Resources.Load(path) gives the prefab asset; Instantiate(asset) runs the builder again in the world.</summary>
        public static void RegisterPrefab(string path, Func<GameObject> build)
        {
            prefabBuilders[path] = build;
            prefabAssets.Remove(path);
        }

        /// <summary>The prefab asset registered under the path (built once, outside the world, no lifecycle), or null.</summary>
        public static GameObject Prefab(string path)
        {
            if (prefabAssets.TryGetValue(path, out GameObject asset))
            {
                return asset;
            }
            if (!prefabBuilders.TryGetValue(path, out Func<GameObject> build))
            {
                return null;
            }
            bool wasAssetMode = assetMode;
            assetMode = true;
            try
            {
                asset = build();
            }
            finally
            {
                assetMode = wasAssetMode;
            }
            asset.prefabPath = path;
            prefabAssets[path] = asset;
            return asset;
        }

        /// <summary>Runs at the start of the next Frame, after a pending scene load and before Start/Update.</summary>
        public static void NextFrame(Action action)
        {
            nextFrame.Add(action);
        }

        public static void Frame(float deltaTime)
        {
            frameCount++;
            Time.deltaTime = deltaTime;
            now += deltaTime;
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                LoadNow(scene);
            }
            List<Action> actions = nextFrame;
            nextFrame = new List<Action>();
            foreach (Action action in actions)
            {
                action();
            }
            RunStarts();
            foreach (MonoBehaviour b in Behaviours().Where(b => b.started && Runnable(b)).ToArray())
            {
                if (Runnable(b))
                {
                    // Update is the only per-frame message this loop sends, and it never sends
                    // OnEnable or OnDisable, whereas Unity also sends LateUpdate, FixedUpdate,
                    // OnEnable and OnDisable.
                    CallMessage(b, "Update");
                }
            }
            ResumeCoroutines(false);
            RunInvokes();
            ResumeCoroutines(true);
            Input.EndFrame();
        }

        /// <summary>Runs frames of `deltaTime` until `seconds` of game time have passed.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            if (deltaTime <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(deltaTime));
            }
            double elapsed = 0;
            while (elapsed < seconds - TimeEpsilon)
            {
                Frame(deltaTime);
                elapsed += deltaTime;
            }
        }

        // ---- object lifecycle ----

        internal static void Register(GameObject go)
        {
            if (assetMode)
            {
                go.isAsset = true;
                return;
            }
            World.Add(go);
            if (buildDepth > 0)
            {
                go.pending = true;
                pending.Add(go);
            }
        }

        /// <summary>Objects created inside `build` wait for it to finish; then Awake runs on each in creation order.</summary>
        private static void Build(Action build)
        {
            buildDepth++;
            try
            {
                build();
            }
            finally
            {
                buildDepth--;
            }
            if (buildDepth > 0)
            {
                return;
            }
            GameObject[] created = pending.ToArray();
            pending.Clear();
            foreach (GameObject go in created)
            {
                go.pending = false;
            }
            foreach (GameObject go in created)
            {
                WakeComponents(go);
            }
        }

        internal static T Instantiate<T>(T original) where T : Object
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            // Only prefab assets from RegisterPrefab can be cloned here, whereas Unity's
            // Instantiate copies any object, including scene objects and single components.
            if (!(original is GameObject asset) || asset.prefabPath == null || !prefabBuilders.ContainsKey(asset.prefabPath))
            {
                throw new NotSupportedException("The engine stand-in instantiates registered prefab assets only: " + original.name);
            }
            GameObject root = null;
            Build(() => root = prefabBuilders[asset.prefabPath]());
            return (T)(Object)root;
        }

        internal static void Wake(MonoBehaviour b)
        {
            GameObject go = b.gameObject;
            if (b.awoken || b.destroyed || go.pending || go.isAsset || !go.activeInHierarchy)
            {
                return;
            }
            b.awoken = true;
            b.StateChanged();
            CallMessage(b, "Awake");
        }

        private static void WakeComponents(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour b)
                {
                    Wake(b);
                }
            }
        }

        private static void WakeTree(GameObject go)
        {
            WakeComponents(go);
            foreach (Transform child in go.transform.children.ToArray())
            {
                WakeTree(child.gameObject);
            }
        }

        /// <summary>After activation or re-parenting: wake what became active, stop coroutines of what became inactive.</summary>
        internal static void ActivityChanged(GameObject go)
        {
            WakeTree(go);
            foreach (Coroutine c in coroutines)
            {
                if (!c.Owner.gameObject.activeInHierarchy)
                {
                    c.Finished = true;
                }
            }
        }

        internal static void DestroyObject(Object obj)
        {
            if (Object.IsNull(obj))
            {
                return;
            }
            GameObject go = obj as GameObject;
            List<GameObject> tree = go is null ? new List<GameObject>() : Subtree(go);
            List<Component> dying = tree.SelectMany(g => g.components).ToList();
            if (obj is Component component)
            {
                dying.Add(component);
            }
            try
            {
                foreach (Component c in dying)
                {
                    if (c is MonoBehaviour b && b.awoken && !b.destroyed)
                    {
                        CallMessage(b, "OnDestroy");
                    }
                }
            }
            finally
            {
                obj.destroyed = true;
                foreach (GameObject g in tree)
                {
                    g.destroyed = true;
                    World.Remove(g);
                }
                foreach (Component c in dying)
                {
                    c.destroyed = true;
                    (c as Behaviour)?.StateChanged();
                }
                (obj as Component)?.gameObject.components.Remove((Component)obj);
                go?.transform.parentT?.children.Remove(go.transform);
                foreach (Coroutine c in coroutines)
                {
                    c.Finished |= c.Owner.destroyed;
                }
            }
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components)
            {
                c.destroyed = true;
            }
        }

        private static List<GameObject> Subtree(GameObject go)
        {
            var list = new List<GameObject> { go };
            foreach (Transform child in go.transform.children)
            {
                list.AddRange(Subtree(child.gameObject));
            }
            return list;
        }

        private static MonoBehaviour[] Behaviours()
        {
            return World.SelectMany(go => go.components).OfType<MonoBehaviour>().ToArray();
        }

        private static bool Runnable(MonoBehaviour b)
        {
            return !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy;
        }

        private static void RunStarts()
        {
            while (true)
            {
                MonoBehaviour[] due = Behaviours().Where(b => !b.started && Runnable(b)).ToArray();
                if (due.Length == 0)
                {
                    return;
                }
                foreach (MonoBehaviour b in due)
                {
                    if (!b.started && Runnable(b))
                    {
                        b.started = true;
                        CallMessage(b, "Start");
                    }
                }
            }
        }

        // ---- scenes ----

        internal static bool HasScene(string name)
        {
            return scenes.ContainsKey(name);
        }

        /// <summary>Destroys every root not kept (OnDestroy sees the old scene active), switches the name, builds.</summary>
        private static void LoadNow(string name)
        {
            foreach (GameObject go in World.ToArray())
            {
                if (!go.destroyed && go.transform.parentT is null && !go.keep)
                {
                    DestroyObject(go);
                }
            }
            activeScene = name;
            Build(scenes[name]);
        }

        // ---- messages by name ----

        /// <summary>The instance method `name` with `parameters` parameters (private too) on the type or its bases below MonoBehaviour.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            if (methods.TryGetValue((type, name, parameters), out MethodInfo found))
            {
                return found;
            }
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(flags).FirstOrDefault(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameters);
            }
            methods[(type, name, parameters)] = found;
            return found;
        }

        /// <summary>Invokes without wrapping exceptions, so a script's exception reaches the caller as it is.</summary>
        internal static object Call(MethodInfo method, object target, object[] args)
        {
            // An exception from any script message leaves Frame at once and skips the remaining
            // scripts, whereas Unity logs the exception and carries on with the rest of the frame.
            return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        private static void CallMessage(MonoBehaviour b, string name)
        {
            MethodInfo method = FindMethod(b.GetType(), name, 0);
            if (method != null)
            {
                Call(method, b, null);
            }
        }

        /// <summary>Calls the method (one parameter taking `value`, or none) on every living MonoBehaviour of the object.</summary>
        internal static void SendMessage(GameObject go, string name, object value)
        {
            bool received = false;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour b) || b.destroyed)
                {
                    continue;
                }
                MethodInfo one = FindMethod(b.GetType(), name, 1);
                MethodInfo none = FindMethod(b.GetType(), name, 0);
                MethodInfo method = value != null ? one ?? none : none ?? one;
                if (method != null)
                {
                    received = true;
                    Call(method, b, method.GetParameters().Length == 1 ? new[] { value } : null);
                }
            }
            if (!received)
            {
                Debug.LogError("SendMessage " + name + " has no receiver!");
            }
        }

        internal static void Invoke(MonoBehaviour owner, string name, float delay)
        {
            if (FindMethod(owner.GetType(), name, 0) == null)
            {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + name + " couldn't be called.");
                return;
            }
            invokes.Add((owner, name, now + delay));
        }

        private static void RunInvokes()
        {
            foreach (var invoke in invokes.OrderBy(i => i.Due).ToArray())
            {
                if (invoke.Owner.destroyed)
                {
                    invokes.Remove(invoke);
                }
                else if (now >= invoke.Due - TimeEpsilon)
                {
                    invokes.Remove(invoke);
                    CallMessage(invoke.Owner, invoke.Method);
                }
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(owner, routine, name);
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(MonoBehaviour owner, string name)
        {
            foreach (Coroutine c in coroutines)
            {
                if (ReferenceEquals(c.Owner, owner) && c.Name == name)
                {
                    c.Finished = true;
                }
            }
        }

        /// <summary>Runs the routine to its next yield and records what it waits for.</summary>
        private static void Step(Coroutine c)
        {
            bool more;
            try
            {
                more = c.Routine.MoveNext();
            }
            catch
            {
                c.Finished = true;
                // The exception reaches whoever called StartCoroutine or Frame, whereas Unity logs
                // a coroutine's exception, ends that coroutine and carries on with the frame.
                throw;
            }
            if (!more || c.Finished)
            {
                c.Finished = true;
                return;
            }
            c.Waiting = c.Routine.Current;
            c.YieldFrame = frameCount;
            c.YieldedAtEndOfFrame = atEndOfFrame;
            if (c.Waiting is WaitForSeconds wait)
            {
                c.Deadline = now + wait.seconds;
            }
        }

        /// <summary>
        /// Resumes, in start order, the coroutines due in this phase: yields of null or WaitForSeconds made
        /// in an earlier frame (the latter once its deadline is reached), or WaitForEndOfFrame made before
        /// this frame's end-of-frame phase.
        /// </summary>
        private static void ResumeCoroutines(bool endOfFrame)
        {
            atEndOfFrame = endOfFrame;
            try
            {
                foreach (Coroutine c in coroutines.ToArray())
                {
                    if (c.Finished || (c.Waiting is WaitForEndOfFrame) != endOfFrame)
                    {
                        continue;
                    }
                    bool yieldedNow = c.YieldFrame == frameCount && (!endOfFrame || c.YieldedAtEndOfFrame);
                    // A yielded Coroutine, or any object other than WaitForSeconds or
                    // WaitForEndOfFrame, is treated like null and resumes next frame, whereas
                    // Unity waits for a yielded Coroutine to finish.
                    bool waitingForTime = c.Waiting is WaitForSeconds && now < c.Deadline - TimeEpsilon;
                    if (!yieldedNow && !waitingForTime)
                    {
                        Step(c);
                    }
                }
            }
            finally
            {
                atEndOfFrame = false;
                coroutines.RemoveAll(c => c.Finished);
            }
        }
    }

    public static class Time
    {
        /// <summary>Seconds of the current frame, as given to EngineLoop.Frame.</summary>
        public static float deltaTime { get; internal set; }

        /// <summary>Game time since the last reset.</summary>
        public static float time
        {
            get { return (float)EngineLoop.now; }
        }
    }

    public class YieldInstruction
    {
    }

    /// <summary>Waits in game time from the moment it is yielded, so one instance may be yielded again and again.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;
        internal readonly string Name;
        internal object Waiting;
        internal double Deadline;
        internal int YieldFrame;
        internal bool YieldedAtEndOfFrame;
        internal bool Finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            Owner = owner;
            Routine = routine;
            Name = name;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>Takes effect at the start of the next EngineLoop.Frame.</summary>
        public static void LoadScene(string sceneName)
        {
            if (!EngineLoop.HasScene(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            EngineLoop.pendingScene = sceneName;
        }

        public static Scene GetActiveScene()
        {
            return new Scene { name = EngineLoop.activeScene };
        }
    }
}
