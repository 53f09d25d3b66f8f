// Stand-in for Unity's UnityEngine module (Unity can't be had here): only the members that the game's
// scripts call, with the Unity behaviour those calls rely on. Nothing is drawn or heard.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName;
        internal bool destroyed;
        public virtual string name { get { return objectName; } set { objectName = value; } }
        internal virtual bool alive => !destroyed;

        // As in Unity, the object goes at the end of the frame.
        public static void Destroy(GameObject obj)
        {
            if (obj) Host.destroys.Add(obj);
        }

        // Clones the object with its components: public fields copied (lists as new lists), the rest
        // as the component's own initialisers leave them. The clone stands at the scene's root.
        public static GameObject Instantiate(GameObject original)
        {
            // Only the object's own components are copied. Unity also clones the children and
            // points references inside the copied hierarchy at the copies; here children are not
            // cloned and fields keep their original references. No Awake is sent.
            GameObject clone = new GameObject(original.name + "(Clone)") { layer = original.layer };
            clone.SetActive(original.activeSelf);
            clone.transform.position = original.transform.position;
            clone.transform.rotation = original.transform.rotation;
            foreach (Component component in original.components.Where(c => !(c is Transform)))
            {
                Component copy = (Component)Activator.CreateInstance(component.GetType());
                foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    object value = field.GetValue(component);
                    if (value is IList list) value = Activator.CreateInstance(value.GetType(), list);
                    field.SetValue(copy, value);
                }
                copy.gameObject = clone;
                clone.components.Add(copy);
            }
            return clone;
        }

        // A destroyed object equals null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || !a.alive, bNull = (object)b == null || !b.alive;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object obj) => obj != null;
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public class GameObject : Object
    {
        // Every live object of the scene, roots and children.
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            all.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes, while Unity also sends OnEnable or OnDisable.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            // No Awake or OnEnable is sent, unlike Unity, which calls them at once on an active
            // object.
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T GetComponentInParent<T>() where T : Component
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T found) return found;
            return null;
        }

        // Active objects only, this one first, then its children in order.
        public T[] GetComponentsInChildren<T>() where T : Component
        {
            if (!activeInHierarchy) return new T[0];
            return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
        }

        // A path such as "/Board/E4": a root by name, then its children by name; active objects only.
        public static GameObject Find(string path)
        {
            string[] names = path.TrimStart('/').Split('/');
            // The first name matches roots only, even without a slash, whereas Unity searches the
            // whole scene for a name that has no slash.
            GameObject found = all.FirstOrDefault(g => g.transform.parent == null && g.name == names[0]);
            foreach (string child in names.Skip(1))
                found = found?.transform.children.Select(t => t.gameObject).FirstOrDefault(g => g.name == child);
            return found != null && found.activeInHierarchy ? found : null;
        }

        internal void Remove()
        {
            foreach (Transform child in transform.children.ToList()) child.gameObject.Remove();
            destroyed = true;
            transform.parent = null;
            all.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        internal override bool alive => !gameObject.destroyed;
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() where T : Component => gameObject.GetComponentInParent<T>();
    }

    // Positions are world positions; setting a parent keeps them, as Unity's parent setter does.
    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; }

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        // As in Unity, the routine runs at once up to its first yield.
        public void StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public float sqrMagnitude => x * x + y * y;
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float k) => new Vector3(a.x * k, a.y * k, a.z * k);
        internal float this[int axis] => axis == 0 ? x : axis == 1 ? y : z;
    }

    // Holds the Euler angles themselves; eulerAngles gives them back in [0, 360), as Unity does.
    public struct Quaternion
    {
        float x, y, z;
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { x = x, y = y, z = z };
        public Vector3 eulerAngles => new Vector3(Wrap(x), Wrap(y), Wrap(z));
        static float Wrap(float angle) => (angle % 360 + 360) % 360;
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02 s per frame, whereas Unity's deltaTime follows the real frame time.
        /// </summary>
        public static float deltaTime => 0.02f;
        internal static float time;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        // The game's data folder, beside the program.
        public static string dataPath => System.IO.Path.Combine(AppContext.BaseDirectory, "Data");
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public void Play() { }
    }

    public class ParticleSystem : Component
    {
        public void Play() { }
    }

    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Collider collider;
    }

    public struct LayerMask
    {
        int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, ~0);

        // The nearest box collider on an active object whose layer is in the mask.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float nearest = maxDistance;
            foreach (GameObject obj in GameObject.all.Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0))
                foreach (BoxCollider box in obj.components.OfType<BoxCollider>())
                {
                    // Starting enter at 0 lets a ray that begins inside a box hit it at distance
                    // 0, whereas Unity misses colliders that contain the origin. Boxes are
                    // axis-aligned and ignore rotation and scale.
                    float enter = 0, exit = float.PositiveInfinity;
                    for (int axis = 0; axis < 3; axis++)
                    {
                        float low = box.transform.position[axis] - box.size[axis] / 2, high = low + box.size[axis];
                        float o = ray.origin[axis], d = ray.direction[axis];
                        if (d == 0) { if (o < low || o > high) exit = -1; continue; }
                        float t1 = (low - o) / d, t2 = (high - o) / d;
                        enter = Math.Max(enter, Math.Min(t1, t2));
                        exit = Math.Min(exit, Math.Max(t1, t2));
                    }
                    if (enter <= exit && enter <= nearest)
                    {
                        nearest = enter;
                        hitInfo.collider = box;
                    }
                }
            return hitInfo.collider != null;
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Gives the first Camera on any object, active or not, while Unity gives the first enabled
        /// camera tagged MainCamera.
        /// </summary>
        public static Camera main => GameObject.all.Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        // A plain top-down view: screen x and y are the world's x and z, looking straight down.
        public Ray ScreenPointToRay(Vector2 position) => new Ray(new Vector3(position.x, transform.position.y, position.y), Vector3.down);
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public static class Input
    {
        static readonly bool[] down = new bool[3], up = new bool[3];
        public static bool GetMouseButtonDown(int button) => down[button];
        public static bool GetMouseButtonUp(int button) => up[button];

        // The host's mouse: a press or release holds for the current frame.
        public static void SetMouseButton(int button, bool pressed) => (pressed ? down : up)[button] = true;
        internal static void EndFrame() { Array.Clear(down); Array.Clear(up); }
    }
}
