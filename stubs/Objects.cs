// Stand-in for the Unity engine's objects, components and scene: just what the scripts and the example host call.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Only a null reference is false here; Unity's operator also gives false for a destroyed
        /// object.
        /// </summary>
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null);

        /// <summary>
        /// Makes an empty object with the clone's name, active state and pose; Unity's Instantiate
        /// also copies the original's components and children.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(original.name + "(Clone)");
            copy.SetActive(original.activeSelf);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }
    }

    public class GameObject : Object
    {
        static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            scene.Add(this);
        }

        public Transform transform { get; }
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        /// <summary>Calls Awake and then OnEnable on the new component, as the engine does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            component.Call("Awake");
            component.Call("OnEnable");
            return component;
        }

        public static GameObject Find(string name) => scene.FirstOrDefault(g => g.activeInHierarchy && g.name == name);

        /// <summary>
        /// Components without the method are skipped silently; Unity by default logs an error when
        /// no component receives the message.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (var component in components.ToArray())
                component.Call(methodName, value);
        }

        /// <summary>For the host: drops every object and coroutine, as loading an empty scene would.</summary>
        public static void ClearScene()
        {
            scene.Clear();
            MonoBehaviour.routines.Clear();
        }

        internal static GameObject[] All => scene.ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        /// <summary>Calls the named method, private or not, when this component has it.</summary>
        internal void Call(string method, params object[] args) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<(IEnumerator routine, float resumeAt)> routines = new List<(IEnumerator, float)>();
        bool started;

        /// <summary>Runs the routine to its first yield; it goes on even when this behaviour is disabled.</summary>
        public void StartCoroutine(IEnumerator routine) => Step(routine);

        /// <summary>
        /// Routines here go on when their object is deactivated, where Unity stops them.
        /// </summary>
        static void Step(IEnumerator routine)
        {
            if (routine.MoveNext())
                routines.Add((routine, Time.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0f)));
        }

        /// <summary>
        /// For the host: plays one frame. Advances the clock, calls Start once and then Update on each enabled
        /// behaviour of each active object, then resumes the coroutines whose wait has passed.
        /// </summary>
        public static void PlayFrame(float seconds)
        {
            Time.deltaTime = seconds;
            Time.time += seconds;
            foreach (var go in GameObject.All.Where(g => g.activeInHierarchy))
            {
                foreach (var behaviour in go.components.OfType<MonoBehaviour>().ToArray().Where(b => b.enabled))
                {
                    if (!behaviour.started)
                    {
                        behaviour.started = true;
                        behaviour.Call("Start");
                    }
                    behaviour.Call("Update");
                }
            }
            foreach (var waiting in routines.Where(r => r.resumeAt <= Time.time).ToArray())
            {
                routines.Remove(waiting);
                Step(waiting.routine);
            }
        }
    }

    public class WaitForSeconds
    {
        public readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// No scale here, unlike Unity's Transform: a pose is position and rotation alone.
    /// </summary>
    public class Transform : Component
    {
        Transform parentTransform;
        Vector3 localPosition;

        public Quaternion localRotation = Quaternion.identity;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        /// <summary>Setting it keeps the world pose.</summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                var worldPosition = position;
                var worldRotation = rotation;
                parentTransform = value;
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Transform root => parent == null ? this : parent.root;

        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation);
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
    }

    public class Collider : Component
    {
    }

    /// <summary>Given by the host, which plays the physics.</summary>
    public class Collision
    {
        public Vector3 relativeVelocity;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;

        /// <summary>
        /// Unity's mesh getter gives the filter its own copy of the shared mesh on first use; here
        /// both name the same mesh.
        /// </summary>
        public Mesh mesh
        {
            get => sharedMesh;
            set => sharedMesh = value;
        }
    }

    public class SkinnedMeshRenderer : Component
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;
    }

    public class Mesh : Object
    {
        int[][] subMeshes = { new int[0] };

        /// <summary>
        /// These arrays are handed out as they are, so writing into one changes the mesh; Unity's
        /// getters return copies.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Vector2[] uv2 = new Vector2[0];
        public Color[] colors = new Color[0];
        public BoneWeight[] boneWeights = new BoneWeight[0];
        public Matrix4x4[] bindposes = new Matrix4x4[0];

        public int subMeshCount
        {
            get => subMeshes.Length;
            set => subMeshes = Enumerable.Range(0, value).Select(i => i < subMeshes.Length ? subMeshes[i] : new int[0]).ToArray();
        }

        /// <summary>The index lists of all submeshes, one after another.</summary>
        public int[] triangles => subMeshes.SelectMany(t => t).ToArray();

        public int[] GetTriangles(int submesh) => (int[])subMeshes[submesh].Clone();

        public void SetTriangles(int[] triangles, int submesh) => subMeshes[submesh] = (int[])triangles.Clone();

        /// <summary>Nothing in this stand-in reads bounds, so there is nothing to recalculate.</summary>
        public void RecalculateBounds()
        {
        }
    }

    public class Sprite : Object
    {
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text;
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
    }
}
