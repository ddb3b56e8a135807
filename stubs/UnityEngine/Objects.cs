// Stand-in for the Unity engine (UnityEngine): objects, components and the transform hierarchy
// that src/ calls, with Object.Instantiate's deep copy.
using System;
using System.Collections.Generic;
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
        private static int lastInstanceID;
        private readonly int instanceID = ++lastInstanceID;

        public string name { get; set; }

        public int GetInstanceID() => instanceID;

        /// <summary>
        /// Copies the object, its children and their components into the scene. Fields are copied
        /// as Unity serializes them: engine state, public and [SerializeField] fields of
        /// serializable types; references into the copied hierarchy point at the copies, and each
        /// renderer gets its own material.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            var copies = new Dictionary<Object, Object>();
            var clone = CopyTree(original, null, copies);
            clone.name = original.name + "(Clone)";
            foreach (var (source, copy) in copies.Where(pair => pair.Key is Component && pair.Key is not Transform))
                CopyFields((Component) source, (Component) copy, copies);
            Engine.Awaken(clone);
            return clone;
        }

        private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(source.name) {activeSelf = source.activeSelf};
            copy.transform.Adopt(parent, source.transform);
            copies[source] = copy;
            copies[source.transform] = copy.transform;
            foreach (var component in source.components.Where(c => c is not Transform))
                copies[component] = copy.Attach((Component) Activator.CreateInstance(component.GetType(), true));
            foreach (var child in source.transform.children)
                CopyTree(child.gameObject, copy.transform, copies);
            return copy;
        }

        private static void CopyFields(Component source, Component copy, Dictionary<Object, Object> copies)
        {
            for (var type = source.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(field)) continue;
                    var value = field.GetValue(source);
                    // For other reference values, Unity serializes a nested serializable object
                    // field by field, so that object's own references are copied too. The branch
                    // below makes one MemberwiseClone, and whatever that object refers to stays
                    // shared.
                    if (value is Object reference && copies.TryGetValue(reference, out var inCopy)) value = inCopy;
                    else if (value != null && value is not Object && value is not string && !field.FieldType.IsValueType)
                        value = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(value, null);
                    field.SetValue(copy, value);
                }
            }
            if (copy is Renderer renderer) renderer.material = new Material(renderer.material);
        }

        private static bool IsSerialized(FieldInfo field)
        {
            if (field.DeclaringType!.Assembly == typeof(Object).Assembly) return true;
            var type = field.FieldType;
            return (field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsInitOnly &&
                   (type.IsPrimitive || type.IsEnum || type.IsValueType || type == typeof(string) ||
                    typeof(Object).IsAssignableFrom(type) || type.IsDefined(typeof(SerializableAttribute)));
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        /// <summary>Set by the host on the objects that it builds as prefabs: they get no messages.</summary>
        internal bool isPrefab;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = (Transform) Attach(new Transform());
            Engine.Register(this);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only sets the flag; Unity's SetActive also sends OnEnable or OnDisable to the object's
        /// behaviours, and this setter sends no message.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            // The object's name is copied once here, so a later rename, such as the (Clone) suffix
            // that Instantiate adds, does not reach its components. In Unity a component's name
            // always reads and writes its object's name.
            component.name = name;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component => (T) AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = Attach((Component) Activator.CreateInstance(type, true));
            Engine.Awaken(component);
            return component;
        }

        /// <summary>Components of this object and its active descendants; inactive objects are skipped.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            if (!activeInHierarchy) return Array.Empty<T>();
            return components.OfType<T>()
                .Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>()))
                .ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        private Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>Setting the parent keeps the world position, rotation and scale.</summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                var (worldPosition, worldRotation, worldScale) = (position, rotation, lossyScale);
                Adopt(value, this);
                position = worldPosition;
                rotation = worldRotation;
                var parentScale = value?.lossyScale ?? Vector3.one;
                localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            }
        }

        /// <summary>Moves under newParent, taking the local values of source.</summary>
        internal void Adopt(Transform newParent, Transform source)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            (localPosition, localRotation, localScale) = (source.localPosition, source.localRotation, source.localScale);
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 TransformPoint(Vector3 point)
        {
            var inParent = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parent == null ? inParent : parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var inParent = parent == null ? point : parent.InverseTransformPoint(point);
            var unscaled = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(unscaled.x / localScale.x, unscaled.y / localScale.y, unscaled.z / localScale.z);
        }

        /// <summary>Finds a direct child by name, or null.</summary>
        public Transform Find(string n) => children.FirstOrDefault(child => child.gameObject.name == n);

        /// <summary>Moves along the transform's own axes.</summary>
        public void Translate(Vector3 translation) => position += rotation * translation;

        /// <summary>Turns the forward axis toward the point, keeping world up as up.</summary>
        public void LookAt(Vector3 worldPosition)
        {
            var direction = worldPosition - position;
            var pitch = -MathF.Atan2(direction.y, MathF.Sqrt(direction.x * direction.x + direction.z * direction.z));
            var yaw = MathF.Atan2(direction.x, direction.z);
            rotation = Quaternion.Euler(pitch * Mathf.Rad2Deg, yaw * Mathf.Rad2Deg, 0);
        }
    }

    public class Material : Object
    {
        /// <summary>
        /// Unity has no parameterless Material constructor: a material is made from a shader or
        /// copied from another material.
        /// </summary>
        public Material()
        {
        }

        /// <summary>
        /// Copies only the colour, whereas Unity's copy constructor takes over the shader and all
        /// its properties.
        /// </summary>
        public Material(Material source)
        {
            color = source.color;
        }

        public Color color { get; set; } = Color.white;
    }

    public class Renderer : Component
    {
        private Material ownMaterial;

        public bool enabled { get; set; } = true;

        public Material material
        {
            get => ownMaterial ??= new Material();
            set => ownMaterial = value;
        }

        /// <summary>The world box around a unit cube drawn with this object's transform.</summary>
        public Bounds bounds
        {
            get
            {
                var extents = transform.lossyScale / 2;
                var rotation = transform.rotation;
                Vector3 Abs(Vector3 v) => new(MathF.Abs(v.x), MathF.Abs(v.y), MathF.Abs(v.z));
                var rotated = Abs(rotation * new Vector3(extents.x, 0, 0)) + Abs(rotation * new Vector3(0, extents.y, 0)) +
                              Abs(rotation * new Vector3(0, 0, extents.z));
                return new Bounds(transform.position, rotated * 2);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TextMesh : Component
    {
        public string text { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }

    /// <summary>A collider box of size one in the object's own scale.</summary>
    public class BoxCollider : Collider
    {
    }

    public class Rigidbody : Component
    {
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = 0.3f;
    }
}
