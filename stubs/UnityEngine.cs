// Stand-in for the Unity engine, which no registry serves: what the game's scripts and its start call, doing the work
// in plain C#. Math in Unity's conventions (y up, z forward, degrees); no sound device: a source records what it plays.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine;

public class Object
{
    public string name;
    internal bool destroyed;

    static bool Dead(Object o) => o is null || o.destroyed;
    public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);

    // References into the original's tree point into the copy.
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
    {
        var map = new Dictionary<Object, Object>();
        GameObject copy = Clone(original as GameObject ?? (original as Component).gameObject, map);
        foreach (var (from, to) in map.Where(p => p.Key is Component))
        {
            // Copies every instance field, private ones included, except internal ones; Unity
            // copies only serialized fields and leaves the rest as a new component would have
            // them.
            foreach (FieldInfo field in from.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsAssembly))
            {
                object value = field.GetValue(from);
                field.SetValue(to, value is Object o && map.ContainsKey(o) ? map[o] : value);
            }
        }
        (copy.transform.parent, copy.transform.position, copy.transform.rotation) = (null, position, rotation);
        return (T)map[original];
    }

    static GameObject Clone(GameObject original, Dictionary<Object, Object> map)
    {
        // The copy keeps the original's name in this stub, unlike Unity, which adds "(Clone)" to
        // it.
        var copy = new GameObject(original.name) { tag = original.tag, activeSelf = original.activeSelf };
        (map[original], map[original.transform]) = (copy, copy.transform);
        foreach (Component component in original.components.Skip(1))
        {
            map[component] = copy.AddComponent(component.GetType());
        }
        Array.ForEach(original.transform.children, child => Clone(child.gameObject, map));
        return copy;
    }

    public static void Destroy(Object obj, float t = 0f)
    {
        if (t > 0f)
        {
            Engine.Resume(obj, Later(obj, t));
            return;
        }
        // Destruction takes effect at once here, unlike Unity, which delays it until after the
        // current frame's Update loop.
        obj.destroyed = true;
        if (obj is GameObject gameObject)
        {
            Array.ForEach(gameObject.transform.children, child => Destroy(child.gameObject));
            gameObject.components.ForEach(c => c.destroyed = true);
            Engine.objects.Remove(gameObject);
        }
    }

    static IEnumerator Later(Object obj, float t)
    {
        yield return new WaitForSeconds(t);
        Destroy(obj);
    }

    public static T[] FindObjectsOfType<T>() => Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
}

public class GameObject : Object
{
    public string tag = "Untagged";
    public bool activeSelf = true;
    public readonly Transform transform;
    internal readonly List<Component> components = new List<Component>();

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        Engine.objects.Add(this);
    }

    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public static GameObject Find(string name) => FindObjectsOfType<Transform>().FirstOrDefault(t => t.gameObject.name == name)?.gameObject;

    /// <summary>
    /// Only sets the flag here; Unity also sends OnEnable or OnDisable to the object's scripts.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type);
        component.gameObject = this;
        components.Add(component);
        return component;
    }
}

public class Component : Object
{
    public GameObject gameObject;

    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public bool CompareTag(string tag) => gameObject.tag == tag;
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool started;

    public void StartCoroutine(IEnumerator routine) => Engine.Resume(this, routine);
}

public class Transform : Component
{
    public Transform parent;
    public Vector3 localPosition, localScale = Vector3.one;
    public Quaternion localRotation = Quaternion.identity;

    internal Transform[] children => Engine.objects.Select(g => g.transform).Where(t => ReferenceEquals(t.parent, this)).ToArray();

    public Vector3 position
    {
        // Ignores the parent's scale, unlike Unity, where a scaled parent also scales the child's
        // world offset.
        get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
        set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
    }

    public Quaternion rotation
    {
        get => parent == null ? localRotation : parent.rotation * localRotation;
        set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
    }

    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 eulerAngles => rotation.eulerAngles;

    public void Rotate(float x, float y, float z) => localRotation = localRotation * Quaternion.Euler(x, y, z);
    public void LookAt(Transform target) => rotation = Quaternion.LookRotation(target.position - position);
}

public class HeaderAttribute : Attribute
{
    public HeaderAttribute(string header) { }
}

public class SerializeField : Attribute { }

public struct LayerMask { }

public class WaitForSeconds
{
    public readonly float seconds;

    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
}

public static class Time
{
    public static float time, deltaTime, timeScale = 1f, fixedDeltaTime = 0.02f;
}

public enum KeyCode { Space, Escape, LeftShift }

public static class Input
{
    public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
    public static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();

    /// <summary>
    /// Returns the raw value that was set, unlike Unity's default keyboard axes, which move toward
    /// their target over time.
    /// </summary>
    public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);
    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
}

public static class Engine
{
    public static readonly List<GameObject> objects = new List<GameObject>();
    static readonly List<(Object owner, IEnumerator routine, float time)> routines = new List<(Object, IEnumerator, float)>();
    static float fixedTime;

    public static void Frame(float seconds)
    {
        Time.time += seconds * Time.timeScale;
        foreach (MonoBehaviour script in Object.FindObjectsOfType<MonoBehaviour>())
        {
            script.started |= Send(script, "Start");
        }
        for (Time.deltaTime = Time.fixedDeltaTime; fixedTime + Time.fixedDeltaTime <= Time.time + 1e-4f; fixedTime += Time.fixedDeltaTime)
        {
            Array.ForEach(Object.FindObjectsOfType<MonoBehaviour>(), script => Send(script, "FixedUpdate"));
            Physics.Step(Time.fixedDeltaTime);
        }
        Time.deltaTime = seconds * Time.timeScale;
        Array.ForEach(Object.FindObjectsOfType<MonoBehaviour>(), script => Send(script, "Update"));
        routines.RemoveAll(r => r.owner.destroyed);
        // A coroutine started during this frame's Update that yields null or a zero wait resumes
        // in this same pass, unlike Unity, which resumes it on the next frame.
        foreach (var r in routines.Where(r => r.time <= Time.time + 1e-4f).ToArray())
        {
            routines.Remove(r);
            Resume(r.owner, r.routine);
        }
        Input.pressed.Clear();
    }

    // Start goes once, before any other message.
    internal static bool Send(MonoBehaviour script, string message, params object[] args)
    {
        // Only Start, FixedUpdate, Update and OnTriggerEnter reach scripts in this stub; Unity
        // also calls Awake, OnEnable and other messages.
        if (script.destroyed || !script.enabled || !script.gameObject.activeInHierarchy || script.started == (message == "Start")) return false;
        Safely(() => script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(script, args));
        return true;
    }

    internal static void Resume(Object owner, IEnumerator routine) => Safely(() =>
    {
        if (routine.MoveNext()) routines.Add((owner, routine, Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0f)));
    });

    static void Safely(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Console.WriteLine(e.InnerException ?? e);
        }
    }
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

    public static Vector3 zero => default;
    public static Vector3 one => new Vector3(1, 1, 1);
    public static Vector3 up => new Vector3(0, 1, 0);
    public static Vector3 down => new Vector3(0, -1, 0);
    public static Vector3 forward => new Vector3(0, 0, 1);

    public float this[int i] => i == 0 ? x : i == 1 ? y : z;

    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => (float)Math.Sqrt(sqrMagnitude);
    public Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : zero;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);

    public static float SignedAngle(Vector3 from, Vector3 to, Vector3 axis) =>
        (float)Math.Acos(Math.Clamp(Dot(from.normalized, to.normalized), -1f, 1f)) * Mathf.Rad2Deg * (Dot(axis, new Vector3(from.y * to.z - from.z * to.y, from.z * to.x - from.x * to.z, from.x * to.y - from.y * to.x)) < 0f ? -1f : 1f);

    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
}

public struct Quaternion
{
    N.Quaternion q;

    Quaternion(N.Quaternion q) => this.q = q;

    public static Quaternion identity => new Quaternion(N.Quaternion.Identity);

    public static Quaternion Euler(float x, float y, float z) =>
        new Quaternion(N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));

    public static Quaternion LookRotation(Vector3 forward)
    {
        Vector3 f = forward.normalized;
        return Euler((float)-Math.Asin(f.y) * Mathf.Rad2Deg, (float)Math.Atan2(f.x, f.z) * Mathf.Rad2Deg, 0);
    }

    public static Quaternion Inverse(Quaternion rotation) => new Quaternion(N.Quaternion.Inverse(rotation.q));
    public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => new Quaternion(N.Quaternion.Slerp(a.q, b.q, Math.Clamp(t, 0f, 1f)));
    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.q * b.q);

    public static Vector3 operator *(Quaternion rotation, Vector3 v)
    {
        N.Vector3 r = N.Vector3.Transform(new N.Vector3(v.x, v.y, v.z), rotation.q);
        return new Vector3(r.X, r.Y, r.Z);
    }

    public Vector3 eulerAngles
    {
        get
        {
            Vector3 f = this * Vector3.forward, r = this * new Vector3(1, 0, 0), u = this * Vector3.up;
            return new Vector3(Degrees(Math.Asin(Math.Clamp(-f.y, -1f, 1f))), Degrees(Math.Atan2(f.x, f.z)), Degrees(Math.Atan2(r.y, u.y)));
        }
    }

    static float Degrees(double radians) => Mathf.Repeat((float)radians * Mathf.Rad2Deg, 360f);
}

public static class Mathf
{
    public const float Deg2Rad = (float)Math.PI / 180f;
    public const float Rad2Deg = 180f / (float)Math.PI;

    public static float Abs(float f) => Math.Abs(f);
    public static float Repeat(float t, float length) => t - (float)Math.Floor(t / length) * length;

    public static float LerpAngle(float a, float b, float t)
    {
        float delta = Repeat(b - a, 360f);
        if (delta > 180f) delta -= 360f;
        return a + delta * Math.Clamp(t, 0f, 1f);
    }
}

public static class Random
{
    static readonly System.Random random = new System.Random();

    public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
}

// Bodies of mass 1; a collider is an axis-aligned box the size of its object's scale.
public enum ForceMode { Force, Acceleration }

public class Rigidbody : Component
{
    public Vector3 velocity;
    public float drag;
    public bool useGravity = true;
    Vector3 force;

    public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => this.force += force;

    public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
    {
        Vector3 away = transform.position - explosionPosition;
        force += away.normalized * explosionForce * Math.Max(0f, 1f - away.magnitude / explosionRadius);
    }

    internal void Step(float dt, Collider[] colliders)
    {
        velocity += ((useGravity ? Physics.gravity : Vector3.zero) + force) * dt;
        velocity *= Math.Max(0f, 1f - drag * dt);
        force = Vector3.zero;
        transform.position += velocity * dt;
        Collider own = GetComponent<Collider>();
        foreach (Collider ground in colliders.Where(c => !c.isTrigger && Collider.Body(c.transform) == null && own?.Overlaps(c) == true))
        {
            // Bodies here only come to rest on top of static boxes and never collide with each
            // other or get blocked sideways, unlike Unity's physics.
            transform.position += Vector3.up * (ground.transform.position.y + ground.extents.y + own.extents.y - transform.position.y);
            velocity.y = Math.Max(velocity.y, 0f);
        }
    }
}

public class Collider : Component
{
    public bool isTrigger;

    internal Vector3 extents => transform.localScale * 0.5f;

    internal static Rigidbody Body(Transform t) => t == null ? null : t.GetComponent<Rigidbody>() ?? Body(t.parent);

    internal Vector3 Gap(Vector3 centre, Vector3 half)
    {
        Vector3 d = centre - transform.position, e = extents;
        return new Vector3(Math.Max(0f, Math.Abs(d.x) - e.x - half.x), Math.Max(0f, Math.Abs(d.y) - e.y - half.y), Math.Max(0f, Math.Abs(d.z) - e.z - half.z));
    }

    internal bool Overlaps(Collider other) => Gap(other.transform.position, other.extents).sqrMagnitude == 0f;
}

public static class Physics
{
    public static Vector3 gravity = new Vector3(0, -9.81f, 0);
    static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

    // Along an axis the ray doesn't move on, the division by zero rules the box in or out.
    public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
    {
        direction = direction.normalized;
        foreach (Collider c in Object.FindObjectsOfType<Collider>().Where(c => c.Gap(origin, Vector3.zero).sqrMagnitude > 0f))
        {
            float near = 0f, far = maxDistance;
            Vector3 low = c.transform.position - c.extents - origin, high = c.transform.position + c.extents - origin;
            for (int i = 0; i < 3; i++)
            {
                (float a, float b) = (low[i] / direction[i], high[i] / direction[i]);
                near = Math.Max(near, Math.Min(a, b));
                far = Math.Min(far, Math.Max(a, b));
            }
            if (near <= far) return true;
        }
        return false;
    }

    public static Collider[] OverlapSphere(Vector3 position, float radius) =>
        Object.FindObjectsOfType<Collider>().Where(c => c.Gap(position, Vector3.zero).magnitude <= radius).ToArray();

    internal static void Step(float dt)
    {
        Collider[] colliders = Object.FindObjectsOfType<Collider>();
        Array.ForEach(Object.FindObjectsOfType<Rigidbody>(), body => body.Step(dt, colliders));
        var now = new HashSet<(Collider, Collider)>();
        foreach (Collider trigger in colliders.Where(c => c.isTrigger))
        {
            foreach (Collider other in colliders.Where(c => c != trigger && c.Overlaps(trigger) && now.Add((trigger, c)) && !touching.Contains((trigger, c))))
            {
                // Only the trigger's own scripts hear of the contact, and no Rigidbody is needed;
                // Unity sends OnTriggerEnter to both colliders and needs a Rigidbody on one of
                // them.
                Array.ForEach(trigger.gameObject.components.OfType<MonoBehaviour>().ToArray(), script => Engine.Send(script, "OnTriggerEnter", other));
            }
        }
        touching = now;
    }
}

public static class PlayerPrefs
{
    static Dictionary<string, string> values;

    static Dictionary<string, string> Values => values ??= File.Exists("playerprefs.txt")
        ? File.ReadAllLines("playerprefs.txt").Select(line => line.Split('\t')).ToDictionary(p => p[0], p => p[1])
        : new Dictionary<string, string>();

    public static int GetInt(string key, int defaultValue = 0) => Values.ContainsKey(key) ? int.Parse(Values[key]) : defaultValue;
    public static float GetFloat(string key, float defaultValue = 0f) => Values.ContainsKey(key) ? float.Parse(Values[key], CultureInfo.InvariantCulture) : defaultValue;
    public static string GetString(string key, string defaultValue = "") => Values.GetValueOrDefault(key, defaultValue);
    public static void SetInt(string key, int value) => Values[key] = value.ToString();
    public static void SetFloat(string key, float value) => Values[key] = value.ToString(CultureInfo.InvariantCulture);
    public static void SetString(string key, string value) => Values[key] = value;
    public static void Save() => File.WriteAllLines("playerprefs.txt", Values.Select(p => p.Key + "\t" + p.Value));
}

public static class Application
{
    public static event Action quitting;

    /// <summary>
    /// Only raises the event and the program keeps running, unlike a built Unity player, which
    /// shuts down.
    /// </summary>
    public static void Quit() => quitting?.Invoke();
}

public enum CursorLockMode { None, Locked }

public static class Cursor
{
    public static CursorLockMode lockState;
    public static bool visible = true;
}

public static class Screen
{
    public static bool fullScreen;
}

public static class AudioListener
{
    public static float volume = 1f;
}

public class AudioClip : Object
{
    public float length = 1f;
}

public class AudioSource : Component
{
    public AudioClip clip;
    public bool loop, isPlaying;
    public float volume = 1f;

    /// <summary>
    /// isPlaying stays true until Stop here, unlike Unity, where it turns false when a non-looping
    /// clip ends.
    /// </summary>
    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;

    public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
    {
        AudioSource source = new GameObject("One shot audio").AddComponent<AudioSource>();
        (source.transform.position, source.clip) = (position, clip);
        source.Play();
        Destroy(source.gameObject, clip.length);
    }
}

public class ParticleSystem : Component
{
    public struct MainModule
    {
        public float duration;
    }

    public MainModule main = new MainModule { duration = 1f };
    public bool isPlaying;

    public void Play() => isPlaying = true;
}

public class CanvasGroup : Component
{
    public bool interactable = true, blocksRaycasts = true;
}
