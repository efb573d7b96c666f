// Stand-in for the Unity engine, not the engine: objects, components and transforms, only as far as src/ and example/ use them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // Only whole objects are destroyed here; they leave the scene at the end of the frame.
        public static void Destroy(Object obj) => Engine.Destroy((GameObject)obj);

        // An active copy of the object, its children and its components (field values copied).
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            // The copy keeps the original's name here, unlike Unity, which appends "(Clone)".
            GameObject copy = original.Copy(null);
            copy.activeSelf = true;
            copy.transform.position = position;
            return copy;
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public bool activeSelf = true;
        internal bool destroyed;
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new()
        {
            // No Awake or OnEnable is called here, unlike Unity, which runs Awake when a script is
            // added to an active object.
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>()
        {
            // The object's own component is returned here even when the object is inactive, unlike
            // Unity, which by default returns components only from active objects.
            T found = GetComponent<T>();
            foreach (Transform child in transform.children)
                if (found == null && child.gameObject.activeSelf) found = child.gameObject.GetComponentInChildren<T>();
            return found;
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value) => activeSelf = value;

        // Calls the method on each script of the active object, with the value where one is given.
        public void SendMessage(string methodName, object value = null) =>
            Engine.Send(this, methodName, value == null ? new object[0] : new[] { value });

        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

        public static GameObject FindGameObjectWithTag(string tag) => Engine.objects.FirstOrDefault(o => o.tag == tag && o.activeInHierarchy);

        internal GameObject Copy(Transform parent)
        {
            GameObject copy = new GameObject(name) { tag = tag, activeSelf = activeSelf };
            foreach (Component component in components.Where(c => !(c is Transform)))
            {
                Component clone = component.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            copy.transform.Attach(parent);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localScale = transform.localScale;
            foreach (Transform child in transform.children) child.gameObject.Copy(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
        internal virtual Component Clone() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(gameObject, routine);

        public static void print(object message) => Debug.Log(message);
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        // Setting the parent keeps the world position.
        public Transform parent
        {
            get => parentTransform;
            set { Vector3 world = position; Attach(value); position = world; }
        }

        // The parent's position plus localPosition, its x and y scaled by the parent's localScale.
        public Vector3 position
        {
            get
            {
                if (parentTransform == null) return localPosition;
                Vector3 origin = parentTransform.position, scale = parentTransform.localScale;
                return new Vector3(origin.x + localPosition.x * scale.x, origin.y + localPosition.y * scale.y, origin.z + localPosition.z);
            }
            set
            {
                if (parentTransform == null) { localPosition = value; return; }
                Vector3 origin = parentTransform.position, scale = parentTransform.localScale;
                localPosition = new Vector3((value.x - origin.x) / scale.x, (value.y - origin.y) / scale.y, value.z - origin.z);
            }
        }

        /// <summary>
        /// Only direct children are matched, by whole name, here; Unity's Find also takes a path
        /// such as "a/b".
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.gameObject.name == name);

        internal void Attach(Transform parent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
        }
    }
}
