// Stand-in for Unity's object model: Object, GameObject, Component, Transform, RectTransform,
// Behaviour and MonoBehaviour, working for real on a tree of objects that Engine runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    /// <summary>
    /// Keeps game objects in a tree of transforms, each holding a local position and rotation from
    /// which world values are worked out up the parent chain. Instantiate clones a tree, copying
    /// each non-transform component memberwise, then points fields that refer into the source tree
    /// at their copies.
    /// </summary>
    public class Object {
        public string name { get; set; }
        internal bool destroyed;

        public static void DontDestroyOnLoad(Object target) {
            var go = target as GameObject ?? ((Component)target).gameObject;
            go.transform.root.gameObject.dontDestroy = true;
        }

        // Releases an asset such as a texture; it holds no memory outside this object here.
        public static void Destroy(Object obj) {
            // Only a flag is set, so a destroyed game object stays among its parent's children and
            // the roots; Unity removes it from the scene at the end of the frame.
            obj.destroyed = true;
        }

        public static T FindObjectOfType<T>() where T : Component {
            return Engine.SceneObjects().Select(go => go.GetComponent<T>()).FirstOrDefault(c => c != null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = Engine.Build(() => Clone(source, map));
            copy.transform.SetParent(parent, worldPositionStays);
            return (T)map[original];
        }

        // A deep copy of the tree; references between its members point into the copy.
        static GameObject Clone(GameObject source, Dictionary<Object, Object> map) {
            var copy = new GameObject(source.name + (source.transform.parent == null ? "(Clone)" : string.Empty), source.transform.GetType());
            copy.activeSelf = source.activeSelf;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var c in source.components.Where(c => !(c is Transform))) {
                var clone = (Component)c.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
                map[c] = clone;
                Engine.Awaken(clone);
            }
            foreach (var child in source.transform.children) {
                Clone(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            if (source.transform is RectTransform) {
                ((RectTransform)copy.transform).pivot = ((RectTransform)source.transform).pivot;
                ((RectTransform)copy.transform).sizeDelta = ((RectTransform)source.transform).sizeDelta;
            }
            if (source.transform.parent == null) {
                foreach (var c in copy.GetComponentsInChildren<Component>(true)) {
                    Remap(c, map);
                }
            }
            return copy;
        }

        static void Remap(Component c, Dictionary<Object, Object> map) {
            if (c is Transform) {
                return;
            }
            for (var t = c.GetType(); t != typeof(Component); t = t.BaseType) {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    var value = f.GetValue(c);
                    Object target;
                    if (value is Object && map.TryGetValue((Object)value, out target)) {
                        f.SetValue(c, target);
                    } else if (value is Events.UnityEventBase) {
                        f.SetValue(c, ((Events.UnityEventBase)value).CloneFor(map));
                    } else if (value is Material) {
                        // Each Material held in a field is copied for the clone, whereas Unity's
                        // Instantiate leaves a field that refers to an asset pointing at that same
                        // asset.
                        f.SetValue(c, ((Material)value).Copy());
                    }
                }
            }
        }

        public override string ToString() { return this.name; }
    }

    public class UnityException : Exception {
        public UnityException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute {
        public TooltipAttribute(string tooltip) { }
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroy;
        public Transform transform { get; private set; }
        public bool activeSelf { get; internal set; }
        public GameObject gameObject { get { return this; } }

        public GameObject(string name, params Type[] components) {
            this.name = name;
            this.activeSelf = true;
            this.transform = (Transform)Activator.CreateInstance(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            this.transform.gameObject = this;
            this.components.Add(this.transform);
            Engine.roots.Add(this);
            foreach (var t in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) {
                this.AddComponent(t);
            }
        }

        public bool activeInHierarchy {
            get { return this.activeSelf && (this.transform.parent == null || this.transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value) {
            // Only the flag changes; Unity also calls OnEnable or OnDisable on the object's
            // scripts.
            this.activeSelf = value;
        }

        public T AddComponent<T>() where T : Component {
            return (T)this.AddComponent(typeof(T));
        }

        public Component AddComponent(Type type) {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            this.components.Add(c);
            Engine.Awaken(c);
            return c;
        }

        public T GetComponent<T>() where T : Component {
            return this.components.OfType<T>().FirstOrDefault();
        }

        // By class name, with or without its namespace.
        public Component GetComponent(string type) {
            return this.components.FirstOrDefault(c => c.GetType().FullName == type || c.GetType().Name == type);
        }

        public T GetComponentInChildren<T>() where T : Component {
            return this.GetComponentsInChildren<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component {
            var found = new List<T>();
            this.Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive) where T : Component {
            if (!includeInactive && !this.activeSelf) {
                return;
            }
            found.AddRange(this.components.OfType<T>());
            foreach (var child in this.transform.children) {
                child.gameObject.Collect(found, includeInactive);
            }
        }

        public T GetComponentInParent<T>() where T : Component {
            for (var t = this.transform; t != null; t = t.parent) {
                var c = t.GetComponent<T>();
                if (c != null) {
                    return c;
                }
            }
            return null;
        }

        // An active object by name, or by a path of names such as "Canvas/Items".
        public static GameObject Find(string name) {
            var path = name.Trim('/').Split('/');
            return Engine.SceneObjects().Concat(Engine.roots.Where(r => r.dontDestroy).SelectMany(r => r.GetComponentsInChildren<Transform>().Select(t => t.gameObject)))
                .FirstOrDefault(go => Matches(go.transform, path, path.Length - 1));
        }

        static bool Matches(Transform t, string[] path, int i) {
            return t != null && t.name == path[i] && (i == 0 || Matches(t.parent, path, i - 1));
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return this.gameObject.transform; } }
        public new string name { get { return this.gameObject.name; } }
        public T GetComponent<T>() where T : Component { return this.gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() where T : Component { return this.gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInParent<T>() where T : Component { return this.gameObject.GetComponentInParent<T>(); }

        // One line of the screen dump; null shows nothing.
        internal virtual string Describe() { return null; }
    }

    public class Transform : Component {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Transform root { get { return this.parent == null ? this : this.parent.root; } }
        public int childCount { get { return this.children.Count; } }
        public Transform GetChild(int index) { return this.children[index]; }

        public Vector3 position {
            // World values here come from position and rotation alone; Unity's also apply the
            // parents' scale, which this Transform does not have.
            get { return this.parent == null ? this.localPosition : this.parent.position + this.parent.rotation * this.localPosition; }
            set { this.localPosition = this.parent == null ? value : Quaternion.Inverse(this.parent.rotation) * (value - this.parent.position); }
        }

        public Quaternion rotation {
            get { return this.parent == null ? this.localRotation : this.parent.rotation * this.localRotation; }
            set { this.localRotation = this.parent == null ? value : Quaternion.Inverse(this.parent.rotation) * value; }
        }

        public void SetParent(Transform parent, bool worldPositionStays) {
            var position = this.position;
            var rotation = this.rotation;
            if (this.parent != null) {
                this.parent.children.Remove(this);
            } else {
                Engine.roots.Remove(this.gameObject);
            }
            this.parent = parent;
            if (parent != null) {
                parent.children.Add(this);
            } else {
                Engine.roots.Add(this.gameObject);
            }
            if (worldPositionStays) {
                this.position = position;
                this.rotation = rotation;
            }
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle) {
            var q = Quaternion.AngleAxis(angle, axis);
            this.position = point + q * (this.position - point);
            this.rotation = q * this.rotation;
        }

        // A child by name or by a path of names, active or not.
        public Transform Find(string name) {
            var t = this;
            foreach (var part in name.Split('/')) {
                t = t == null ? null : t.children.FirstOrDefault(c => c.name == part);
            }
            return t;
        }

        public Transform FindChild(string name) { return this.Find(name); }

        internal override string Describe() { return this.localRotation.w > 0.99999f ? null : "rotation " + this.localRotation.eulerAngles; }
    }

    public class RectTransform : Transform {
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        // Bottom-left, top-left, top-right and bottom-right corners in world space.
        public void GetWorldCorners(Vector3[] corners) {
            // The rectangle is sizeDelta placed around the pivot, which matches Unity only when
            // the anchors meet at one point, and scale is left out.
            float left = -this.pivot.x * this.sizeDelta.x, bottom = -this.pivot.y * this.sizeDelta.y;
            float right = left + this.sizeDelta.x, top = bottom + this.sizeDelta.y;
            var local = new[] { new Vector3(left, bottom, 0), new Vector3(left, top, 0), new Vector3(right, top, 0), new Vector3(right, bottom, 0) };
            for (int i = 0; i < 4; i++) {
                corners[i] = this.position + this.rotation * local[i];
            }
        }
    }

    public class Behaviour : Component {
        public bool enabled { get; set; } = true;

        internal override string Describe() { return this.enabled ? null : this.GetType().Name + " off"; }
    }

    public class Coroutine {
        internal MonoBehaviour owner;
        internal string methodName;
        internal Stack<IEnumerator> routines = new Stack<IEnumerator>();
        internal object waitingFor;
        internal float resumeAt;
        internal bool done;
    }

    public class WaitForSeconds {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class MonoBehaviour : Behaviour {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) {
            return Engine.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName, object value) {
            var method = this.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return Engine.StartCoroutine(this, (IEnumerator)method.Invoke(this, new[] { value }), methodName);
        }

        public void StopCoroutine(string methodName) {
            Engine.StopCoroutines(c => c.owner == this && c.methodName == methodName);
        }

        public void StopCoroutine(Coroutine routine) {
            Engine.StopCoroutines(c => c == routine);
        }

        public void StopAllCoroutines() {
            Engine.StopCoroutines(c => c.owner == this);
        }
    }
}
