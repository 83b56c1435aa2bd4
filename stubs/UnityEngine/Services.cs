// Stand-in for the Unity engine: Input (set by the host), Screen, Application, Handheld, Debug, PlayerPrefs in a text file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27
    }

    /// <summary>
    /// Virtual buttons and keys share one set of names ("TDP Move Forward", "Escape"); mouse
    /// buttons are "Mouse0", "Mouse1"... The host presses, holds and releases them between frames;
    /// Down/Up report a change for the one frame that follows it.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<string> _held = new HashSet<string>();
        private static readonly HashSet<string> _down = new HashSet<string>();
        private static readonly HashSet<string> _up = new HashSet<string>();
        private static readonly HashSet<string> _tapped = new HashSet<string>();

        /// <summary>A tap within the next frame: down, held and up in that frame, released after it.</summary>
        public static void Press(string name)
        {
            _held.Add(name);
            _down.Add(name);
            _up.Add(name);
            _tapped.Add(name);
        }

        /// <summary>Down from the next frame until Release.</summary>
        public static void Hold(string name)
        {
            if (_held.Add(name)) _down.Add(name);
        }

        /// <summary>Up from the next frame.</summary>
        public static void Release(string name)
        {
            if (_held.Remove(name)) _up.Add(name);
            _tapped.Remove(name);
        }

        /// <summary>The pointer position in pixels (bottom-left origin); the host never moves it.</summary>
        public static Vector3 mousePosition => Vector3.zero;

        public static bool GetButton(string buttonName) => _held.Contains(buttonName);
        public static bool GetButtonDown(string buttonName) => _down.Contains(buttonName);
        public static bool GetKeyUp(KeyCode key) => _up.Contains(key.ToString());
        public static bool GetMouseButton(int button) => _held.Contains("Mouse" + button);

        internal static void EndFrame()
        {
            _down.Clear();
            _up.Clear();
            foreach (string name in _tapped) _held.Remove(name);
            _tapped.Clear();
        }

        internal static void ResetState()
        {
            _held.Clear();
            _down.Clear();
            _up.Clear();
            _tapped.Clear();
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }

        internal static void ResetState() => SetResolution(1280, 720, false);
    }

    public static class Application
    {
        /// <summary>Asks the host to stop (prints "Quit").</summary>
        public static void Quit()
        {
            PlayerPrefs.Save();
            Engine.Output("Quit");
            Engine.QuitRequested = true;
        }

        public static void OpenURL(string url) => Engine.Output("Open URL: " + url);
    }

    public enum FullScreenMovieControlMode
    {
        Hidden = 3
    }

    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
        {
            Engine.Output("Movie: " + path);
            return true;
        }
    }

    /// <summary>Silent unless the environment variable GAME_DEBUG is set.</summary>
    public static class Debug
    {
        private static readonly bool Enabled = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_DEBUG"));

        public static void Log(object message) { if (Enabled) Engine.Output(message?.ToString()); }
    }

    /// <summary>Kept in Engine.PlayerPrefsFile: one key a line, "type<TAB>key<TAB>value", escaped.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, (char type, string value)> _prefs;
        private static string _loadedFrom;
        private static bool _dirty;

        private static Dictionary<string, (char type, string value)> Prefs
        {
            get
            {
                if (_prefs == null) Load();
                return _prefs;
            }
        }

        public static bool HasKey(string key) => Prefs.ContainsKey(key);

        public static int GetInt(string key, int defaultValue) =>
            Prefs.TryGetValue(key, out var v) && v.type == 'i' ? int.Parse(v.value, CultureInfo.InvariantCulture) : defaultValue;

        public static string GetString(string key, string defaultValue) =>
            Prefs.TryGetValue(key, out var v) && v.type == 's' ? v.value : defaultValue;

        public static void SetInt(string key, int value) => Set(key, 'i', value.ToString(CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, 's', value ?? string.Empty);

        public static void DeleteKey(string key)
        {
            if (Prefs.Remove(key)) _dirty = true;
        }

        public static void DeleteAll()
        {
            Prefs.Clear();
            _dirty = true;
        }

        /// <summary>Writes the file now (it is also written at the end of every frame that changed it).</summary>
        public static void Save()
        {
            _dirty = true;
            FlushIfDirty();
        }

        private static void Set(string key, char type, string value)
        {
            Prefs[key] = (type, value);
            _dirty = true;
        }

        internal static void FlushIfDirty()
        {
            if (!_dirty || _prefs == null) return;
            _dirty = false;
            var text = new StringBuilder();
            foreach (var pair in _prefs)
                text.Append(pair.Value.type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(pair.Value.value)).Append('\n');
            string dir = Path.GetDirectoryName(Path.GetFullPath(_loadedFrom));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(_loadedFrom, text.ToString());
        }

        /// <summary>Writes pending changes to the file they came from; the next use reads the (new) file.</summary>
        internal static void Reload()
        {
            FlushIfDirty();
            _prefs = null;
            _loadedFrom = null;
        }

        private static void Load()
        {
            _prefs = new Dictionary<string, (char, string)>();
            _loadedFrom = Engine.PlayerPrefsFile;
            _dirty = false;
            if (!File.Exists(_loadedFrom)) return;
            foreach (string line in File.ReadAllLines(_loadedFrom))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3 || parts[0].Length != 1) continue;
                _prefs[Unescape(parts[1])] = (parts[0][0], Unescape(parts[2]));
            }
        }

        private static string Escape(string s) =>
            s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        private static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length)
                {
                    sb.Append(s[i]);
                    continue;
                }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }
    }
}
