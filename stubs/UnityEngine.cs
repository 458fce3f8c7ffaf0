// Stand-in for the Unity engine: only the members that the game calls. It draws nothing and simulates
// no physics, but it keeps a scene of GameObjects and sends the engine's messages (Awake, Start,
// OnMouseDown, OnCollisionEnter...) the way Unity does. Engine is the host's part: it steps frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        // Unity treats a destroyed object as null.
        private static Object Live(Object o) => o is null || o.destroyed ? null : o;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(Live(a), Live(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => $"{name} ({GetType().FullName})";

        /// <summary>
        /// Destruction here is immediate. Unity delays it until after the current Update loop, so
        /// code later in the same frame can see a difference.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
            if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
            }
            else if (obj is GameObject gameObject)
            {
                GameObject.all.Remove(gameObject);
                gameObject.components.ForEach(c => c.destroyed = true);
                gameObject.transform.children.ToList().ForEach(t => Destroy(t.gameObject));
            }
        }

        // Clones the hierarchy; references inside it point at the clones. Serialized fields are copied.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            Dictionary<Object, Object> clones = new Dictionary<Object, Object>();
            GameObject clone = Copy(original, null, clones);
            foreach (KeyValuePair<Object, Object> pair in clones.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                for (Type type = pair.Key.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!field.IsInitOnly && (field.IsPublic || field.IsDefined(typeof(SerializeField))))
                        {
                            object value = field.GetValue(pair.Key);
                            field.SetValue(pair.Value, value is Object obj && clones.TryGetValue(obj, out Object inside) ? inside : value);
                        }
                    }
                }
            }
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            clone.Wake();
            return clone;
        }

        private static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> clones)
        {
            GameObject clone = new GameObject(parent == null ? original.name + "(Clone)" : original.name);
            clone.active = original.active;
            clone.transform.position = original.transform.position;
            clone.transform.rotation = original.transform.rotation;
            clone.transform.SetParent(parent);
            clones[original] = clone;
            clones[original.transform] = clone.transform;
            foreach (Component component in original.components)
            {
                Component copy = (Component)Activator.CreateInstance(component.GetType());
                copy.gameObject = clone;
                clone.components.Add(copy);
                clones[component] = copy;
            }
            foreach (Transform child in original.transform.children)
            {
                Copy(child.gameObject, clone.transform, clones);
            }
            return clone;
        }
    }

    public class GameObject : Object
    {
        internal static List<GameObject> all = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        internal bool active = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            all.Add(this);
        }

        public GameObject gameObject => this;
        public Transform transform { get; }
        public bool activeSelf => active;

        public static GameObject Find(string name) => all.FirstOrDefault(g => g.active && g.name == name);

        public void SetActive(bool value)
        {
            active = value;
            Wake();
        }

        // Awake reaches a component once its GameObject is active, as in Unity.
        internal void Wake()
        {
            if (!active)
            {
                return;
            }
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().Where(b => !b.awoken).ToList())
            {
                behaviour.awoken = true;
                behaviour.Call("Awake");
            }
            transform.children.ForEach(t => t.gameObject.Wake());
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            Wake();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        // Calls the named method, of any access level, on each component.
        public void SendMessage(string methodName, object value)
        {
            components.ToList().ForEach(c => c.Call(methodName, value));
        }

        /// <summary>
        /// A component without the method is skipped in silence, whereas Unity's SendMessage logs
        /// an error by default when no component receives it.
        /// </summary>
        public void SendMessage(string methodName)
        {
            components.ToList().ForEach(c => c.Call(methodName));
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            // Children are searched even when inactive, unlike Unity, whose GetComponentInChildren
            // skips inactive GameObjects unless includeInactive is passed.
            for (int i = 0; found == null && i < transform.children.Count; i++)
            {
                found = transform.children[i].GetComponentInChildren<T>();
            }
            return found;
        }

        internal void Call(string methodName, params object[] args)
        {
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
                if (method != null)
                {
                    method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
                    return;
                }
            }
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        private Transform parent;

        /// <summary>
        /// Positions are world-only here: moving a parent leaves its children where they are,
        /// unlike Unity, where children follow their parent.
        /// </summary>
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        /// <summary>
        /// Returns nothing, where Unity returns a Coroutine handle. As in Unity, the routine runs
        /// to its first yield at once.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Coroutine coroutine = new Engine.Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(coroutine);
            coroutine.Advance();
        }

        public void StopAllCoroutines()
        {
            Engine.coroutines.RemoveAll(c => c.owner == this);
        }
    }

    // The host's part of the engine loop; not a Unity API.
    public static class Engine
    {
        internal class Coroutine
        {
            public MonoBehaviour owner;
            public IEnumerator routine;
            public double resumeAt;

            public void Advance()
            {
                if (!routine.MoveNext())
                {
                    coroutines.Remove(this);
                    return;
                }
                // Only WaitForSeconds delays a resume, and any other yielded value resumes at the
                // next Step. In Unity, instructions such as WaitForEndOfFrame or a yielded
                // Coroutine keep their own timing.
                resumeAt = Time.timeAsDouble + (routine.Current is WaitForSeconds wait ? wait.seconds : 0);
            }
        }

        internal static List<Coroutine> coroutines = new List<Coroutine>();

        // One frame: the clock moves on, pending Start messages go out, due coroutines resume.
        public static void Step(float seconds)
        {
            Time.timeAsDouble += seconds;
            foreach (MonoBehaviour behaviour in GameObject.all.Where(g => g.active).SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.awoken && !b.started).ToList())
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (coroutines.Contains(coroutine) && coroutine.resumeAt <= Time.timeAsDouble)
                {
                    coroutine.Advance();
                }
            }
        }

        // Loading a scene destroys the objects of the one before.
        public static void NewScene()
        {
            GameObject.all.ToList().ForEach(Object.Destroy);
            coroutines.Clear();
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        public static double timeAsDouble { get; internal set; }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);

        /// <summary>
        /// Prints the ray to standard error and ignores color, duration and depthTest, where Unity
        /// draws a line in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) => Console.Error.WriteLine($"ray from {start} along {dir}");
    }

    public struct Color
    {
        public float r, g, b, a;

        public static Color green => new Color { g = 1, a = 1 };
    }

    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;

        // Not a Unity member: the last force the body was given, for the host to read.
        public Vector3 force { get; private set; }

        /// <summary>
        /// Only records the force and nothing moves, whereas Unity's AddForce feeds the physics
        /// simulation that would push the body and raise collisions.
        /// </summary>
        public void AddForce(Vector3 force) => this.force = force;

        public void AddForce(float x, float y, float z) => force = new Vector3(x, y, z);
    }

    public class Collision
    {
        public Collision(GameObject gameObject, Vector3 relativeVelocity)
        {
            this.gameObject = gameObject;
            this.relativeVelocity = relativeVelocity;
        }

        public GameObject gameObject { get; }
        public Vector3 relativeVelocity { get; }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 zero => new Vector3(0, 0, 0);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public void Set(float newX, float newY, float newZ)
        {
            x = newX;
            y = newY;
            z = newZ;
        }

        public static Vector3 Normalize(Vector3 value) => value.magnitude > 1E-05f ? value * (1 / value.magnitude) : zero;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public void Set(float newX, float newY, float newZ, float newW) => this = new Quaternion(newX, newY, newZ, newW);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            double half = angle * Math.PI / 360;
            Vector3 v = Vector3.Normalize(axis) * (float)Math.Sin(half);
            return new Quaternion(v.x, v.y, v.z, (float)Math.Cos(half));
        }

        // Turns about z, then x, then y, in degrees.
        public static Quaternion Euler(float x, float y, float z) =>
            AngleAxis(y, new Vector3(0, 1, 0)) * AngleAxis(x, new Vector3(1, 0, 0)) * AngleAxis(z, new Vector3(0, 0, 1));

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            Vector3 u = new Vector3(rotation.x, rotation.y, rotation.z);
            Vector3 t = Cross(u, point) * 2;
            return point + t * rotation.w + Cross(u, t);
        }

        private static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }
}
