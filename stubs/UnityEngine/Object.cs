// Stand-in for the Unity engine (not Unity's code): objects, components, transforms and Instantiate,
// with only the members this project calls, under Unity's names and with Unity's semantics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#pragma warning disable 660, 661 // == follows Unity: a destroyed object equals null
namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public class Object
    {
        public string name;
        internal bool destroyed;

        public static bool operator ==(Object a, Object b) =>
            a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => o != null;

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var clone = Instantiate(original, null);
            (clone as GameObject ?? (clone as Component).gameObject).transform.position = position;
            return clone;
        }

        /// <summary>
        /// Clones the object's whole tree. Public and [SerializeField] fields are copied, and those
        /// that point inside the tree point at the clones.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            Clone(source, parent, map).name = source.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component).ToList())
                for (var type = pair.Key.GetType(); type != typeof(Object); type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (field.IsPublic || field.IsDefined(typeof(SerializeField)))
                            field.SetValue(pair.Value, Remap(field.GetValue(pair.Key), map));
            return (T)map[original];
        }

        static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name) { activeSelf = source.activeSelf };
            clone.transform.SetParent(parent, false);
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (var component in source.components.Skip(1))
                map[component] = clone.AddComponent(component.GetType());
            foreach (Transform child in source.transform)
                Clone(child.gameObject, clone.transform, map);
            return clone;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
                return map.TryGetValue(o, out var clone) ? clone : o;
            if (!(value is Object[] array))
                return value;
            var copy = (Object[])array.Clone();
            for (var i = 0; i < copy.Length; i++)
                copy[i] = (Object)Remap(array[i], map);
            return copy;
        }

        /// <summary>Destroys a GameObject with its children at once.</summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject && obj != null)
            {
                gameObject.transform.parent?.children.Remove(gameObject.transform);
                DestroyTree(gameObject);
            }
        }

        static void DestroyTree(GameObject gameObject)
        {
            foreach (Transform child in gameObject.transform)
                DestroyTree(child.gameObject);
            GameObject.all.Remove(gameObject);
            gameObject.components.ForEach(c => c.destroyed = true);
            gameObject.destroyed = true;
        }

        public static T FindObjectOfType<T>() where T : Object => GameObject.Live<T>().FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal readonly string sceneName = SceneManagement.SceneManager.current;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            AddComponent(typeof(Transform));
            all.Add(this);
        }

        public Transform transform => (Transform)components[0];

        public bool activeSelf { get; internal set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>Components of type T on active objects of the loaded scenes.</summary>
        internal static IEnumerable<T> Live<T>() => all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>This object's components of type T, then its children's, depth first.</summary>
        public T[] GetComponentsInChildren<T>() =>
            gameObject.components.OfType<T>().Concat(transform.children.SelectMany(c => c.GetComponentsInChildren<T>())).ToArray();
    }

    /// <summary>Positions without rotation or scale: a child's position is its parent's plus its local one.</summary>
    public sealed class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;

        public Transform parent { get; private set; }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            var world = position;
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
                position = world;
        }

        /// <summary>A copy of the children, so that they may be destroyed while enumerated.</summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        /// <summary>Runs the routine at once up to its first yield; the frames go on with the rest.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            coroutine.Step();
            if (!coroutine.done)
                Host.coroutines.Add(coroutine);
            return coroutine;
        }

        /// <summary>Calls a message such as Start or Update, when this behaviour has it.</summary>
        internal void Send(string message)
        {
            try
            {
                GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }

    public sealed class Coroutine
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait;
        float resumeAt;
        int frame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        /// <summary>
        /// Runs up to the next yield. A yielded IEnumerator runs at once as a nested routine, and
        /// its parent goes on in the frame after it ends.
        /// </summary>
        internal void Step()
        {
            frame = Time.frameCount;
            while (true)
            {
                var top = stack.Peek();
                try
                {
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        done = stack.Count == 0;
                        wait = null;
                        return;
                    }
                }
                catch (Exception e)
                {
                    done = true;
                    Debug.LogException(e);
                    return;
                }
                wait = top.Current;
                if (wait is WaitForSeconds seconds)
                    resumeAt = Time.time + seconds.seconds;
                if (!(wait is IEnumerator nested))
                    return;
                stack.Push(nested);
            }
        }

        /// <summary>Once a frame: steps when its wait is over; false once it has ended or stopped.</summary>
        internal bool Tick()
        {
            if (owner == null || !owner.gameObject.activeInHierarchy)
                done = true;
            if (!done && frame != Time.frameCount && (!(wait is WaitForSeconds) || Time.time >= resumeAt - 1e-4f))
                Step();
            return !done;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>Scenes load and web requests finish at once here, so an operation is always done.</summary>
    public class AsyncOperation
    {
        public bool isDone => true;
    }
}
