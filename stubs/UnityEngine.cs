// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, .EventSystems, .SceneManagement, .VFX,
// .PlayerLoop and Unity.Mathematics), which no registry serves. It runs the game's scripts the way Unity's
// player does: scene objects and prefabs, components, the lifecycle messages found by name, coroutines,
// one-frame mouse buttons and scenes loaded by name. Sound and effects only print what they are given.
// Engine is the stand-in's own player loop; the example and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

// The scripts name these two namespaces only in using lines; a namespace is there once it holds a type.
namespace Unity.Mathematics { internal static class Placeholder { } }
namespace UnityEngine.PlayerLoop { internal static class Placeholder { } }

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Every frame counts as exactly 0.02 seconds of game time, however long it takes to run.
        /// Unity's deltaTime follows real elapsed time instead.
        /// </summary>
        public const float FrameTime = 0.02f;
        public static readonly Dictionary<string, Action> scenes = new();
        public static string scene;
        public static bool quit;
        internal static readonly List<GameObject> objects = new();
        internal static bool loading;
        internal static int button = -1;
        private static string _pendingScene;
        private static GameObject _pointed;
        private static int _frames;
        private static readonly List<Routine> Routines = new();
        private static readonly List<(float at, GameObject target)> Destroys = new();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new();

        private class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public float until;
            public Func<bool> waitWhile;
        }

        internal static IEnumerable<GameObject> Active => objects.Where(o => o.activeInHierarchy);

        private static List<MonoBehaviour> Behaviours =>
            Active.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();

        // Builds the named scene as Unity loads one: first every object, then Awake and OnEnable for all.
        public static void Load(string sceneName)
        {
            Behaviours.ForEach(b => Call(b, "OnDisable"));
            objects.ToList().ForEach(Kill);
            Routines.Clear();
            Destroys.Clear();
            _pointed = null;
            _pendingScene = null;
            scene = sceneName;
            loading = true;
            scenes[sceneName]();
            loading = false;
            Behaviours.ForEach(Enable);
        }

        internal static void LoadLater(string sceneName)
        {
            if (scenes.ContainsKey(sceneName)) _pendingScene = sceneName;
            else Console.WriteLine($"no scene called {sceneName}");
        }

        // One frame: Start where due, OnMouseDown, Update, a button's click, coroutines, due destroys, a pending scene load.
        public static void Frame(int mouseButton = -1, GameObject clicked = null)
        {
            Time.deltaTime = FrameTime;
            Time.time = ++_frames * FrameTime;
            button = mouseButton;
            for (List<MonoBehaviour> due; (due = Behaviours.Where(b => !b.started).ToList()).Count > 0;)
                foreach (var b in due.Where(b => b.gameObject.activeInHierarchy))
                {
                    b.started = true;
                    Call(b, "Start");
                }

            if (clicked) clicked.components.OfType<MonoBehaviour>().ToList().ForEach(b => Call(b, "OnMouseDown"));
            foreach (var b in Behaviours.Where(b => b.started).ToList())
                if (b.gameObject.activeInHierarchy) Call(b, "Update");
            // A button's On Click comes with the release, after the frame's Update has seen the press.
            if (clicked) clicked.GetComponent<UI.Button>()?.onClick.Invoke();
            foreach (var routine in Routines.ToList())
                if (!Step(routine)) Routines.Remove(routine);
            foreach (var destroy in Destroys.Where(d => d.at <= Time.time + 0.001f).ToList())
            {
                Destroys.Remove(destroy);
                Remove(destroy.target);
            }

            button = -1;
            if (_pendingScene != null) Load(_pendingScene);
        }

        // The pointer moves onto target (null: empty space), as Unity's event system and OnMouse messages see it.
        public static void Point(GameObject target)
        {
            if (_pointed == target) return;
            Pointer(_pointed, false);
            _pointed = target;
            Pointer(target, true);
        }

        private static void Pointer(GameObject target, bool enter)
        {
            if (!target) return;
            target.components.OfType<MonoBehaviour>().ToList()
                .ForEach(b => Call(b, enter ? "OnMouseEnter" : "OnMouseExit"));
            for (var t = target.transform; t != null; t = t.parent)
                foreach (var component in t.gameObject.components.ToList())
                    if (enter) (component as EventSystems.IPointerEnterHandler)?.OnPointerEnter(new EventSystems.PointerEventData());
                    else (component as EventSystems.IPointerExitHandler)?.OnPointerExit(new EventSystems.PointerEventData());
        }

        // Takes the object and its children out of the scene: a prefab, which never runs.
        public static GameObject Prefab(GameObject prefab)
        {
            foreach (var o in Tree(prefab, false))
            {
                o.scene = false;
                objects.Remove(o);
            }

            return prefab;
        }

        // What Unity's inspector does: sets serialized fields, private ones and those of base classes too.
        public static void Set(object target, params (string field, object value)[] values)
        {
            foreach (var (field, value) in values)
                Fields(target.GetType()).First(f => f.Name == field).SetValue(target, value);
        }

        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (; type != null; type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                     BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return field;
        }

        internal static IEnumerable<GameObject> Tree(GameObject root, bool activeOnly)
        {
            yield return root;
            foreach (var child in root.transform.children.ToList())
                if (!activeOnly || child.gameObject.activeSelf)
                    foreach (var o in Tree(child.gameObject, activeOnly))
                        yield return o;
        }

        // The behaviours of root and of its children that are active themselves.
        internal static List<MonoBehaviour> BehavioursUnder(GameObject root) =>
            Tree(root, true).SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();

        internal static void Call(MonoBehaviour behaviour, string message)
        {
            var key = (behaviour.GetType(), message);
            if (!Messages.TryGetValue(key, out var method))
            {
                for (var type = key.Item1; method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public |
                                                     BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                Messages[key] = method;
            }

            method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        internal static void Enable(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }

            Call(behaviour, "OnEnable");
        }

        // A new object in the scene: Awake and OnEnable at once, Start before its first Update.
        internal static void Enter(GameObject root)
        {
            var added = Tree(root, false).ToList();
            added.ForEach(o => o.scene = true);
            objects.AddRange(added);
            if (!loading && root.activeInHierarchy)
                BehavioursUnder(root).ForEach(Enable);
        }

        internal static void DestroyLater(GameObject target, float delay) => Destroys.Add((Time.time + delay, target));

        private static void Remove(GameObject target)
        {
            if (!target) return;
            if (target.activeInHierarchy)
                BehavioursUnder(target).ForEach(b => Call(b, "OnDisable"));
            Tree(target, false).ToList().ForEach(Kill);
            target.transform.parent?.children.Remove(target.transform);
        }

        /// <summary>
        /// No OnDestroy message is sent here, unlike Unity, which calls OnDestroy on each behaviour
        /// of an object it destroys.
        /// </summary>
        private static void Kill(GameObject target)
        {
            target.destroyed = true;
            target.components.ForEach(c => c.destroyed = true);
            objects.Remove(target);
        }

        internal static void Run(MonoBehaviour owner, IEnumerator body)
        {
            var routine = new Routine { owner = owner, body = body };
            if (Step(routine)) Routines.Add(routine);
        }

        // Resumes a coroutine that is due; false once it has ended or its object is gone.
        private static bool Step(Routine routine)
        {
            if (!routine.owner.gameObject) return false;
            if (Time.time + 0.001f < routine.until || routine.waitWhile?.Invoke() == true) return true;
            if (!routine.body.MoveNext()) return false;
            routine.until = routine.body.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
            routine.waitWhile = (routine.body.Current as WaitWhile)?.predicate;
            return true;
        }

        // Points every field of a copy that refers into the copied hierarchy at the copy.
        internal static void Remap(Object copy, Dictionary<Object, Object> copies)
        {
            foreach (var field in Fields(copy.GetType()))
                switch (field.GetValue(copy))
                {
                    case Object o when copies.TryGetValue(o, out var mapped):
                        field.SetValue(copy, mapped);
                        break;
                    case IList list when field.FieldType.IsGenericType:
                        var fresh = (IList)Activator.CreateInstance(field.FieldType);
                        foreach (var item in list)
                            fresh.Add(item is Object o && copies.TryGetValue(o, out var m) ? m : item);
                        field.SetValue(copy, fresh);
                        break;
                }
        }
    }

    public class Object
    {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);

        internal Object Clone() => (Object)MemberwiseClone();

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copies = new Dictionary<Object, Object>();
            foreach (var o in Engine.Tree(original, false))
            {
                copies[o] = o.Clone();
                o.components.ForEach(c => copies[c] = c.Clone());
            }

            foreach (var copy in copies.Values) Engine.Remap(copy, copies);
            var root = (GameObject)copies[original];
            root.name = original.name + "(Clone)";
            root.transform.parentTransform = null;
            root.transform.position = position;
            root.transform.rotation = rotation;
            Engine.Enter(root);
            return root;
        }

        /// <summary>
        /// The argument is cast to GameObject, so passing a component throws InvalidCastException
        /// in this stub. Unity accepts a component and removes just that component.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f) => Engine.DestroyLater((GameObject)obj, t);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.Active.SelectMany(o => o.components).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        public Transform transform;
        internal List<Component> components = new();
        internal bool active = true;
        internal bool scene = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            Engine.objects.Add(this);
            foreach (var type in components.Where(t => t != typeof(RectTransform)))
                AddComponent((Component)Activator.CreateInstance(type));
        }

        public bool activeSelf => active;

        public bool activeInHierarchy =>
            active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        private bool Live => scene && !Engine.loading;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new() => AddComponent(new T());

        private T AddComponent<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            if (Live && activeInHierarchy && component is MonoBehaviour behaviour) Engine.Enable(behaviour);
            return component;
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            var was = activeInHierarchy;
            active = value;
            if (!Live || was == activeInHierarchy) return;
            foreach (var behaviour in Engine.BehavioursUnder(this))
                if (value) Engine.Enable(behaviour);
                else Engine.Call(behaviour, "OnDisable");
        }

        /// <summary>
        /// This matches only the object's own name, so a hierarchy path such as one containing a
        /// slash finds nothing here. Unity's Find also accepts such paths.
        /// </summary>
        public static GameObject Find(string name) => Engine.Active.FirstOrDefault(o => o.name == name);

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Engine.Active.Where(o => o.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;

        /// <summary>
        /// This returns nothing, unlike Unity, which gives back a Coroutine handle that
        /// StopCoroutine can take. The stub has no way to stop a coroutine once started.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Run(this, routine);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal List<Transform> children = new();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        private Vector3 LossyScale =>
            parentTransform == null ? localScale : Vector3.Scale(parentTransform.LossyScale, localScale);

        public Vector3 position
        {
            get => parentTransform == null
                ? localPosition
                : parentTransform.position + parentTransform.rotation * Vector3.Scale(parentTransform.LossyScale, localPosition);
            set
            {
                if (parentTransform == null)
                {
                    localPosition = value;
                    return;
                }

                var local = Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
                var scale = parentTransform.LossyScale;
                localPosition = new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
            }
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 up => rotation * Vector3.up;

        // Setting the parent keeps the world position and rotation.
        public Transform parent
        {
            get => parentTransform;
            set
            {
                if (value == parentTransform) return;
                var (worldPosition, worldRotation) = (position, rotation);
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        public void Rotate(Vector3 axis, float angle) => localRotation *= Quaternion.AngleAxis(angle, axis);
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }

    public record struct Vector2(float x, float y);

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 one => new(1, 1, 1);
        public static Vector3 up => new(0, 1, 0);
        public static Vector3 right => new(1, 0, 0);
        public static Vector3 forward => new(0, 0, 1);
        public static Vector3 back => new(0, 0, -1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
    }

    public record struct Quaternion(float x, float y, float z, float w)
    {
        public static Quaternion identity => new(0, 0, 0, 1);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            var half = angle * MathF.PI / 360f;
            var s = MathF.Sin(half) / MathF.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, MathF.Cos(half));
        }

        // Unity's order: around z, then x, then y.
        public static Quaternion Euler(float x, float y, float z) =>
            AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);

        public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var p = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
            return new Vector3(p.x, p.y, p.z);
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            var sign = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0 ? -1 : 1;
            var q = new Quaternion(a.x + (sign * b.x - a.x) * t, a.y + (sign * b.y - a.y) * t,
                a.z + (sign * b.z - a.z) * t, a.w + (sign * b.w - a.w) * t);
            var length = MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
        }

        public Vector3 eulerAngles
        {
            get
            {
                static float Degrees(float radians) => (radians * 180f / MathF.PI + 360f) % 360f;
                return new Vector3(Degrees(MathF.Asin(Math.Clamp(-2 * (y * z - w * x), -1f, 1f))),
                    Degrees(MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y))),
                    Degrees(MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));
            }
        }
    }

    public record struct Color(float r, float g, float b, float a = 1f)
    {
        public static Color white => new(1, 1, 1);
        public static Color green => new(0, 1, 0);
        public static Color red => new(1, 0, 0);
        public static Color yellow => new(1, 0.92f, 0.016f);
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public static float Sin(float f) => MathF.Sin(f);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static int RoundToInt(float f) => (int)MathF.Round(f);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    }

    public static class Random
    {
        private static readonly System.Random Generator = new();
        public static float value => (float)Generator.NextDouble();
        public static int Range(int minInclusive, int maxExclusive) => Generator.Next(minInclusive, maxExclusive);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Input
    {
        public static bool GetMouseButtonDown(int button) => Engine.button == button;
    }

    public static class Application
    {
        public static void Quit() => Engine.quit = true;
    }

    public class Camera : Component
    {
        /// <summary>
        /// This takes the first active object tagged MainCamera and gives null if that object has
        /// no Camera. Unity looks for the first enabled Camera carrying the tag.
        /// </summary>
        public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").FirstOrDefault()?.GetComponent<Camera>();
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool loop;
        public void Play() => Console.WriteLine($"music: {clip?.name}{(loop ? " (loop)" : "")}");
        public void PlayOneShot(AudioClip clip) => Console.WriteLine($"sound: {clip?.name}");
    }

    public class ScriptableObject : Object
    {
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitWhile
    {
        internal readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) => this.predicate = predicate;
    }

    public class SerializeField : Attribute
    {
    }

    public class HideInInspector : Attribute
    {
    }

    public class Header : Attribute
    {
        /// <summary>
        /// The header text is dropped. Unity shows it as a label above the field in the inspector.
        /// </summary>
        public Header(string header)
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // At the end of the frame; a name that no scene has is said and changes nothing.
        public static void LoadScene(string sceneName) => Engine.LoadLater(sceneName);
    }
}

namespace UnityEngine.UI
{
    public class Slider : Component
    {
        /// <summary>
        /// This is a plain field, so it is never clamped. Unity's Slider keeps its value between
        /// minValue and maxValue.
        /// </summary>
        public float value;
        public float maxValue = 1f;
    }

    public class Button : Component
    {
        public Events.UnityEvent onClick = new();
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private Action _calls;
        public void AddListener(Action call) => _calls += call;
        public void Invoke() => _calls?.Invoke();
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}

namespace UnityEngine.VFX
{
    public class VisualEffect : Component
    {
        /// <summary>
        /// The body is empty, so nothing is printed or played. Unity's VisualEffect.Play starts the
        /// effect.
        /// </summary>
        public void Play()
        {
        }
    }
}
