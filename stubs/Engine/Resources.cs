// Stand-in for the game engine's Resources, TextAsset and AssetBundle, and the blank placeholders
// that stand for prefabs and scene parts whose art can't be had. Written for headless runs on
// .NET; it is not the engine's code.
//
// A placeholder prefab is a text file "<name>.prefab" under Resources/. Lines:
//   # comment
//   TypeA TypeB                  components on the root (a line with no '=' or ':')
//   field = value                a value for a serialized field of a root component
//                                (numbers, true/false, enum names, text, (r,g,b,a), (x,y,z))
//   field = [N] TypeA            an array field filled with N blank parts carrying TypeA
//   field = [a, b/c] TypeA       an array field pointing at the parts at those paths (as below);
//                                for a field that is not an array, the one part ("." is the root)
//   field = null                 fields of that name on every part stay null (the code sets them)
//   path/field = value           the same, for a field of a component on the part at that path
//   path : TypeA TypeB           a part at that path below the root (a segment may be the name
//                                of a field of a component on the part above it, which then
//                                points at it), carrying those components; the word off makes
//                                the part start inactive
// Every serialized field still left null (GameObject, Transform, a component or an array of
// them) is then filled with a blank part, to a fixed depth; Sprite, Material, Texture, Font and
// AudioClip fields get blank assets. A scene builder names the fields its scene leaves null with
// Placeholder.LeaveNull.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly string m_Text;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Text = text; }
        public string text { get { return m_Text; } }
        public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(m_Text); } }
    }

    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path) { return null; }
        public Object LoadAsset(string name) { return null; }
        public T LoadAsset<T>(string name) where T : Object { return null; }
        public string[] GetAllAssetNames() { return new string[0]; }
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    /// <summary>Reads from the Resources folder beside the program (or the data folder the start sets).</summary>
    public static class Resources
    {
        private static readonly string[] TextExtensions = { ".txt", ".xml", ".json", ".bytes", ".csv", ".html", ".yaml" };
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        internal static string Root { get { return Path.Combine(Application.dataPath, "Resources"); } }

        internal static void Unload() { cache.Clear(); }

        public static Object Load(string path)
        {
            Object found;
            if (cache.TryGetValue(path, out found)) return found;
            string full = Path.Combine(Root, path);
            if (File.Exists(full + ".prefab")) found = Placeholder.LoadPrefab(full + ".prefab");
            else
            {
                string text = TextExtensions.Select(e => full + e).FirstOrDefault(File.Exists);
                if (text != null) found = new TextAsset(File.ReadAllText(text)) { name = Path.GetFileName(path) };
                else if (File.Exists(full + ".png")) found = Sprite.Blank(Path.GetFileName(path));
            }
            if (found != null) cache[path] = found;
            return found;
        }

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }

        public static Object Load(string path, Type type)
        {
            Object o = Load(path);
            return o != null && type.IsInstanceOfType(o) ? o : null;
        }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        public static Object[] LoadAll(string path, Type type)
        {
            string folder = Path.Combine(Root, path);
            if (!Directory.Exists(folder)) return new Object[0];
            return Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Path.Combine(path, Path.GetFileNameWithoutExtension(f)).Replace('\\', '/'))
                .Distinct().Select(Load).Where(o => o != null && type.IsInstanceOfType(o)).ToArray();
        }

        public static void UnloadUnusedAssets() { }
    }

    /// <summary>Builds blank placeholder objects: prefab files, and the parts that fill empty serialized fields.</summary>
    public static class Placeholder
    {
        public const int Depth = 3;
        private static readonly HashSet<string> leftNull = new HashSet<string>();
        private static readonly HashSet<string> leftNullInScene = new HashSet<string>();

        /// <summary>For a scene builder: fields of these names stay null in the scene it builds, as "field = null" in a prefab file.</summary>
        public static void LeaveNull(params string[] fields) { leftNullInScene.UnionWith(fields); }

        /// <summary>Fills the roots of a scene just built, then forgets the fields its builder left null.</summary>
        internal static void FillScene(IEnumerable<GameObject> roots)
        {
            leftNull.UnionWith(leftNullInScene);
            try
            {
                foreach (GameObject root in roots) Fill(root);
            }
            finally
            {
                leftNull.Clear();
                leftNullInScene.Clear();
            }
        }

        internal static GameObject LoadPrefab(string file)
        {
            Runtime.buildingAssets++;
            try
            {
                GameObject root = new GameObject(Path.GetFileNameWithoutExtension(file));
                List<string[]> values = new List<string[]>();
                foreach (string raw in File.ReadAllLines(file))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    int eq = line.IndexOf('=');
                    int colon = line.IndexOf(':');
                    if (eq < 0 && colon < 0)
                    {
                        foreach (string type in Words(line)) root.AddComponent(FindType(type, file));
                    }
                    else if (eq >= 0 && (colon < 0 || eq < colon))
                    {
                        values.Add(new[] { line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim() });
                    }
                    else
                    {
                        GameObject part = PartAt(root, line.Substring(0, colon).Trim());
                        foreach (string type in Words(line.Substring(colon + 1)))
                            if (type == "off") part.SetActive(false); else part.AddComponent(FindType(type, file));
                    }
                }
                foreach (string[] v in values)
                {
                    int slash = v[0].LastIndexOf('/');
                    if (v[1] == "null") leftNull.Add(v[0]);
                    else SetValue(slash < 0 ? root : PartAt(root, v[0].Substring(0, slash)), v[0].Substring(slash + 1), v[1], file);
                }
                Fill(root);
                return root;
            }
            finally
            {
                leftNull.Clear();
                Runtime.buildingAssets--;
            }
        }

        private static IEnumerable<string> Words(string s) { return s.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries); }

        private static Type FindType(string name, string file)
        {
            Type t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes)
                .FirstOrDefault(x => (x.Name == name && (x.Namespace == null || x.Namespace.StartsWith("UnityEngine"))) || x.FullName == name);
            if (t == null) throw new InvalidDataException(file + ": no component type named " + name);
            return t;
        }

        private static IEnumerable<Type> SafeTypes(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        private static GameObject PartAt(GameObject root, string path)
        {
            if (path == ".") return root;
            Transform t = root.transform;
            string[] segments = path.Split('/');
            for (int i = 0; i < segments.Length; i++)
            {
                Transform next = t.Find(segments[i]);
                if (next == null)
                {
                    next = NewPart(segments[i], t, null);
                    Bind(t.gameObject, segments[i], next.gameObject);
                }
                t = next;
            }
            return t.gameObject;
        }

        private static void Bind(GameObject root, string field, GameObject part)
        {
            foreach (Component c in root.components)
            {
                FieldInfo f = SerializedFields(c.GetType()).FirstOrDefault(x => x.Name == field);
                if (f == null) continue;
                object target = f.FieldType == typeof(GameObject) ? part : f.FieldType == typeof(Transform) ? (object)part.transform : part.GetComponent(f.FieldType);
                if (target == null && typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract) target = part.AddComponent(f.FieldType);
                if (target != null) f.SetValue(c, target);
                return;
            }
        }

        private static void SetValue(GameObject root, string field, string value, string file)
        {
            foreach (Component c in root.components)
            {
                // An engine component's public field (never filled with blanks) may be given a value too.
                FieldInfo f = SerializedFields(c.GetType()).FirstOrDefault(x => x.Name == field) ?? c.GetType().GetField(field, BindingFlags.Public | BindingFlags.Instance);
                if (f == null) continue;
                if (value.StartsWith("["))
                {
                    int close = value.IndexOf(']');
                    int count;
                    Type[] types = Words(value.Substring(close + 1)).Select(n => FindType(n, file)).ToArray();
                    if (!f.FieldType.IsArray)
                        f.SetValue(c, NamedArray(f.FieldType.MakeArrayType(), root, Words(value.Substring(1, close - 1)).ToArray(), types).GetValue(0));
                    else if (int.TryParse(value.Substring(1, close - 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out count))
                        f.SetValue(c, PartArray(f.FieldType, count, root.transform, field, types));
                    else f.SetValue(c, NamedArray(f.FieldType, root, Words(value.Substring(1, close - 1)).ToArray(), types));
                }
                else f.SetValue(c, Parse(f.FieldType, value));
                return;
            }
            throw new InvalidDataException(file + ": no serialized field named " + field);
        }

        private static object Parse(Type type, string value)
        {
            value = value.Trim();
            if (type == typeof(string)) return value.Trim('"');
            if (type == typeof(bool)) return bool.Parse(value);
            if (type.IsEnum) return Enum.Parse(type, value);
            float[] n = value.Trim('(', ')').Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            if (type == typeof(Color)) return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1f);
            if (type == typeof(Vector3)) return new Vector3(n[0], n[1], n.Length > 2 ? n[2] : 0f);
            if (type == typeof(Vector2)) return new Vector2(n[0], n[1]);
            return Convert.ChangeType(n[0], type, CultureInfo.InvariantCulture);
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Cloner.IsSerialized(f) && f.DeclaringType.Namespace != "UnityEngine") yield return f;
        }

        /// <summary>Fills every empty serialized reference of the components under root with blank parts and assets.</summary>
        public static void Fill(GameObject root) { Fill(root, Depth); }

        private static void Fill(GameObject go, int depth)
        {
            if (depth <= 0) return;
            foreach (Transform t in go.transform.Walk(true).ToArray())
                foreach (Component c in t.gameObject.components.ToArray())
                    foreach (FieldInfo f in SerializedFields(c.GetType()))
                    {
                        object current = f.GetValue(c);
                        if (current is Object ? (Object)current != null : current != null) continue;
                        if (leftNull.Contains(f.Name)) continue;
                        object filled = Blank(f.FieldType, c.transform, f.Name, depth);
                        if (filled != null) f.SetValue(c, filled);
                    }
        }

        private static Object BlankAsset(Type type, string name)
        {
            if (type == typeof(Sprite)) return Sprite.Blank(name);
            if (type == typeof(Material)) return new Material((Shader)null) { name = name };
            if (type == typeof(Texture) || type == typeof(Texture2D)) return new Texture2D(1, 1) { name = name };
            if (type == typeof(Font)) return new Font(name);
            if (type == typeof(AudioClip)) return new AudioClip { name = name, length = 1f };
            return null;
        }

        private static object Blank(Type type, Transform owner, string name, int depth)
        {
            Object asset = BlankAsset(type, name);
            if (asset != null) return asset;
            if (type.IsArray && (PartType(type.GetElementType()) != null || BlankAsset(type.GetElementType(), name) != null))
                return PartArray(type, 1, owner, name, new Type[0], depth);
            Type part = PartType(type);
            if (part == null) return null;
            Transform t = NewPart(name, owner, part);
            Fill(t.gameObject, depth - 1);
            return type == typeof(GameObject) ? t.gameObject : type == typeof(Transform) ? (object)t : t.GetComponent(type);
        }

        private static Type PartType(Type type)
        {
            if (type == typeof(GameObject)) return typeof(SpriteRenderer);
            if (type == typeof(Transform)) return typeof(Transform);
            if (type == typeof(Renderer)) return typeof(SpriteRenderer);
            if (type == typeof(Collider2D)) return typeof(BoxCollider2D);
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract) return type;
            return null;
        }

        private static Array PartArray(Type arrayType, int count, Transform owner, string name, Type[] extra, int depth = Depth)
        {
            Type element = arrayType.GetElementType();
            Array a = Array.CreateInstance(element, count);
            for (int i = 0; i < count; i++)
            {
                if (PartType(element) == null)
                {
                    a.SetValue(BlankAsset(element, name + i), i);
                    continue;
                }
                Transform t = NewPart(name + i, owner, PartType(element));
                foreach (Type x in extra) if (t.GetComponent(x) == null) t.gameObject.AddComponent(x);
                Fill(t.gameObject, depth - 1);
                a.SetValue(element == typeof(GameObject) ? t.gameObject : element == typeof(Transform) ? (object)t : t.GetComponent(element), i);
            }
            return a;
        }

        private static Array NamedArray(Type arrayType, GameObject root, string[] paths, Type[] extra)
        {
            Type element = arrayType.GetElementType();
            Array a = Array.CreateInstance(element, paths.Length);
            for (int i = 0; i < paths.Length; i++)
            {
                GameObject part = PartAt(root, paths[i]);
                foreach (Type x in extra) if (part.GetComponent(x) == null) part.AddComponent(x);
                a.SetValue(element == typeof(GameObject) ? part : element == typeof(Transform) ? (object)part.transform : part.GetComponent(element) ?? part.AddComponent(element), i);
            }
            return a;
        }

        /// <summary>A child part; siblings are laid out on a grid two units apart so a tap can tell them apart.</summary>
        private static Transform NewPart(string name, Transform parent, Type component)
        {
            GameObject go = new GameObject(name);
            int index = parent.childCount;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(-6f + 2f * (index % 7), 4f - 2f * (index / 7 % 5), 0f);
            if (component == typeof(SpriteRenderer)) go.AddComponent<SpriteRenderer>().sprite = Sprite.Blank(name);
            else if (component != null && component != typeof(Transform)) go.AddComponent(component);
            return go.transform;
        }
    }
}
