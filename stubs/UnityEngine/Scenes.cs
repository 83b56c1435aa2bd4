// Stand-in for the Unity engine: SceneManager and Resources, reading the plain-text scene and prefab files of the README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    /// <summary>
    /// Holds only the name, unlike Unity's Scene, which also has members such as buildIndex, path
    /// and isLoaded.
    /// </summary>
    public struct Scene
    {
        internal Scene(string name) { this.name = name; }

        public string name { get; }
    }

    public static class SceneManager
    {
        private static string _activeScene = string.Empty;
        private static readonly List<(string name, LoadSceneMode mode)> _pending = new List<(string, LoadSceneMode)>();

        /// <summary>Loads the scene at the start of the next frame, replacing all but DontDestroyOnLoad objects.</summary>
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        /// <summary>
        /// Scenes are looked up by name only here, while Unity's SceneManager.LoadScene also
        /// accepts a build index.
        /// </summary>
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
    public static class Resources
    {
        private static readonly Dictionary<string, GameObject> _templates = new Dictionary<string, GameObject>();

        /// <summary>
        /// The prefab Resources/PATH.prefab as a hidden template of the asked type (GameObject or
        /// a component); null when there is none.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (!_templates.TryGetValue(path, out GameObject root) || root.destroyed)
            {
                string file = FindContent("Resources", path + ".prefab");
                if (file == null) return null;
                root = SceneReader.Read(file, true).FirstOrDefault();
                _templates[path] = root;
            }
            return systemTypeInstance == typeof(GameObject) ? root : root.GetComponent(systemTypeInstance);
        }

        /// <summary>Every object of the type in the loaded scenes, inactive ones too.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            Engine.LiveObjectsOfType(typeof(T), true).Cast<T>().ToArray();

        /// <summary>
        /// Does nothing in this stub and returns nothing, unlike Unity, which unloads assets that
        /// nothing references any more and returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }

        internal static void ClearCache() => _templates.Clear();

        /// <summary>A content file, from the extra content folders first, then the Assets folder.</summary>
        internal static string FindContent(string subFolder, string relative)
        {
            foreach (string folder in Engine.ContentFolders.Append(Engine.AssetsFolder))
            {
                string file = Path.Combine(folder, subFolder, relative);
                if (File.Exists(file)) return file;
            }
            return null;
        }
    }

    /// <summary>Reads a scene or prefab file (format in the README) into objects.</summary>
    internal static class SceneReader
    {
        private static readonly string[] ObjectKeys = { "tag", "layer", "position", "rotation" };

        /// <summary>
        /// Creates the file's objects with their scripts asleep, fills in all members, then wakes
        /// them (Awake after every member is set). A prefab stays an asleep, hidden template.
        /// Returns the root objects.
        /// </summary>
        internal static List<GameObject> Read(string file, bool template)
        {
            var byPath = new Dictionary<string, GameObject>();
            var roots = new List<GameObject>();
            var deferred = new List<Action>();
            var seenLists = new HashSet<(Component, string)>();
            var claimed = new HashSet<Component>();
            GameObject current = null;
            Component component = null;
            string[] lines = File.ReadAllLines(file);

            Engine.SuspendActivation();
            bool wasTemplate = Engine.creatingTemplate;
            Engine.creatingTemplate = template;
            try
            {
                for (int i = 0; i < lines.Length; i++)
                {
                    string where = Path.GetFileName(file) + ":" + (i + 1);
                    string text = lines[i].Trim();
                    if (text.Length == 0 || text[0] == '#') continue;
                    int space = text.IndexOf(' ');
                    string key = space < 0 ? text : text.Substring(0, space);
                    string rest = space < 0 ? string.Empty : text.Substring(space + 1).Trim();
                    try
                    {
                        if (key == "GameObject")
                        {
                            current = CreateObject(rest, byPath, roots);
                            component = null;
                            claimed.Clear();
                        }
                        else if (key == "Component")
                        {
                            component = null;
                            Type type = FindType(rest) ?? throw new FormatException("no component type '" + rest + "'");
                            Component existing = current.components.FirstOrDefault(c => c.GetType() == type && !claimed.Contains(c));
                            component = existing ?? current.AddComponent(type);
                            claimed.Add(component);
                        }
                        else
                        {
                            MemberInfo member = component == null ? null : FindMember(component.GetType(), key);
                            if (member != null)
                            {
                                Component target = component;
                                bool first = seenLists.Add((target, member.Name));
                                deferred.Add(() =>
                                {
                                    try { Assign(target, member, rest, first, byPath); }
                                    catch (Exception e) { Engine.Report(new FormatException(where + ": " + key + ": " + e.Message, e)); }
                                });
                            }
                            else if (ObjectKeys.Contains(key))
                            {
                                SetObjectKey(current, key, rest);
                            }
                            else
                            {
                                throw new FormatException(component == null
                                    ? "unknown object setting '" + key + "'"
                                    : "'" + component.GetType().Name + "' has no public member '" + key + "'");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Engine.Report(new FormatException(where + ": " + e.Message, e));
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

        /// <summary>The object at the path; a parent without its own line is made as an empty object.</summary>
        private static GameObject CreateObject(string path, Dictionary<string, GameObject> byPath, List<GameObject> roots)
        {
            int slash = path.LastIndexOf('/');
            Transform parent = null;
            if (slash >= 0)
            {
                string parentPath = path.Substring(0, slash);
                parent = byPath.TryGetValue(parentPath, out GameObject inFile) ? inFile.transform : CreateObject(parentPath, byPath, roots).transform;
            }
            var go = new GameObject(slash < 0 ? path : path.Substring(slash + 1));
            if (parent != null) go.transform.SetParentRaw(parent);
            else roots.Add(go);
            byPath[path] = go;
            return go;
        }

        private static void SetObjectKey(GameObject go, string key, string value)
        {
            switch (key)
            {
                case "tag": go.tag = value; break;
                case "layer": go.layer = LayerMask.NameToLayer(value); break;
                case "position": go.transform.position = ParseVector(value); break;
                case "rotation": go.transform.eulerAngles = ParseVector(value); break;
            }
        }

        // ---- members ----

        /// <summary>A public field, or a public property with a setter.</summary>
        private static MemberInfo FindMember(Type type, string name)
        {
            foreach (MemberInfo m in type.GetMember(name, BindingFlags.Instance | BindingFlags.Public))
            {
                if (m is FieldInfo f && !f.IsInitOnly) return f;
                if (m is PropertyInfo p && p.SetMethod != null) return p;
            }
            return null;
        }

        /// <summary>Sets the member; a list member takes the '|'-separated items, and a list named again adds to them.</summary>
        private static void Assign(Component target, MemberInfo member, string value, bool first, Dictionary<string, GameObject> byPath)
        {
            var field = member as FieldInfo;
            var property = member as PropertyInfo;
            Type type = field != null ? field.FieldType : property.PropertyType;
            if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(List<>))
            {
                object converted = Convert(value, type, byPath);
                if (field != null) field.SetValue(target, converted);
                else property.SetValue(target, converted);
                return;
            }
            var list = (IList)field.GetValue(target);
            if (list == null)
            {
                list = (IList)Activator.CreateInstance(type);
                field.SetValue(target, list);
            }
            else if (first)
            {
                list.Clear();
            }
            if (value.Length == 0) return;
            foreach (string item in value.Split('|')) list.Add(Convert(item.Trim(), type.GetGenericArguments()[0], byPath));
        }

        private static object Convert(string value, Type type, Dictionary<string, GameObject> byPath)
        {
            if (type == typeof(string)) return value.Replace("\\n", "\n");
            if (value.StartsWith("@")) return Reference(value.Substring(1).Trim(), type, byPath);
            if (type == typeof(bool)) return bool.Parse(value);
            if (type == typeof(int)) return int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
            if (type == typeof(float)) return float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
            if (type == typeof(Vector3)) return ParseVector(value);
            throw new FormatException("cannot read a " + type.Name + " from '" + value + "'");
        }

        /// <summary>"@PATH:Type.Member", made with the (component, member name) constructor of the type (an event delegate, a property reference).</summary>
        private static object Reference(string reference, Type type, Dictionary<string, GameObject> byPath)
        {
            int colon = reference.LastIndexOf(':');
            string spec = reference.Substring(colon + 1);
            int dot = spec.IndexOf('.');
            Component target = byPath[reference.Substring(0, colon)].GetComponent(FindType(spec.Substring(0, dot)));
            return Activator.CreateInstance(type, target, spec.Substring(dot + 1));
        }

        private static Vector3 ParseVector(string value)
        {
            float[] v = value.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(s => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(v[0], v[1], v[2]);
        }

        // ---- types ----

        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        private static bool _loadedAll;

        /// <summary>A type by name: game scripts and plug-ins (global namespace) or UnityEngine, in any loaded assembly.</summary>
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

        private static Type Search(string name) =>
            AppDomain.CurrentDomain.GetAssemblies()
                .Select(asm => asm.GetType(name, false) ?? asm.GetType("UnityEngine." + name, false))
                .FirstOrDefault(t => t != null);

        /// <summary>The game's assembly may not be loaded yet when the first scene is read.</summary>
        private static void LoadAllAssemblies()
        {
            foreach (string dll in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.dll"))
            {
                string name = Path.GetFileNameWithoutExtension(dll);
                if (IsFramework(name)) continue;
                try { Assembly.Load(AssemblyName.GetAssemblyName(dll)); }
                catch (Exception) { }
            }
        }

        private static bool IsFramework(string name) =>
            name.StartsWith("System") || name.StartsWith("Microsoft") || name.StartsWith("xunit") ||
            name.StartsWith("testhost") || name == "netstandard" || name == "mscorlib";
    }
}
