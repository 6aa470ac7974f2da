// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform and RectTransform, with Unity's null semantics for destroyed objects,
// the script lifecycle (driven by EngineHost) and Instantiate cloning a whole hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public enum HideFlags
    {
        /// <summary>
        /// Only None exists in this stub; Unity's HideFlags also has other flags, such as
        /// HideAndDontSave.
        /// </summary>
        None = 0
    }

    public class Object
    {
        static int nextId;
        readonly int instanceId = ++nextId;
        string objectName = "";
        internal bool destroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        public override string ToString() => name + " (" + GetType().Name + ")";

        public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && destroyed);
        public override int GetHashCode() => instanceId;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj)
            {
                EngineHost.QueueDestroy(obj, t);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go)
            {
                // This stub marks the root of whatever hierarchy the target sits in; Unity only
                // applies DontDestroyOnLoad to root objects, or components on them, and logs a
                // warning for any other.
                go.transform.root.gameObject.dontDestroyOnLoad = true;
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return EngineHost.AllGameObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, true, Tuple.Create(position, rotation));

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, true, Tuple.Create(position, rotation));

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null);
    }

    public struct Scene
    {
        internal int index;
        internal string sceneName;

        public int buildIndex => index;
        public string name => sceneName;
        public bool IsValid() => sceneName != null;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool dontDestroyOnLoad;
        internal bool isPrefabAsset;
        internal Scene owningScene;
        Transform ownTransform;

        /// <summary>
        /// Any string is accepted here; Unity throws when the tag is not defined in the project's
        /// tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored here; Unity only accepts layers 0 to 31 and logs an error for others.
        /// </summary>
        public int layer { get; set; }

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, null)
        {
        }

        public GameObject(string name, params Type[] types) : this(name, types != null && types.Contains(typeof(RectTransform)), types)
        {
        }

        internal GameObject(string name, bool rect, Type[] types)
        {
            this.name = name;
            owningScene = EngineHost.SceneForNewObjects;
            ownTransform = rect ? new RectTransform() : new Transform();
            ownTransform.owner = this;
            components.Add(ownTransform);
            EngineHost.Register(this);
            if (types != null)
            {
                foreach (var t in types)
                {
                    AddComponent(t);
                }
            }
        }

        public Transform transform => ownTransform;
        public GameObject gameObject => this;
        public Scene scene => transform.root.gameObject.owningScene;

        public bool activeSelf => active;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = ownTransform; t != null; t = t.parent)
                {
                    if (!t.owner.active)
                    {
                        return false;
                    }
                }
                return !destroyed;
            }
        }

        /// <summary>True for prefab assets the host builds: never in play, only cloned.</summary>
        internal bool IsAsset => transform.root.gameObject.isPrefabAsset;

        public void SetActive(bool value)
        {
            if (active == value || destroyed)
            {
                return;
            }
            bool was = activeInHierarchy;
            active = value;
            bool now = activeInHierarchy;
            if (was != now)
            {
                EngineHost.HierarchyActivationChanged(this, now);
            }
        }

        public bool CompareTag(string tag) => this.tag == tag;

        void ReplaceTransform()
        {
            var old = ownTransform;
            var rect = new RectTransform { owner = this };
            rect.localPosition = old.localPosition;
            rect.localRotation = old.localRotation;
            rect.localScale = old.localScale;
            foreach (var child in old.children.ToList())
            {
                child.SetParent(rect, false);
            }
            var parent = old.parent;
            if (parent != null)
            {
                int index = parent.children.IndexOf(old);
                parent.children[index] = rect;
                rect.ReplaceParent(parent);
            }
            components[components.IndexOf(old)] = rect;
            ownTransform = rect;
            old.destroyed = true;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && GetComponent(needed) == null)
                    {
                        AddComponent(needed);
                    }
                }
            }
            if (type == typeof(RectTransform))
            {
                if (!(ownTransform is RectTransform))
                {
                    ReplaceTransform();
                }
                return ownTransform;
            }
            // DisallowMultipleComponent is not checked, so a second component of such a type is
            // still added; Unity refuses it.
            var component = (Component)Activator.CreateInstance(type, true);
            component.owner = this;
            components.Add(component);
            EngineHost.ComponentAdded(component);
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            result.AddRange(go.components.Where(c => !c.destroyed).OfType<T>());
            foreach (var child in go.transform.children)
            {
                Collect(child.owner, includeInactive, result);
            }
        }

        /// <summary>
        /// Receivers are looked up even when the object is inactive; Unity does not send messages
        /// to inactive objects.
        /// </summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool found = false;
            foreach (var c in components.OfType<MonoBehaviour>().ToList())
            {
                var method = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method != null)
                {
                    found = true;
                    try
                    {
                        method.Invoke(c, method.GetParameters().Length == 0 ? null : new[] { value });
                    }
                    catch (TargetInvocationException e)
                    {
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
            }
            if (!found && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;

        public override string name
        {
            get => owner != null ? owner.name : base.name;
            set
            {
                if (owner != null)
                {
                    owner.name = value;
                }
            }
        }

        public string tag
        {
            get => owner.tag;
            set => owner.tag = value;
        }

        public bool CompareTag(string tag) => owner.CompareTag(tag);
        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            owner.SendMessage(methodName, value, options);
        }
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                if (this is MonoBehaviour mb && owner != null && owner.activeInHierarchy && !owner.IsAsset && !EngineHost.Building)
                {
                    if (value)
                    {
                        EngineHost.Enable(mb);
                    }
                    else
                    {
                        EngineHost.Disable(mb);
                    }
                }
            }
        }

        public bool isActiveAndEnabled => isEnabled && owner != null && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool onEnableCalled;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) => StartCoroutine(routine, null);

        public Coroutine StartCoroutine(string methodName)
        {
            var method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return StartCoroutine((IEnumerator)method.Invoke(this, null), methodName);
        }

        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                return null;
            }
            if (owner == null || !owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine, methodName);
            coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine?.Stop();
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in coroutines.Where(c => c.root == routine).ToList())
            {
                c.Stop();
            }
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var c in coroutines.Where(c => c.methodName == methodName).ToList())
            {
                c.Stop();
            }
        }

        public void StopAllCoroutines()
        {
            foreach (var c in coroutines.ToList())
            {
                c.Stop();
            }
        }

    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        Vector3 localPos = Vector3.zero;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        internal void ReplaceParent(Transform p)
        {
            parentTransform = p;
        }

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentTransform != null)
                {
                    t = t.parentTransform;
                }
                return t;
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTransform)
            {
                return;
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            bool was = owner.activeInHierarchy;
            bool wasAsset = owner.IsAsset;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 ps = newParent != null ? newParent.lossyScale : Vector3.one;
                localScl = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
            }
            bool now = owner.activeInHierarchy;
            if (was != now && !wasAsset)
            {
                EngineHost.HierarchyActivationChanged(owner, now);
            }
        }

        static float Div(float a, float b) => b == 0 ? a : a / b;

        public Vector3 localPosition
        {
            get => localPos;
            set => localPos = value;
        }

        public Quaternion localRotation
        {
            get => localRot;
            set => localRot = value;
        }

        public Vector3 localScale
        {
            get => localScl;
            set => localScl = value;
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPos : parentTransform.TransformPoint(localPos);
            set => localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRot : parentTransform.rotation * localRot;
            set => localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        /// <summary>
        /// This multiplies local scales component by component and ignores rotation, and
        /// TransformPoint scales before rotating with it. Unity derives world values from full
        /// matrices, so results differ under a rotated child of a non-uniformly scaled parent,
        /// where Unity gives skew.
        /// </summary>
        public Vector3 lossyScale => parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl);

        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            Vector3 s = lossyScale;
            return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
        }

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            position += relativeTo == Space.Self ? rotation * translation : translation;
        }

    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        /// <summary>
        /// These are stored on their own in this stub; in Unity, offsetMin and offsetMax are
        /// derived from the anchors, size and position, and setting them changes those.
        /// </summary>
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }

        /// <summary>
        /// Treated as the x and y of localPosition, with anchors and pivot ignored; Unity measures
        /// anchoredPosition from the anchor reference point, so values differ from Unity whenever
        /// that point is not where the parent's local origin is.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        /// <summary>
        /// Built from sizeDelta and pivot alone; in Unity the rect also grows with the parent's
        /// size when anchorMin and anchorMax are apart, so this matches Unity only for coinciding
        /// anchors.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
    }

    /// <summary>
    /// Instantiate's work: clones the hierarchy under an object, copies the fields Unity would
    /// serialize and points references that lie inside the original hierarchy at their clones.
    /// </summary>
    static class Cloner
    {
        static readonly Assembly engineAssembly = typeof(Object).Assembly;

        public static Object Clone(Object original, Transform parent, bool worldPositionStays, Tuple<Vector3, Quaternion> placement)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                // For objects outside a hierarchy, such as ScriptableObjects, every writable
                // instance field is copied here, private unserialized ones included; Unity's
                // Instantiate copies only serialized fields.
                CopyFields(original, copy, new Dictionary<object, object>(), true);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>();
            GameObject clone;
            using (EngineHost.BuildingScope())
            {
                clone = CloneObject(source, map);
                foreach (var pair in map.ToList())
                {
                    if (pair.Key is Component c && !(c is Transform))
                    {
                        CopyFields(c, pair.Value, map, false);
                    }
                }
                clone.name = source.name + "(Clone)";
                if (placement != null)
                {
                    clone.transform.SetParent(parent, false);
                    clone.transform.position = placement.Item1;
                    clone.transform.rotation = placement.Item2;
                }
                else
                {
                    clone.transform.SetParent(parent, worldPositionStays);
                }
            }
            EngineHost.Awaken(clone);
            return (Object)map[original];
        }

        static GameObject CloneObject(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name, source.transform is RectTransform, null)
            {
                tag = source.tag,
                layer = source.layer,
                active = source.active
            };
            map[source] = clone;
            map[source.transform] = clone.transform;
            CopyTransform(source.transform, clone.transform);
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.owner = clone;
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).isEnabled = b.isEnabled;
                }
                clone.components.Add(copy);
                EngineHost.ComponentAdded(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children.ToList())
            {
                if (child.owner.destroyed)
                {
                    continue;
                }
                var childClone = CloneObject(child.owner, map);
                childClone.transform.SetParent(clone.transform, false);
            }
            return clone;
        }

        static void CopyTransform(Transform from, Transform to)
        {
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            if (from is RectTransform a && to is RectTransform b)
            {
                b.anchorMin = a.anchorMin;
                b.anchorMax = a.anchorMax;
                b.pivot = a.pivot;
                b.sizeDelta = a.sizeDelta;
                b.offsetMin = a.offsetMin;
                b.offsetMax = a.offsetMax;
            }
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    yield return f;
                }
            }
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsNotSerialized || f.IsInitOnly)
            {
                return false;
            }
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        /// <summary>Fields of engine types copy their whole state; scripts copy what Unity serializes.</summary>
        static void CopyFields(object from, object to, Dictionary<object, object> map, bool engineState)
        {
            foreach (var f in Fields(from.GetType()))
            {
                bool engineField = engineState || f.DeclaringType.Assembly == engineAssembly;
                if (engineField ? f.IsInitOnly : !Serialized(f))
                {
                    continue;
                }
                object value = f.GetValue(from);
                if (!engineField && !Serializable(f.FieldType, value))
                {
                    continue;
                }
                f.SetValue(to, CloneValue(value, map, engineField));
            }
        }

        static bool Serializable(Type type, object value)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || typeof(Events.UnityEventBase).IsAssignableFrom(type))
            {
                return true;
            }
            // Recursing on the element type lets arrays or Lists of arrays or Lists pass; Unity
            // does not serialize jagged arrays or nested containers.
            if (type.IsArray)
            {
                return Serializable(type.GetElementType(), null);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Serializable(type.GetGenericArguments()[0], null);
            }
            if (typeof(Delegate).IsAssignableFrom(type))
            {
                return false;
            }
            // Any struct passes, as does any class carrying [Serializable]; Unity also requires
            // the attribute on custom structs and does not serialize dictionaries or other library
            // collections apart from List.
            return type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static object CloneValue(object value, Dictionary<object, object> map, bool engineState)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                    return value;
                case Events.UnityEventBase ev:
                    return ev.CloneFor(target => target != null && map.TryGetValue(target, out var t) ? t : target);
                case Delegate d:
                    return engineState ? Rebind(d, map) : null;
                case Array array:
                {
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        copy.SetValue(CloneValue(array.GetValue(i), map, engineState), i);
                    }
                    return copy;
                }
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                {
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                    {
                        copy.Add(CloneValue(item, map, engineState));
                    }
                    return copy;
                }
            }
            Type type = value.GetType();
            if (type.IsValueType || type.IsPrimitive || !type.IsDefined(typeof(SerializableAttribute), false) || engineState)
            {
                return value;
            }
            // Through the map, a plain object reached from two fields stays one shared object in
            // the clone; Unity serializes plain serializable classes by value, so each field gets
            // its own copy.
            if (map.TryGetValue(value, out var already))
            {
                return already;
            }
            var clone = Activator.CreateInstance(type, true);
            map[value] = clone;
            CopyFields(value, clone, map, false);
            return clone;
        }

        static Delegate Rebind(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (var single in d.GetInvocationList())
            {
                Delegate copy = single;
                if (single.Target != null && map.TryGetValue(single.Target, out var target))
                {
                    copy = Delegate.CreateDelegate(single.GetType(), target, single.Method);
                }
                result = Delegate.Combine(result, copy);
            }
            return result;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        /// <summary>
        /// Header, Space, Tooltip and Range drop their arguments in this stub; Unity keeps them in
        /// public readonly fields (header, height, tooltip, min and max).
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute()
        {
        }

        public SpaceAttribute(float height)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        /// <summary>
        /// Only one- and two-type forms exist here; Unity also has a constructor taking three
        /// types.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
        }
    }
}
