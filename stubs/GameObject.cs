// Stand-in for the Unity engine API (not Unity's code): GameObject, Component, Behaviour, MonoBehaviour, Transform, RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeSelfField = true;
        [NonSerialized] internal bool isAsset;
        [NonSerialized] internal bool dontDestroy;

        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components)
            : this(name, components.Any(t => typeof(RectTransform).IsAssignableFrom(t)))
        {
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal GameObject(string name, bool rect)
        {
            _name = name;
            transform = rect ? new RectTransform() : new Transform();
            transform._gameObject = this;
            components.Add(transform);
            Engine.Register(this);
        }

        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => activeSelfField && (transform._parent == null || transform._parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            bool was = activeInHierarchy;
            activeSelfField = value;
            if (was != activeInHierarchy) Engine.ActivationChanged(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (typeof(RectTransform).IsAssignableFrom(type) && !(transform is RectTransform)) MakeRectTransform();
                return transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type needed in req.types)
                    if (needed != null && GetComponent(needed) == null) AddComponent(needed);
            var c = (Component)Activator.CreateInstance(type);
            Attach(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c._gameObject = this;
            components.Add(c);
            Engine.ComponentAdded(c);
        }

        // A RectTransform requirement replaces the plain Transform, keeping its place in the hierarchy.
        void MakeRectTransform()
        {
            Transform old = transform;
            var rt = new RectTransform
            {
                _gameObject = this, _localPosition = old._localPosition, _localEuler = old._localEuler,
                _localScale = old._localScale, _parent = old._parent,
            };
            rt._children.AddRange(old._children);
            foreach (Transform child in rt._children) child._parent = rt;
            if (old._parent != null) old._parent._children[Engine.IndexOfRef(old._parent._children, old)] = rt;
            components[0] = rt;
            transform = rt;
            old.destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            foreach (GameObject g in Subtree(includeInactive))
                foreach (Component c in g.components) if (c is T t) result.Add(t);
            return result.ToArray();
        }

        // This object and all its descendants, parents before children.
        internal List<GameObject> Subtree(bool includeInactive = true)
        {
            var list = new List<GameObject>();
            void Walk(GameObject g)
            {
                if (!includeInactive && !g.activeInHierarchy) return;
                list.Add(g);
                foreach (Transform child in g.transform._children) Walk(child.gameObject);
            }
            Walk(this);
            return list;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;

        internal override string GetName() => _gameObject != null ? _gameObject.name : _name;
        internal override void SetName(string value) { if (_gameObject != null) _gameObject.name = value; else _name = value; }

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => _gameObject.GetComponent(type);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting enabled here only stores the flag. In Unity a change also calls OnEnable or
        /// OnDisable on an active object.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awakened;
        [NonSerialized] internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in Engine.coroutines.ToArray())
                if (ReferenceEquals(c.owner, this) && ReferenceEquals(c.routine, routine)) Engine.StopCoroutine(c);
        }

        public void StopAllCoroutines() => Engine.StopCoroutines(this);
    }

    public class Transform : Component, IEnumerable
    {
        internal Vector3 _localPosition;
        internal Vector3 _localEuler;
        internal Vector3 _localScale = Vector3.one;
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal List<Transform> _children = new List<Transform>();

        public Transform parent => _parent;
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }

        // World values compose parent position and scale; rotation is not composed.
        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.position + Mul(_parent.lossyScale, _localPosition);
            set => _localPosition = _parent == null ? value : Div(value - _parent.position, _parent.lossyScale);
        }

        public Vector3 lossyScale => _parent == null ? _localScale : Mul(_parent.lossyScale, _localScale);

        public Vector3 localEulerAngles
        {
            get => new Vector3(Wrap(_localEuler.x), Wrap(_localEuler.y), Wrap(_localEuler.z));
            set => _localEuler = value;
        }

        /// <summary>
        /// In Unity, rotation is the world rotation through all parents. Here it reads and writes
        /// only the local Euler angles.
        /// </summary>
        public Quaternion rotation
        {
            get => Quaternion.Euler(_localEuler);
            set => _localEuler = value.eulerAngles;
        }

        /// <summary>
        /// Adding Euler angles matches Unity's local-space Rotate only for a turn about one axis,
        /// since Unity composes the rotations as quaternions.
        /// </summary>
        public void Rotate(Vector3 eulers) => _localEuler += eulers;

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            if (_parent != null) _parent._children.RemoveAt(Engine.IndexOfRef(_parent._children, this));
            _parent = p;
            if (p != null) p._children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                _localScale = p == null ? scale : Div(scale, p.lossyScale);
            }
            if (wasActive != gameObject.activeInHierarchy) Engine.ActivationChanged(gameObject);
        }

        static float Wrap(float angle)
        {
            angle %= 360f;
            if (angle < 0f) angle += 360f;
            return angle >= 360f ? 0f : angle;
        }
        static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
    }

    public class RectTransform : Transform
    {
        internal Vector2 _sizeDelta = new Vector2(100f, 100f);
        public Vector2 sizeDelta { get => _sizeDelta; set => _sizeDelta = value; }
    }
}
