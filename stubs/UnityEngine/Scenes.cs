// Stand-in for the Unity engine: SceneManager and Resources, reading the plain-text scene and prefab files of the README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        private readonly string _name;

        internal Scene(string name) { _name = name; }

        public string name => _name ?? string.Empty;
    }

    public static class SceneManager
    {
        private static string _activeScene = string.Empty;
        private static readonly List<(string name, LoadSceneMode mode)> _pending = new List<(string, LoadSceneMode)>();

        /// <summary>Loads the scene at the start of the next frame, replacing all but DontDestroyOnLoad objects.</summary>
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => _pending.Add((sceneName, mode));

        public static Scene GetActiveScene() => new Scene(_activeScene);

        internal static void ResetScenes()
        {
            _activeScene = string.Empty;
            _pending.Clear();
        }

        /// <summary>Loads what was asked for, in order (a scene's Awake may ask for another).</summary>
        internal static void ApplyPendingLoads()
        {
            for (int guard = 0; guard < 100 && _pending.Count > 0; guard++)
            {
                var (name, mode) = _pending[0];
                _pending.RemoveAt(0);
                Load(name, mode);
            }
        }

        private static void Load(string name, LoadSceneMode mode)
        {
            string file = Resources.FindContent("Scenes", name + ".scene");
            if (file == null)
            {
                Engine.ReportError("Scene '" + name + "' couldn't be loaded: no Scenes/" + name + ".scene in the content folders.");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                Engine.DestroySceneObjects();
                _activeScene = name;
            }
            SceneReader.Read(file, false);
            Engine.Output("Scene loaded: " + name);
        }
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone => true;
        public float progress => 1f;
    }

    public static class Resources
    {
        private static readonly Dictionary<string, GameObject> _templates = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);

        public static Object Load(string path) => Load(path, typeof(Object));

        /// <summary>
        /// The prefab Resources/PATH.prefab as a hidden template of the asked type (GameObject,
        /// Transform or a component); null when there is none.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (!_templates.TryGetValue(path, out GameObject root) || root.destroyed)
            {
                string file = FindContent("Resources", path + ".prefab");
                if (file == null) return null;
                root = SceneReader.Read(file, true).FirstOrDefault();
                if (root == null) return null;
                _templates[path] = root;
            }
            if (systemTypeInstance == null || systemTypeInstance.IsAssignableFrom(typeof(GameObject))) return root;
            return root.GetComponent(systemTypeInstance);
        }

        /// <summary>Every object of the type in the loaded scenes, inactive ones too.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            Engine.LiveObjectsOfType(typeof(T), true).Cast<T>().ToArray();

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();

        internal static void ClearCache() => _templates.Clear();

        /// <summary>A content file, from the extra content folders first, then the Assets folder.</summary>
        internal static string FindContent(string subFolder, string relative)
        {
            var folders = new List<string>(Engine.ContentFolders);
            if (Engine.AssetsFolder != null) folders.Add(Engine.AssetsFolder);
            foreach (string folder in folders)
            {
                if (string.IsNullOrEmpty(folder)) continue;
                string exact = Path.Combine(folder, subFolder, relative);
                if (File.Exists(exact)) return exact;
                string loose = FindIgnoringCase(Path.Combine(folder, subFolder), relative.Split('/', '\\'));
                if (loose != null) return loose;
            }
            return null;
        }

        private static string FindIgnoringCase(string dir, string[] parts)
        {
            for (int i = 0; i < parts.Length; i++)
            {
                if (!Directory.Exists(dir)) return null;
                bool last = i == parts.Length - 1;
                IEnumerable<string> entries = last ? Directory.EnumerateFiles(dir) : Directory.EnumerateDirectories(dir);
                dir = entries.FirstOrDefault(e => string.Equals(Path.GetFileName(e), parts[i], StringComparison.OrdinalIgnoreCase));
                if (dir == null) return null;
            }
            return dir;
        }
    }

    /// <summary>Reads a scene or prefab file (format in the README) into objects.</summary>
    internal static class SceneReader
    {
        private static readonly string[] ObjectKeys = { "active", "tag", "layer", "position", "rotation", "scale" };

        private sealed class Context
        {
            public string file;
            public int line;
            public readonly Dictionary<string, GameObject> byPath = new Dictionary<string, GameObject>();
            public readonly List<GameObject> created = new List<GameObject>();
            public string Where => Path.GetFileName(file) + ":" + line;
        }

        /// <summary>
        /// Creates the file's objects with their scripts asleep, fills in all members, then wakes
        /// them (Awake after every member is set). A prefab stays an asleep, hidden template.
        /// Returns the root objects.
        /// </summary>
        internal static List<GameObject> Read(string file, bool template)
        {
            var ctx = new Context { file = file };
            var roots = new List<GameObject>();
            var deferred = new List<Action>();
            var seenLists = new HashSet<(Component, string)>();
            var claimed = new HashSet<Component>();
            GameObject current = null;
            Component component = null;
            bool skipComponent = false;
            string[] lines = File.ReadAllLines(file);

            Engine.SuspendActivation();
            bool wasTemplate = Engine.creatingTemplate;
            Engine.creatingTemplate = template;
            try
            {
                for (int i = 0; i < lines.Length; i++)
                {
                    ctx.line = i + 1;
                    string text = lines[i].Trim();
                    if (text.Length == 0 || text[0] == '#') continue;
                    int space = text.IndexOfAny(new[] { ' ', '\t' });
                    string key = space < 0 ? text : text.Substring(0, space);
                    string rest = space < 0 ? string.Empty : text.Substring(space + 1).Trim();
                    try
                    {
                        if (key == "GameObject")
                        {
                            if (template && roots.Count > 0 && !rest.StartsWith(roots[0].name + "/"))
                                throw new FormatException("a prefab has one root; '" + rest + "' is not under '" + roots[0].name + "'");
                            current = CreateObject(rest, ctx, roots);
                            component = null;
                            skipComponent = false;
                            claimed.Clear();
                        }
                        else if (current == null)
                        {
                            throw new FormatException("'" + key + "' before the first GameObject line");
                        }
                        else if (key == "Component")
                        {
                            component = null;
                            skipComponent = true;
                            Type type = FindType(rest);
                            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                                throw new FormatException("no component type '" + rest + "'");
                            Component existing = current.components.FirstOrDefault(c => c.GetType() == type && !claimed.Contains(c));
                            component = existing ?? current.AddComponent(type);
                            claimed.Add(component);
                            skipComponent = false;
                        }
                        else
                        {
                            MemberInfo member = component == null ? null : FindMember(component.GetType(), key);
                            if (member != null)
                            {
                                Component target = component;
                                bool first = seenLists.Add((target, member.Name));
                                string where = ctx.Where;
                                deferred.Add(() =>
                                {
                                    try { Assign(target, member, rest, first, ctx); }
                                    catch (Exception e) { Engine.Report(new FormatException(where + ": " + key + ": " + e.Message, e)); }
                                });
                            }
                            else if (ObjectKeys.Contains(key))
                            {
                                SetObjectKey(current, key, rest);
                            }
                            else if (!skipComponent)
                            {
                                throw new FormatException(component == null
                                    ? "unknown object setting '" + key + "'"
                                    : "'" + component.GetType().Name + "' has no public member '" + key + "'");
                            }
                        }
                    }
                    catch (Exception e) when (!(e is OutOfMemoryException))
                    {
                        Engine.Report(new FormatException(ctx.Where + ": " + e.Message, e));
                    }
                }
            }
            finally
            {
                Engine.creatingTemplate = wasTemplate;
            }
            try
            {
                foreach (Action assign in deferred) assign();
            }
            finally
            {
                Engine.ResumeActivation();
            }
            if (!template)
            {
                foreach (GameObject root in roots) root.RefreshActivation();
            }
            return roots;
        }

        private static GameObject CreateObject(string path, Context ctx, List<GameObject> roots)
        {
            if (path.Length == 0) throw new FormatException("GameObject without a name");
            int slash = path.LastIndexOf('/');
            Transform parent = slash < 0 ? null : FindOrMakeParent(path.Substring(0, slash), ctx, roots);
            var go = new GameObject(slash < 0 ? path : path.Substring(slash + 1));
            if (parent != null) go.transform.SetParentRaw(parent);
            else roots.Add(go);
            ctx.byPath[path] = go;
            ctx.created.Add(go);
            return go;
        }

        private static Transform FindOrMakeParent(string path, Context ctx, List<GameObject> roots)
        {
            // A parent without its own line is made as an empty object.
            if (ctx.byPath.TryGetValue(path, out GameObject inFile)) return inFile.transform;
            return CreateObject(path, ctx, roots).transform;
        }

        private static void SetObjectKey(GameObject go, string key, string value)
        {
            switch (key)
            {
                case "active": go.activeSelfField = ParseBool(value); break;
                case "tag": go.tag = value; break;
                case "layer":
                    if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number)) go.layer = number;
                    else
                    {
                        int layer = LayerMask.NameToLayer(value);
                        if (layer < 0) throw new FormatException("unknown layer '" + value + "'");
                        go.layer = layer;
                    }
                    break;
                case "position": go.transform.position = ParseVector(value); break;
                case "rotation": go.transform.eulerAngles = ParseVector(value); break;
                case "scale": go.transform.localScale = ParseVector(value); break;
            }
        }

        // ---- members ----

        private static MemberInfo FindMember(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (StringComparison comparison in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
            {
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (MemberInfo m in t.GetMembers(flags | BindingFlags.DeclaredOnly))
                    {
                        if (!string.Equals(m.Name, name, comparison)) continue;
                        if (m is FieldInfo f && !f.IsInitOnly && !f.IsLiteral && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))) return f;
                        if (m is PropertyInfo p && p.GetIndexParameters().Length == 0 && p.GetMethod != null && p.GetMethod.IsPublic &&
                            (p.SetMethod != null || typeof(IList).IsAssignableFrom(p.PropertyType))) return p;
                    }
                }
            }
            return null;
        }

        private static void Assign(Component target, MemberInfo member, string value, bool first, Context ctx)
        {
            var field = member as FieldInfo;
            var property = member as PropertyInfo;
            Type type = field != null ? field.FieldType : property.PropertyType;
            object currentValue = field != null ? field.GetValue(target) : property.GetValue(target);
            Action<object> set = v =>
            {
                if (field != null) field.SetValue(target, v);
                else if (property.SetMethod != null) property.SetValue(target, v);
                else throw new FormatException("'" + member.Name + "' cannot be set");
            };

            Type element = type.IsArray ? type.GetElementType()
                : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (element == null)
            {
                set(Convert(value, type, ctx));
                return;
            }
            var items = new List<object>();
            if (value.Trim().Length > 0)
            {
                foreach (string item in value.Split('|')) items.Add(Convert(item.Trim(), element, ctx));
            }
            if (type.IsArray)
            {
                var old = !first && currentValue is Array a ? a.Cast<object>() : Enumerable.Empty<object>();
                object[] all = old.Concat(items).ToArray();
                Array array = Array.CreateInstance(element, all.Length);
                for (int i = 0; i < all.Length; i++) array.SetValue(all[i], i);
                set(array);
                return;
            }
            var list = currentValue as IList;
            if (list == null || (first && property != null && property.SetMethod != null))
            {
                list = (IList)Activator.CreateInstance(type);
                set(list);
            }
            else if (first)
            {
                list.Clear();
            }
            foreach (object item in items) list.Add(item);
        }

        private static object Convert(string value, Type type, Context ctx)
        {
            if (type == typeof(string)) return value.Replace("\\n", "\n");
            if (value.StartsWith("@")) return Reference(value.Substring(1).Trim(), type, ctx);
            if (type == typeof(bool)) return ParseBool(value);
            if (type == typeof(int)) return int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
            if (type == typeof(float)) return float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
            if (type == typeof(double)) return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
            if (type == typeof(long)) return long.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
            if (type.IsEnum) return Enum.Parse(type, value.Trim(), true);
            if (type == typeof(Vector3)) return ParseVector(value);
            if (type == typeof(Quaternion))
            {
                float[] q = ParseFloats(value);
                return q.Length == 4 ? new Quaternion(q[0], q[1], q[2], q[3]) : Quaternion.Euler(ParseVector(value));
            }
            if (type == typeof(Color))
            {
                float[] c = ParseFloats(value);
                if (c.Length < 3) throw new FormatException("a colour is 'r g b [a]'");
                return new Color(c[0], c[1], c[2], c.Length > 3 ? c[3] : 1f);
            }
            if (typeof(Object).IsAssignableFrom(type) && (value.Length == 0 || value == "null")) return null;
            ConstructorInfo fromString = type.GetConstructor(new[] { typeof(string) });
            if (fromString != null) return fromString.Invoke(new object[] { value });
            MethodInfo parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null) return parse.Invoke(null, new object[] { value });
            throw new FormatException("cannot read a " + type.Name + " from '" + value + "'");
        }

        /// <summary>"@PATH" (an object, its Transform or a component) or "@PATH:Type.Member".</summary>
        private static object Reference(string reference, Type type, Context ctx)
        {
            ConstructorInfo bound = type.GetConstructors().FirstOrDefault(c =>
            {
                ParameterInfo[] ps = c.GetParameters();
                return ps.Length == 2 && ps[1].ParameterType == typeof(string) && typeof(Object).IsAssignableFrom(ps[0].ParameterType);
            });
            int colon = reference.LastIndexOf(':');
            if (bound != null && colon > 0)
            {
                string spec = reference.Substring(colon + 1);
                int dot = spec.IndexOf('.');
                if (dot <= 0) throw new FormatException("expected @PATH:Type.Member, got '@" + reference + "'");
                GameObject owner = FindObject(reference.Substring(0, colon), ctx);
                string typeName = spec.Substring(0, dot);
                Type componentType = FindType(typeName) ?? throw new FormatException("no type '" + typeName + "'");
                Object target = componentType == typeof(GameObject) ? owner : owner.GetComponent(componentType);
                Type wanted = bound.GetParameters()[0].ParameterType;
                if (target == null || !wanted.IsInstanceOfType(target))
                    throw new FormatException("'" + reference.Substring(0, colon) + "' has no " + typeName + " usable as " + wanted.Name);
                return bound.Invoke(new object[] { target, spec.Substring(dot + 1) });
            }
            GameObject go = FindObject(reference, ctx);
            if (type == typeof(GameObject) || type == typeof(Object) || type == typeof(object)) return go;
            if (type == typeof(Transform)) return go.transform;
            if (typeof(Component).IsAssignableFrom(type))
                return go.GetComponent(type) ?? throw new FormatException("'" + reference + "' has no " + type.Name);
            throw new FormatException("a " + type.Name + " cannot hold an object reference");
        }

        private static GameObject FindObject(string path, Context ctx)
        {
            if (ctx.byPath.TryGetValue(path, out GameObject go)) return go;
            go = ctx.created.FirstOrDefault(g => !g.destroyed && g.MatchesPath(path))
                 ?? Engine.objects.FirstOrDefault(g => !g.destroyed && !g.isTemplate && g.MatchesPath("/" + path.TrimStart('/')))
                 ?? Engine.objects.FirstOrDefault(g => !g.destroyed && !g.isTemplate && g.MatchesPath(path));
            return go ?? throw new FormatException("no object '" + path + "'");
        }

        // ---- values ----

        private static bool ParseBool(string value)
        {
            switch (value.Trim().ToLowerInvariant())
            {
                case "true": case "1": case "yes": return true;
                case "false": case "0": case "no": return false;
                default: throw new FormatException("expected true or false, got '" + value + "'");
            }
        }

        private static float[] ParseFloats(string value) =>
            value.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();

        private static Vector3 ParseVector(string value)
        {
            float[] v = ParseFloats(value);
            if (v.Length < 2 || v.Length > 3) throw new FormatException("a vector is 'x y z'");
            return new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0f);
        }

        // ---- types ----

        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        private static bool _loadedAll;

        /// <summary>A type by name: game scripts (global namespace), UnityEngine, plug-ins, in any loaded assembly.</summary>
        internal static Type FindType(string name)
        {
            if (_types.TryGetValue(name, out Type cached)) return cached;
            Type found = Search(name);
            if (found == null && !_loadedAll)
            {
                _loadedAll = true;
                LoadAllAssemblies();
                found = Search(name);
            }
            if (found != null) _types[name] = found;
            return found;
        }

        private static Type Search(string name)
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = asm.GetType(name, false) ?? asm.GetType("UnityEngine." + name, false);
                if (t != null) return t;
            }
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                Type t = types.FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
                if (t != null) return t;
            }
            return null;
        }

        /// <summary>The game's assembly may not be loaded yet when the first scene is read.</summary>
        private static void LoadAllAssemblies()
        {
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            while (queue.Count > 0)
            {
                foreach (AssemblyName reference in queue.Dequeue().GetReferencedAssemblies())
                {
                    if (IsFramework(reference.Name) || !loaded.Add(reference.Name)) continue;
                    try { queue.Enqueue(Assembly.Load(reference)); }
                    catch (Exception) { }
                }
            }
            foreach (string dll in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.dll"))
            {
                string name = Path.GetFileNameWithoutExtension(dll);
                if (IsFramework(name) || !loaded.Add(name)) continue;
                try { Assembly.Load(AssemblyName.GetAssemblyName(dll)); }
                catch (Exception) { }
            }
        }

        private static bool IsFramework(string name) =>
            name.StartsWith("System") || name.StartsWith("Microsoft") || name.StartsWith("xunit") ||
            name.StartsWith("testhost") || name == "netstandard" || name == "mscorlib";
    }
}
