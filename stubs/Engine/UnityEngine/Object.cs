// Stand-in for the Unity engine (UnityEngine): objects, game objects, components, their lifecycle
// and Instantiate. Plain C#, only the members that the game calls; nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Base of every engine object: a name, and a null test that turns false once destroyed.</summary>
    public class Object
    {
        private string objectName = "";
        internal bool destroyed;
        internal bool destroyQueued;
        private static int nextId = 1;
        private int instanceId = nextId++;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        #region Null test

        public static bool operator ==(Object _a, Object _b)
        {
            bool aNull = ReferenceEquals(_a, null) || _a.destroyed;
            bool bNull = ReferenceEquals(_b, null) || _b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(_a, _b);
        }

        public static bool operator !=(Object _a, Object _b)
        {
            return !(_a == _b);
        }

        public static implicit operator bool(Object _o)
        {
            return !ReferenceEquals(_o, null) && !_o.destroyed;
        }

        public override bool Equals(object _other)
        {
            return _other is Object o ? this == o : (_other == null && destroyed);
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        #endregion

        #region Destroy

        /// <summary>Queues the object for destruction at the end of the frame.</summary>
        public static void Destroy(Object _o)
        {
            Destroy(_o, 0f);
        }

        public static void Destroy(Object _o, float _delay)
        {
            if (ReferenceEquals(_o, null) || _o.destroyed || _o.destroyQueued)
            {
                return;
            }
            if (_delay > 0f)
            {
                PlayerLoop.Delay(_delay, () => Destroy(_o));
                return;
            }
            _o.destroyQueued = true;
            PlayerLoop.QueueDestroy(_o);
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }

        #endregion

        #region Instantiate

        public static T Instantiate<T>(T _original) where T : Object
        {
            return (T)CloneObject(_original, null, false, null, null);
        }

        public static T Instantiate<T>(T _original, Transform _parent) where T : Object
        {
            return (T)CloneObject(_original, _parent, false, null, null);
        }

        public static T Instantiate<T>(T _original, Transform _parent, bool _worldPositionStays) where T : Object
        {
            return (T)CloneObject(_original, _parent, _worldPositionStays, null, null);
        }

        public static T Instantiate<T>(T _original, Vector3 _position, Quaternion _rotation) where T : Object
        {
            return (T)CloneObject(_original, null, false, _position, _rotation);
        }

        public static T Instantiate<T>(T _original, Vector3 _position, Quaternion _rotation, Transform _parent) where T : Object
        {
            return (T)CloneObject(_original, _parent, false, _position, _rotation);
        }

        public static Object Instantiate(Object _original)
        {
            return CloneObject(_original, null, false, null, null);
        }

        private static Object CloneObject(Object _original, Transform _parent, bool _worldStays, Vector3? _position, Quaternion? _rotation)
        {
            if (_original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (_original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Serializer.CreateBlank(so.GetType());
                var soMap = new Dictionary<object, object> { { so, copy } };
                Serializer.CopyFields(so, copy, soMap);
                copy.name = so.name + "(Clone)";
                return copy;
            }
            if (!(_original is Component) && !(_original is GameObject))
            {
                Object asset = _original.CopyAsset();
                asset.name = _original.name + "(Clone)";
                return asset;
            }
            GameObject source = _original is Component c ? c.gameObject : (GameObject)_original;
            var map = new Dictionary<object, object>();
            GameObject clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component src && !(src is Transform))
                {
                    Serializer.CopyFields(src, (Component)pair.Value, map);
                }
            }
            Transform t = clone.transform;
            Transform st = source.transform;
            if (_parent != null)
            {
                t.SetParent(_parent, _worldStays);
            }
            if (_position.HasValue)
            {
                t.position = _position.Value;
                t.rotation = _rotation.Value;
            }
            else if (_parent == null || _worldStays)
            {
                t.position = st.position;
                t.rotation = st.rotation;
            }
            clone.ActivateTree();
            return _original is Component ? (Object)map[_original] : clone;
        }

        private static GameObject CloneTree(GameObject _source, Dictionary<object, object> _map)
        {
            var go = new GameObject(_source.name, true);
            go.tag = _source.tag;
            go.layer = _source.layer;
            go.activeSelfField = _source.activeSelfField;
            _map[_source] = go;
            if (_source.transform is RectTransform)
            {
                go.ReplaceTransform();
            }
            foreach (Component comp in _source.components)
            {
                Component copy = comp is Transform ? go.transform : go.AttachComponent(comp.GetType(), false);
                if (comp is Transform srcT)
                {
                    go.transform.CopyLocalFrom(srcT);
                }
                if (comp is Behaviour b)
                {
                    ((Behaviour)copy).enabledField = b.enabledField;
                }
                _map[comp] = copy;
            }
            foreach (Transform child in _source.transform.children)
            {
                GameObject childClone = CloneTree(child.gameObject, _map);
                childClone.transform.SetParentRaw(go.transform);
            }
            return go;
        }

        #endregion

        /// <summary>A copy of an asset such as a material or a texture.</summary>
        internal virtual Object CopyAsset()
        {
            var copy = (Object)MemberwiseClone();
            copy.instanceId = nextId++;
            return copy;
        }

        #region Find

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only components are searched here, so asking for GameObject gives an empty array,
            // while Unity returns the active game objects.
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
        }

        #endregion
    }

    /// <summary>What Unity's serializer does to new components and copies (Instantiate).</summary>
    internal static class Serializer
    {
        public static object CreateBlank(Type _type)
        {
            object o = Activator.CreateInstance(_type, true);
            FillDefaults(o, 0);
            return o;
        }

        /// <summary>The serializer builds objects without a constructor when they have no empty one.</summary>
        private static object New(Type _type)
        {
            return _type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(_type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(_type);
        }

        public static IEnumerable<FieldInfo> SerializedFields(Type _type)
        {
            for (Type t = _type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                    {
                        yield return f;
                    }
                }
            }
        }

        private static bool IsSerializableClass(Type _t)
        {
            return _t.IsClass && !typeof(Object).IsAssignableFrom(_t) && _t != typeof(string) && !typeof(Delegate).IsAssignableFrom(_t)
                && (_t.IsDefined(typeof(SerializableAttribute), false) || typeof(Events.UnityEventBase).IsAssignableFrom(_t));
        }

        private static bool IsListType(Type _t)
        {
            return _t.IsArray || (_t.IsGenericType && _t.GetGenericTypeDefinition() == typeof(List<>));
        }

        /// <summary>Null lists, arrays and serializable classes become empty instances, as the serializer gives.</summary>
        public static void FillDefaults(object _o, int _depth)
        {
            if (_depth > 7)
            {
                return;
            }
            foreach (FieldInfo f in SerializedFields(_o.GetType()))
            {
                if (f.GetValue(_o) != null)
                {
                    continue;
                }
                Type ft = f.FieldType;
                if (ft.IsArray)
                {
                    f.SetValue(_o, Array.CreateInstance(ft.GetElementType(), 0));
                }
                else if (IsListType(ft))
                {
                    f.SetValue(_o, Activator.CreateInstance(ft));
                }
                else if (IsSerializableClass(ft) && !ft.IsAbstract)
                {
                    object inner = New(ft);
                    FillDefaults(inner, _depth + 1);
                    f.SetValue(_o, inner);
                }
            }
        }

        public static void CopyFields(object _src, object _dst, Dictionary<object, object> _map)
        {
            foreach (FieldInfo f in SerializedFields(_src.GetType()))
            {
                if (IsCopied(f.FieldType))
                {
                    f.SetValue(_dst, CloneValue(f.GetValue(_src), _map, 0));
                }
            }
        }

        private static bool IsCopied(Type _t)
        {
            // Fields typed object, an interface or an abstract class are copied here, and a plain
            // instance held there ends up shared through CloneValue's last return. Unity's
            // serializer leaves such fields out, so its clone keeps the initialiser value.
            return _t.IsValueType || _t == typeof(string) || typeof(Object).IsAssignableFrom(_t) || IsListType(_t) || IsSerializableClass(_t)
                || _t == typeof(object) || _t.IsInterface || _t.IsAbstract;
        }

        private static object CloneValue(object _v, Dictionary<object, object> _map, int _depth)
        {
            if (_v == null || _v is string || _v.GetType().IsValueType)
            {
                return _v;
            }
            if (_v is Object uo)
            {
                return _map.TryGetValue(uo, out object mapped) ? mapped : uo;
            }
            // Nested values past depth 7 come back null here, and FillDefaults stops at the same
            // depth. This is a shallower cut than the 10 levels Unity's serializer allows.
            if (_depth > 7)
            {
                return null;
            }
            if (_v is Array arr)
            {
                Array copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++)
                {
                    copy.SetValue(CloneValue(arr.GetValue(i), _map, _depth + 1), i);
                }
                return copy;
            }
            if (_v is IList list && IsListType(_v.GetType()))
            {
                var copy = (IList)Activator.CreateInstance(_v.GetType());
                foreach (object item in list)
                {
                    copy.Add(CloneValue(item, _map, _depth + 1));
                }
                return copy;
            }
            if (_v is Events.UnityEventBase ev)
            {
                return ev.Copy();
            }
            if (IsSerializableClass(_v.GetType()))
            {
                // The copy keeps the value's runtime type, so a derived instance in a base-typed
                // field stays derived. Unity serializes by the declared field type, so its clone
                // holds a base instance and the derived fields are lost.
                object copy = New(_v.GetType());
                foreach (FieldInfo f in SerializedFields(_v.GetType()))
                {
                    f.SetValue(copy, CloneValue(f.GetValue(_v), _map, _depth + 1));
                }
                return copy;
            }
            return _v;
        }
    }

    /// <summary>An object in the scene: its components, its place in the hierarchy and its active state.</summary>
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        private Transform transformField;

        /// <summary>
        /// Any string is accepted here, and FindGameObjectWithTag simply finds no match for an
        /// unknown tag. Unity throws a UnityException when a tag not defined in the project is set
        /// or searched for.
        /// </summary>
        public string tag = "Untagged";
        public int layer;
        public bool isStatic;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string _name) : this(_name, true)
        {
        }

        public GameObject(string _name, params Type[] _components) : this(_name, true)
        {
            foreach (Type t in _components)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string _name, bool _raw)
        {
            name = _name;
            transformField = new Transform();
            transformField.gameObjectField = this;
            components.Add(transformField);
            all.Add(this);
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Transform transform
        {
            get { return transformField; }
        }

        public bool activeSelf
        {
            get { return activeSelfField; }
        }

        public bool activeInHierarchy
        {
            get { return !destroyed && activeSelfField && (transformField.parent == null || transformField.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>Turns the object on or off, running Awake/OnEnable or OnDisable below it.</summary>
        public void SetActive(bool _value)
        {
            if (_value == activeSelfField)
            {
                return;
            }
            List<Behaviour> enabled = activeInHierarchy ? Tree(false).SelectMany(g => g.components).OfType<Behaviour>().Where(b => b.onEnableCalled).ToList() : new List<Behaviour>();
            activeSelfField = _value;
            if (!_value)
            {
                enabled.ForEach(b => b.Disabled());
            }
            else if (activeInHierarchy)
            {
                ActivateTree();
            }
        }

        internal IEnumerable<GameObject> Tree(bool _includeInactive = true)
        {
            if (!_includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            yield return this;
            foreach (Transform child in transformField.children.ToList())
            {
                foreach (GameObject g in child.gameObject.Tree(_includeInactive))
                {
                    yield return g;
                }
            }
        }

        internal IEnumerable<Component> TreeComponents()
        {
            return Tree().SelectMany(g => g.components.ToList());
        }

        /// <summary>Awakes and enables what has become active below this object.</summary>
        internal void ActivateTree()
        {
            if (!activeInHierarchy)
            {
                return;
            }
            foreach (Component c in Tree(false).SelectMany(g => g.components.ToList()).ToList())
            {
                c.Activated();
            }
        }

        #region Components

        internal Component AttachComponent(Type _type, bool _activate)
        {
            if (_type == typeof(RectTransform))
            {
                return ReplaceTransform();
            }
            var c = (Component)Serializer.CreateBlank(_type);
            c.gameObjectField = this;
            components.Add(c);
            if (_activate && activeInHierarchy)
            {
                c.Activated();
            }
            return c;
        }

        /// <summary>A UI object's transform is a RectTransform: it takes the place of the plain one.</summary>
        internal RectTransform ReplaceTransform()
        {
            if (transformField is RectTransform existing)
            {
                return existing;
            }
            var rt = new RectTransform();
            rt.gameObjectField = this;
            rt.CopyLocalFrom(transformField);
            Transform parent = transformField.parent;
            int index = transformField.GetSiblingIndex();
            foreach (Transform child in transformField.children.ToList())
            {
                child.SetParentRaw(rt);
            }
            transformField.SetParentRaw(null);
            rt.SetParentRaw(parent);
            rt.SetSiblingIndex(index);
            components[0] = rt;
            transformField = rt;
            return rt;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type _type)
        {
            return AttachComponent(_type, true);
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type _type)
        {
            return components.FirstOrDefault(c => !c.destroyed && _type.IsInstanceOfType(c));
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => !c.destroyed).OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool _includeInactive = false)
        {
            return GetComponentsInChildren<T>(_includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool _includeInactive = false)
        {
            return Tree(_includeInactive).SelectMany(g => g.components).Where(c => !c.destroyed).OfType<T>().ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transformField; t != null; t = t.parent)
            {
                if (t.gameObject.activeInHierarchy)
                {
                    T c = t.gameObject.GetComponent<T>();
                    if (c != null && !(c is Object o && o == null))
                    {
                        return c;
                    }
                }
            }
            return default;
        }

        #endregion

        public static GameObject FindGameObjectWithTag(string _tag)
        {
            return all.FirstOrDefault(g => g.tag == _tag && g.activeInHierarchy);
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            foreach (GameObject g in Tree().Reverse().ToList())
            {
                foreach (Component c in g.components.ToList())
                {
                    c.DestroyNow();
                }
                g.destroyed = true;
                all.Remove(g);
            }
            if (transformField.parent != null)
            {
                transformField.parent.children.Remove(transformField);
            }
        }
    }

    /// <summary>A part of a game object.</summary>
    public class Component : Object
    {
        internal GameObject gameObjectField;
        internal bool awoken;

        public GameObject gameObject
        {
            get { return gameObjectField; }
        }

        public Transform transform
        {
            get { return gameObjectField.transform; }
        }

        public override string name
        {
            get { return gameObjectField.name; }
            set { gameObjectField.name = value; }
        }

        public string tag
        {
            get { return gameObjectField.tag; }
            set { gameObjectField.tag = value; }
        }

        public T GetComponent<T>()
        {
            return gameObjectField.GetComponent<T>();
        }

        public Component GetComponent(Type _type)
        {
            return gameObjectField.GetComponent(_type);
        }

        public T[] GetComponents<T>()
        {
            return gameObjectField.GetComponents<T>();
        }

        public T GetComponentInChildren<T>(bool _includeInactive = false)
        {
            return gameObjectField.GetComponentInChildren<T>(_includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool _includeInactive = false)
        {
            return gameObjectField.GetComponentsInChildren<T>(_includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return gameObjectField.GetComponentInParent<T>();
        }

        /// <summary>Called when the component first finds itself active: Awake once, then OnEnable.</summary>
        internal virtual void Activated()
        {
            awoken = true;
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            destroyed = true;
            // Destroy on a Transform here flags it destroyed while it stays the object's
            // transform. Unity refuses to destroy a Transform, logs an error and leaves it as it
            // was.
            if (!(this is Transform) && gameObjectField != null)
            {
                gameObjectField.components.Remove(this);
            }
        }
    }

    /// <summary>A component that can be turned on and off.</summary>
    public class Behaviour : Component
    {
        internal bool enabledField = true;
        internal bool onEnableCalled;

        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (value == enabledField)
                {
                    return;
                }
                enabledField = value;
                if (!gameObjectField.activeInHierarchy || !awoken)
                {
                    return;
                }
                if (value)
                {
                    Enabled();
                }
                else
                {
                    Disabled();
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledField && gameObjectField != null && gameObjectField.activeInHierarchy; }
        }

        internal override void Activated()
        {
            if (!awoken)
            {
                awoken = true;
                Awoken();
            }
            if (enabledField && !onEnableCalled && gameObjectField.activeInHierarchy)
            {
                Enabled();
            }
        }

        internal virtual void Awoken()
        {
        }

        internal virtual void Enabled()
        {
            onEnableCalled = true;
        }

        internal virtual void Disabled()
        {
            onEnableCalled = false;
        }
    }

    /// <summary>A script: the engine calls its messages (Awake, Start, Update, ...) and runs its coroutines.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal override void Awoken()
        {
            PlayerLoop.behaviours.Add(this);
            Messages.Send(this, "Awake");
        }

        internal override void Enabled()
        {
            base.Enabled();
            Messages.Send(this, "OnEnable");
        }

        internal override void Disabled()
        {
            if (!onEnableCalled)
            {
                return;
            }
            base.Disabled();
            if (!gameObjectField.activeInHierarchy || destroyQueued || destroyed)
            {
                StopAllCoroutines();
            }
            Messages.Send(this, "OnDisable");
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            if (onEnableCalled)
            {
                destroyQueued = true;
                Disabled();
            }
            StopAllCoroutines();
            if (awoken)
            {
                Messages.Send(this, "OnDestroy");
            }
            PlayerLoop.behaviours.Remove(this);
            base.DestroyNow();
        }

        #region Coroutines

        public Coroutine StartCoroutine(IEnumerator _routine)
        {
            if (!gameObjectField.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return PlayerLoop.Start(this, _routine);
        }

        public void StopCoroutine(Coroutine _routine)
        {
            if (_routine != null)
            {
                _routine.Stop();
            }
        }

        public void StopCoroutine(IEnumerator _routine)
        {
            // Matching is by the enumerator across every owner, so a routine started by another
            // behaviour is stopped too. In Unity this overload only stops coroutines run by this
            // behaviour.
            PlayerLoop.coroutines.Where(c => c.routine == _routine).ToList().ForEach(c => c.Stop());
        }

        public void StopAllCoroutines()
        {
            PlayerLoop.coroutines.Where(c => c.owner == this).ToList().ForEach(c => c.Stop());
        }

        #endregion
    }

    /// <summary>An asset made of data, created with CreateInstance.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type _type)
        {
            var so = (ScriptableObject)Serializer.CreateBlank(_type);
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }
    }

    /// <summary>Finds and calls the message methods that scripts declare, public or private.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type _type, string _name)
        {
            if (cache.TryGetValue((_type, _name), out MethodInfo m))
            {
                return m;
            }
            for (Type t = _type; t != null && m == null; t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == _name && x.GetParameters().Length <= 1);
            }
            cache[(_type, _name)] = m;
            return m;
        }

        public static bool Has(object _target, string _name)
        {
            return Find(_target.GetType(), _name) != null;
        }

        /// <summary>Calls the message; an exception is logged and the frame goes on.</summary>
        public static void Send(object _target, string _name, object _arg = null)
        {
            MethodInfo m = Find(_target.GetType(), _name);
            if (m == null)
            {
                return;
            }
            try
            {
                object result = m.Invoke(_target, m.GetParameters().Length == 1 ? new[] { _arg } : null);
                // Any message that returns an IEnumerator is started as a coroutine here, Awake
                // and Update included. Unity runs Start and certain event messages as coroutines,
                // but not Awake, OnEnable or Update.
                if (result is IEnumerator routine && _target is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}
