// Stand-in for the Unity engine, not the engine: the frame loop that the host drives, coroutines, time, input and the small
// static services that src/ calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    // Not Unity API: the host calls Frame (or Run) to advance the game by 50 frames a second of game time.
    public static class Engine
    {
        private class Routine
        {
            public GameObject owner;
            public IEnumerator body;
            public float due;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly List<GameObject> doomed = new List<GameObject>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static int frame;

        public static IEnumerable<GameObject> Objects => objects;

        public static void Run(float seconds)
        {
            for (int n = (int)Math.Round(seconds / Time.deltaTime); n > 0; n--) Frame();
        }

        // Start on new scripts, FixedUpdate, the physics step, Update, the coroutines that are due, then the destroyed
        // objects leave the scene.
        public static void Frame()
        {
            SceneManagement.SceneManager.LoadPending();
            Input.NextFrame();
            foreach (MonoBehaviour script in Active<MonoBehaviour>())
                if (!script.started && script.gameObject.activeInHierarchy) { script.started = true; Call(script, "Start"); }
            foreach (MonoBehaviour script in Active<MonoBehaviour>()) Call(script, "FixedUpdate");
            Physics2D.Step();
            foreach (MonoBehaviour script in Active<MonoBehaviour>()) Call(script, "Update");
            foreach (Routine routine in routines.ToList())
            {
                if (!routine.owner.activeInHierarchy) routines.Remove(routine);
                else if (routine.due <= Time.time + 0.001f) { routines.Remove(routine); Resume(routine); }
            }
            foreach (GameObject gone in doomed) { objects.Remove(gone); gone.transform.Attach(null); }
            doomed.Clear();
            Time.time = ++frame * Time.deltaTime;
        }

        internal static List<T> Active<T>() =>
            objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();

        internal static void Clear()
        {
            objects.Clear();
            routines.Clear();
            doomed.Clear();
            Physics2D.Clear();
        }

        internal static void Destroy(GameObject target)
        {
            target.destroyed = true;
            doomed.Add(target);
            foreach (Transform child in target.transform.children.ToList()) Destroy(child.gameObject);
        }

        internal static void StartCoroutine(GameObject owner, IEnumerator body) =>
            Resume(new Routine { owner = owner, body = body });

        // Runs to the next yield: WaitForSeconds resumes after that much game time, anything else at the next frame.
        private static void Resume(Routine routine)
        {
            if (!routine.body.MoveNext()) return;
            routine.due = Time.time + (routine.body.Current is WaitForSeconds wait ? wait.seconds : Time.deltaTime);
            routines.Add(routine);
        }

        // Messages are found by name and parameter count, private methods too, on each script of an active object.
        internal static void Send(GameObject target, string methodName, params object[] args)
        {
            foreach (MonoBehaviour script in target.components.OfType<MonoBehaviour>().ToList()) Call(script, methodName, args);
        }

        private static void Call(MonoBehaviour script, string methodName, params object[] args)
        {
            if (!script.gameObject.activeInHierarchy) return;
            var key = (script.GetType(), methodName, args.Length);
            if (!methods.TryGetValue(key, out MethodInfo method))
                methods[key] = method = script.GetType()
                    .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            try { method?.Invoke(script, args); }
            catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime => 0.02f;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // Game time and real time are one here.
    public class WaitForSecondsRealtime : WaitForSeconds
    {
        public WaitForSecondsRealtime(float time) : base(time) { }
    }

    public enum KeyCode { None, B, V, W, Y, UpArrow, Keypad0, KeypadEnter }

    public static class Input
    {
        private static HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0;

        // Not Unity API: the host's keys and axes. A pressed key is down in the next frame only.
        public static void Press(KeyCode key) => pressed.Add(key);
        public static void Hold(string axisName, float value) => axes[axisName] = value;

        internal static void NextFrame()
        {
            down = pressed;
            pressed = new HashSet<KeyCode>();
        }
    }

    public static class Random
    {
        private static readonly System.Random generator = new System.Random();

        public static int Range(int min, int max) => max <= min ? min : generator.Next(min, max);
        public static float Range(float min, float max) => min + (max - min) * generator.Next(0x1000001) / 0x1000000;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        public static event Action quitting;
        public static void Quit() => quitting?.Invoke();
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static (string name, Action build)[] scenes = new (string, Action)[0];
        private static Action pending;

        // Not Unity API: the host's build settings, in build index order.
        public static void SetBuild(params (string name, Action build)[] buildScenes) => scenes = buildScenes;

        public static void LoadScene(string sceneName) => Load(Array.FindIndex(scenes, s => s.name == sceneName), sceneName);
        public static void LoadScene(int sceneBuildIndex) => Load(sceneBuildIndex, "#" + sceneBuildIndex);

        private static void Load(int index, string sceneName)
        {
            if (index < 0 || index >= scenes.Length) Console.WriteLine("Error: scene '" + sceneName + "' is not in the build settings");
            else pending = scenes[index].build;
        }

        internal static void LoadPending()
        {
            if (pending == null) return;
            Action build = pending;
            pending = null;
            Engine.Clear();
            build();
        }
    }
}
