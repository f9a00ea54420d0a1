// Stand-in for the Unity engine's core: objects, components, coroutines, real time and its small maths types.
// One call that Unity does not have, MonoBehaviour.RunFrame(), lets a host run a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None,
        InstanceID
    }

    public class Object
    {
        private bool _destroyed;

        /// <summary>As in Unity, a destroyed object compares equal to null.</summary>
        public static bool operator ==(Object a, Object b) =>
            a is null || a._destroyed ? b is null || b._destroyed : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => base.Equals(other);

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Empty here; in Unity it keeps the object alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        /// <summary>
        /// The sort mode is ignored here, so InstanceID gives no ordering, unlike Unity. Objects
        /// come back in the order they were added.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return MonoBehaviour.Snapshot(MonoBehaviour.Live).OfType<T>().ToArray();
        }

        /// <summary>
        /// Destruction here is immediate, OnDestroy included; Unity delays it until after the
        /// current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                foreach (MonoBehaviour component in MonoBehaviour.Snapshot(MonoBehaviour.Live).Where(c => c.gameObject == gameObject))
                {
                    Destroy(component);
                }
            }
            else if (obj is MonoBehaviour behaviour)
            {
                lock (MonoBehaviour.Sync)
                {
                    MonoBehaviour.Live.Remove(behaviour);
                    MonoBehaviour.Coroutines.RemoveAll(c => c.Owner == behaviour);
                }

                MonoBehaviour.Call(behaviour, "OnDestroy");
            }

            obj._destroyed = true;
        }
    }

    public sealed class GameObject : Object
    {
        /// <summary>
        /// The name is dropped here, while Unity's GameObject keeps it as its name.
        /// </summary>
        public GameObject(string name)
        {
        }

        /// <summary>Adds the component and calls its Awake at once, as Unity does.</summary>
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            var component = new T { gameObject = this };
            lock (MonoBehaviour.Sync)
            {
                MonoBehaviour.Live.Add(component);
            }

            MonoBehaviour.Call(component, "Awake");
            return component;
        }
    }

    public class MonoBehaviour : Object
    {
        internal static readonly object Sync = new object();
        internal static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();

        internal static int FrameCount { get; private set; }

        internal static Thread MainThread { get; private set; }

        public GameObject gameObject { get; internal set; }

        /// <summary>Runs the coroutine to its first yield at once.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            if (coroutine.Step())
            {
                lock (Sync)
                {
                    Coroutines.Add(coroutine);
                }
            }

            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine.Stopped = true;
            lock (Sync)
            {
                Coroutines.Remove(routine);
            }
        }

        /// <summary>Stand-in only: one frame. Update of each live behaviour, then OnGUI, then each coroutine whose wait is over.</summary>
        public static void RunFrame()
        {
            // Unity calls Start before a behaviour's first Update and may call OnGUI several times
            // a frame, once per GUI event. This stub never calls Start and calls OnGUI once per
            // frame.
            MainThread = Thread.CurrentThread;
            FrameCount++;
            Keyboard.current?.BeginFrame();
            List<MonoBehaviour> live = Snapshot(Live);
            foreach (MonoBehaviour behaviour in live)
            {
                Call(behaviour, "Update");
            }

            GUI.BeginFrame();
            foreach (MonoBehaviour behaviour in live)
            {
                Call(behaviour, "OnGUI");
            }

            GUI.EndFrame();
            foreach (Coroutine coroutine in Snapshot(Coroutines))
            {
                if (coroutine.IsReady(FrameCount) && !coroutine.Step())
                {
                    lock (Sync)
                    {
                        Coroutines.Remove(coroutine);
                    }
                }
            }
        }

        internal static List<T> Snapshot<T>(List<T> list)
        {
            lock (Sync)
            {
                return list.ToList();
            }
        }

        /// <summary>Calls a Unity message (private, as Unity finds them); like Unity, logs an exception and goes on.</summary>
        internal static void Call(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = behaviour.GetType().GetMethod(
                message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine($"[Error  :Unity] {behaviour.GetType().Name}.{message}: {e.InnerException}");
            }
        }
    }

    public sealed class Coroutine
    {
        private readonly IEnumerator _routine;
        private int _frame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            _routine = routine;
        }

        internal MonoBehaviour Owner { get; }

        internal bool Stopped { get; set; }

        internal bool Step()
        {
            _frame = MonoBehaviour.FrameCount;
            return !Stopped && _routine.MoveNext();
        }

        internal bool IsReady(int frame)
        {
            switch (_routine.Current)
            {
                case WaitForSecondsRealtime wait:
                    return Time.unscaledTime >= wait.Until;
                case AsyncOperation operation:
                    return operation.isDone;
                default:
                    return frame > _frame;
            }
        }
    }

    public sealed class WaitForSecondsRealtime
    {
        public WaitForSecondsRealtime(float time)
        {
            Until = Time.unscaledTime + time;
        }

        internal float Until { get; }
    }

    public class AsyncOperation
    {
        private readonly Task _task;

        internal AsyncOperation(Task task)
        {
            _task = task;
        }

        public bool isDone => _task.IsCompleted;
    }

    public static class Time
    {
        /// <summary>
        /// Unity's unscaledTime is fixed at the start of each frame and counts from game start.
        /// Here it keeps advancing between calls and counts from the clock's first use.
        /// </summary>
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        /// <summary>Like Unity, only on the main thread: the one that runs the frames.</summary>
        public static float unscaledTime => MonoBehaviour.MainThread != null && MonoBehaviour.MainThread != Thread.CurrentThread
            ? throw new InvalidOperationException("get_unscaledTime can only be called from the main thread.")
            : (float)Clock.Elapsed.TotalSeconds;
    }

    /// <summary>
    /// Empty here, with none of Unity's x and y fields.
    /// </summary>
    public struct Vector2
    {
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
    }

    public struct Rect
    {
        /// <summary>
        /// x and y are ignored here; Unity's Rect keeps its position.
        /// </summary>
        public Rect(float x, float y, float width, float height)
        {
            this.width = width;
            this.height = height;
        }

        public float width { get; set; }

        public float height { get; set; }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;

        public static float Clamp01(float value) => Clamp(value, 0f, 1f);

        public static float Max(float a, float b) => a > b ? a : b;

        public static float Min(float a, float b) => a < b ? a : b;

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        /// <summary>Where value lies from a to b, clamped to 0..1; 0 when a and b are equal.</summary>
        public static float InverseLerp(float a, float b, float value) => a == b ? 0f : Clamp01((value - a) / (b - a));

        /// <summary>Rounds half to even, as Math.Round does.</summary>
        public static int RoundToInt(float value) => (int)Math.Round(value);

        public static bool Approximately(float a, float b) =>
            Math.Abs(b - a) < Max(1E-06f * Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
    }
}
