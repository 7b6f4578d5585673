// Stand-in for Unity's object model: objects, components, hierarchy, activation, messages, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().Name})";

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
                CopyFields((Component)pair.Key, (Component)pair.Value, map);
            clone.transform.SetParent(parent);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            if (!Host.loading) Host.Activate(clone);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            copy.activeSelf = source.activeSelf;
            if (source.transform is RectTransform rect)
            {
                copy.components[0] = new RectTransform { gameObject = copy, sizeDelta = rect.sizeDelta };
            }
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var component in source.components.Skip(1))
            {
                var made = (Component)Activator.CreateInstance(component.GetType(), true);
                made.gameObject = copy;
                copy.components.Add(made);
                map[component] = made;
            }
            foreach (var child in source.transform.children.ToList())
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour) || t.FullName == "Unity.Netcode.NetworkBehaviour") continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(to, CloneValue(f.GetValue(from), map));
            }
        }

        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        // Values are copied as Unity serializes them: references into the copied hierarchy point at
        // the copy, lists and events are the copy's own.
        static object CloneValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string or Delegate: return value;
                case Events.UnityEventBase e: return e.CloneFor(map);
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(CloneValue(a.GetValue(i), map), i);
                    return array;
                case IList list:
                    var copy = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list) copy.Add(CloneValue(item, map));
                    return copy;
                default:
                    return value.GetType().IsValueType ? value : memberwiseClone.Invoke(value, null);
            }
        }

        public static void Destroy(Object obj)
        {
            if (obj && !Host.pendingDestroy.Contains(obj)) Host.pendingDestroy.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            go.transform.root.gameObject.survivesLoad = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            if (typeof(T) == typeof(GameObject)) return Host.objects.Where(g => g.activeInHierarchy).Cast<T>().ToArray();
            return Host.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        string _name;
        public override string name { get => _name; set => _name = value; }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf { get; internal set; } = true;
        internal bool inScene, survivesLoad;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            _name = name;
            this.components.Add(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            this.components[0].gameObject = this;
            if (!Host.prefabMode)
            {
                inScene = true;
                Host.objects.Add(this);
            }
        }

        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => inScene && !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool was = activeInHierarchy;
            activeSelf = value;
            if (Host.loading) return;
            if (!was && activeInHierarchy) Host.Activate(this);
            else if (was && !activeInHierarchy) Host.Deactivate(this);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (!Host.loading && activeInHierarchy) Host.Activate(this);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            void Walk(GameObject go)
            {
                if (!go.activeSelf) return;
                found.AddRange(go.components.Where(c => !c.destroyed).OfType<T>());
                foreach (Transform child in go.transform) Walk(child.gameObject);
            }
            Walk(this);
            return found.ToArray();
        }

        internal T GetComponentInParent<T>() where T : Component
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T found) return found;
            return null;
        }

        static IEnumerable<GameObject> Active => Host.objects.Where(g => g.activeInHierarchy).ToList();
        public static GameObject Find(string name) => Active.FirstOrDefault(g => g.name == name);
        public static GameObject FindWithTag(string tag) => Active.FirstOrDefault(g => g.tag == tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Active.Where(g => g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Transform : Component, IEnumerable
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent == null ? this : _parent.root;

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            _parent?.children.Remove(this);
            _parent = parent;
            parent?.children.Add(this);
            if (worldPositionStays) { position = p; rotation = r; }
        }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * point;
        public Vector3 InverseTransformPoint(Vector3 point) => Quaternion.Inverse(rotation) * (point - position);
        public void Translate(Vector3 translation) => position += rotation * translation;
        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);
        public Transform Find(string name) => children.FirstOrDefault(c => c.name == name);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && mb.awoken && gameObject.activeInHierarchy) Host.SetEnabledState(mb, value);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enabledState;

        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float resumeAt;
        internal bool done;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }

    public class ScriptableObject : Object { }
}
