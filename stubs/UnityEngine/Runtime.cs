// Stand-in for the Unity engine (not Unity's code): the player loop, logging, input, 2D raycasts,
// Resources, sprites and audio, with only the members this project calls. Host is the stand-in's own:
// it is how the host program plays the part of Unity's player (scenes, frames, buttons, touches).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>Builds each scene by name, as the scene files listed in the build would.</summary>
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();

        /// <summary>Every clip played, with whether it loops, in order; the host empties it.</summary>
        public static readonly List<(AudioClip clip, bool loop)> Played = new List<(AudioClip, bool)>();

        public static bool QuitRequested { get; internal set; }

        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>The button is down in the next frame.</summary>
        public static void Press(string button) => Input.pressed.Add(button);

        /// <summary>The first touch in the next frame.</summary>
        public static void Touch(TouchPhase phase, Vector2 position) => Input.next.Add(new Touch { phase = phase, position = position });

        public static void Run(float seconds)
        {
            for (var i = 0; i < Math.Round(seconds * 60); i++)
                Frame();
        }

        /// <summary>Pending Awake and Start, then Update, then coroutines, then onBeforeRender (tweens).</summary>
        public static void Frame()
        {
            Time.frameCount++;
            Input.NextFrame();
            var behaviours = GameObject.Live<MonoBehaviour>().ToList();
            foreach (var behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Send("Awake");
                behaviour.Send("Start");
            }
            foreach (var behaviour in behaviours)
                if (behaviour != null && behaviour.gameObject.activeInHierarchy)
                    behaviour.Send("Update");
            foreach (var coroutine in coroutines.ToList())
                if (!coroutine.Tick())
                    coroutines.Remove(coroutine);
            Application.BeforeRender();
        }
    }

    public enum RuntimePlatform { LinuxPlayer, WindowsPlayer, OSXPlayer, Android, IPhonePlayer }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public static class Application
    {
        public static event LogCallback logMessageReceived;

        public static event Action onBeforeRender;

        /// <summary>Set by the host.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        public static void Quit() => Host.QuitRequested = true;

        internal static void Log(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        internal static void BeforeRender() => onBeforeRender?.Invoke();
    }

    /// <summary>Writes to stderr and to Application.logMessageReceived.</summary>
    public static class Debug
    {
        public static void Log(object message) => Write(message?.ToString(), LogType.Log, Environment.StackTrace);

        public static void LogError(object message) => Write(message?.ToString(), LogType.Error, Environment.StackTrace);

        public static void LogException(Exception exception) =>
            Write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace);

        static void Write(string condition, LogType type, string stackTrace)
        {
            Console.Error.WriteLine($"{type}: {condition}");
            Application.Log(condition, stackTrace, type);
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    /// <summary>A button pressed or a touch given by the host holds for one frame.</summary>
    public static class Input
    {
        internal static HashSet<string> pressed = new HashSet<string>(), down = new HashSet<string>();
        internal static List<Touch> next = new List<Touch>(), touches = new List<Touch>();

        internal static void NextFrame()
        {
            (down, pressed) = (pressed, new HashSet<string>());
            (touches, next) = (next, new List<Touch>());
        }

        public static bool GetButtonDown(string buttonName) => down.Contains(buttonName);

        public static int touchCount => touches.Count;

        public static Touch GetTouch(int index) => touches[index];
    }

    public class Collider2D : Component { }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        /// <summary>The nearest active box that the segment from origin, along direction for distance, meets.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            var hit = new RaycastHit2D();
            var nearest = float.MaxValue;
            foreach (var box in GameObject.Live<BoxCollider2D>())
            {
                Vector2 center = box.transform.position;
                float enter = 0, exit = distance;
                if (Slab(origin.x, direction.x, center.x, box.size.x / 2, ref enter, ref exit)
                    && Slab(origin.y, direction.y, center.y, box.size.y / 2, ref enter, ref exit) && enter < nearest)
                {
                    nearest = enter;
                    hit.collider = box;
                }
            }
            return hit;
        }

        static bool Slab(float origin, float direction, float center, float half, ref float enter, ref float exit)
        {
            if (direction == 0)
                return Math.Abs(origin - center) <= half;
            var near = (center - half - origin) / direction;
            var far = (center + half - origin) / direction;
            enter = Math.Max(enter, Math.Min(near, far));
            exit = Math.Min(exit, Math.Max(near, far));
            return enter <= exit;
        }
    }

    /// <summary>Reads the Resources folder beside the program; null when the file is missing.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            var full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            var folder = Path.GetDirectoryName(full);
            var file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(full) + ".*").FirstOrDefault() : null;
            if (file == null)
                return null;
            var asset = typeof(T) == typeof(TextAsset) ? new TextAsset { text = File.ReadAllText(file) } : (Object)Activator.CreateInstance(typeof(T), true);
            asset.name = Path.GetFileName(path);
            return (T)asset;
        }
    }

    public sealed class TextAsset : Object
    {
        public string text;
    }

    public sealed class Sprite : Object { }

    public sealed class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
    }

    public sealed class AudioClip : Object { }

    /// <summary>Plays into Host.Played.</summary>
    public sealed class AudioSource : Component
    {
        public AudioClip clip;
        public bool loop;

        public void Play()
        {
            if (clip != null)
                Host.Played.Add((clip, loop));
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null)
                Host.Played.Add((clip, false));
        }
    }
}
