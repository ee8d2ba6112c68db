// Stand-in: UnityEngine.Object (null-Vergleich nach Destroy, Zerstören, Instanziieren mit Umbiegen der Verweise, Suche) für den Headless-Betrieb.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Only None exists here; Unity also offers sorting by InstanceID. The sort argument of
    /// FindObjectsByType is ignored in this stub.
    /// </summary>
    public enum FindObjectsSortMode { None }
    public enum FindObjectsInactive { Exclude, Include }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public class Object
    {
        private static int _nextId = 1;
        private readonly int _id = _nextId++;
        internal bool _destroyed;
        private string _name = "";

        public virtual string name { get => _name; set => _name = value ?? ""; }
        public override int GetHashCode() => _id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;
        public override string ToString() => name;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed, bNull = b is null || b._destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        // ─── Zerstören ──────────────────────────────────────────────────────
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            EngineHost.ScheduleDestroy(obj, Time.time + t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject._scene = SceneManager.DontDestroyScene;
        }

        // ─── Instanziieren ──────────────────────────────────────────────────
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, true, position, rotation);

        private static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            // This stub can clone only GameObjects and Components. Any other Object, such as a
            // Material or ScriptableObject, throws here, whereas Unity instantiates it.
            if (srcGo == null) throw new ArgumentException("Instantiate: nicht unterstützter Typ " + original.GetType());
            var clone = Cloner.Clone(srcGo, parent, worldStays, pos, rot);
            if (original is GameObject) return clone;
            int index = srcGo.Components.IndexOf((Component)original);
            return clone.Components[index];
        }

        // ─── Suchen ─────────────────────────────────────────────────────────
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).FirstOrDefault();
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindObjectsByType<T>(inactive, FindObjectsSortMode.None).FirstOrDefault();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sort) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sort);
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sort) where T : Object
        {
            var result = new List<T>();
            foreach (var go in EngineHost.SceneObjects())
            {
                if (inactive == FindObjectsInactive.Exclude && !go.activeInHierarchy) continue;
                if (go is T g) { result.Add(g); continue; }
                foreach (var c in go.Components) if (c is T t && !c._destroyed) result.Add(t);
            }
            return result.ToArray();
        }
    }

    /// <summary>Kopiert eine GameObject-Hierarchie wie Unity: serialisierte Felder, Verweise in die Kopie umgebogen.</summary>
    internal static class Cloner
    {
        public static GameObject Clone(GameObject src, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            var map = new Dictionary<Object, Object>();
            var clone = CopyTree(src, map, src.name + "(Clone)");
            foreach (var pair in map.ToList())
                if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
            var scene = parent != null ? parent.root.gameObject._scene : SceneManager.CreationScene;
            clone._scene = scene;
            if (parent != null) clone.transform.SetParent(parent, worldStays);
            if (pos.HasValue) clone.transform.position = pos.Value;
            if (rot.HasValue) clone.transform.rotation = rot.Value;
            if (!SceneManager.Building) EngineHost.Activate(clone);
            return clone;
        }

        private static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, string name)
        {
            var go = new GameObject(name, true) { tag = src.tag, layer = src.layer };
            go.SetActiveSilently(src.activeSelf);
            map[src] = go;
            var st = src.transform;
            var t = go.transform;
            if (st is RectTransform srt) { t = go.ReplaceTransform(new RectTransform()); ((RectTransform)t).CopyRect(srt); }
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            map[st] = t;
            foreach (var c in src.Components)
            {
                if (c is Transform) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AttachComponent(nc);
                if (c is Behaviour b) ((Behaviour)nc).SetEnabledSilently(b.enabled);
                map[c] = nc;
            }
            foreach (var child in st.Children.ToList())
            {
                var cc = CopyTree(child.gameObject, map, child.gameObject.name);
                cc.transform.SetParentRaw(t);
            }
            return go;
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField)) || t.Assembly == typeof(Object).Assembly) yield return f;
                }
        }

        private static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        private static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                // In this stub a UnityEvent in the clone starts empty, whereas Unity copies its
                // serialized persistent listeners into the clone.
                case Events.UnityEventBase _: return Activator.CreateInstance(v.GetType());
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) nl.Add(CopyValue(e, map));
                    return nl;
            }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || type.IsValueType) return v;
            // Here an instance of a class without [Serializable] is shared between the original
            // and the clone. Unity does not serialize such a field, so its clone keeps only what
            // its own initializer gives.
            if (!type.IsDefined(typeof(SerializableAttribute))) return v;
            var copy = Activator.CreateInstance(type, true);
            CopyFields(v, copy, map);
            return copy;
        }
    }
}
