// The start: plays the engine player's part. It boots the first scene, runs frames in simulated
// time and turns each line read from standard input into a click, tap, key or wait (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Host
{
    /// <summary>
    /// Object that received the last drag start, or null after a missed ray. The next "drop" sends
    /// it the drag end and clears it.
    /// </summary>
    private static GameObject _dragged;
    /// <summary>
    /// The previous click's target and its simulated time. Together they detect a double click. The
    /// -1 start time cannot match a first click, because _lastClicked is still null then.
    /// </summary>
    private static GameObject _lastClicked;
    private static float _lastClickTime = -1f;

    public static void Main(string[] args)
    {
        // Arguments are read in pairs. An unknown flag skips its value, and a trailing flag
        // without a value is ignored. "--content" may repeat and adds one folder each time; for
        // the other two flags the last one wins.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--content": Engine.ContentFolders.Add(args[i + 1]); break;
                case "--prefs": Engine.PlayerPrefsFile = args[i + 1]; break;
                case "--server": Engine.ServerUrl = args[i + 1]; break;
            }
        }
        // The first scene is booted before any input is read, so the first command already acts on
        // it.
        Engine.Boot("Boot");
        string line;
        // The quit flag is tested before reading, so no further line is consumed once the engine
        // asks to stop.
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            Execute(line);
        }
    }

    /// <summary>Runs one command line; the tests drive the game through this too.</summary>
    public static void Execute(string line)
    {
        // Blank and "#" lines return here without running a frame.
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#")) return;
        // The command is the first space-separated word and the rest is everything after it,
        // trimmed. For example, "click Menu Button" gives "click" and "Menu Button".
        string command = line.Split(' ')[0];
        string rest = line.Substring(command.Length).Trim();
        switch (command)
        {
            case "wait":
                // The seconds are parsed with the invariant culture, so "0.5" reads the same on
                // any locale. A malformed number throws out of Execute, because it sits outside
                // the try below. The return skips the trailing Engine.Frame.
                Engine.Run(float.Parse(rest, CultureInfo.InvariantCulture));
                return;
            case "key":
                Input.Press(rest);
                break;
            case "hold":
            case "release":
                // An on-screen button held down (NGUI press and release), else an Input button.
                GameObject pressed = GameObject.Find(rest);
                UIEventTrigger held = pressed != null ? pressed.GetComponent<UIEventTrigger>() : null;
                // "hold" runs the trigger's onPress delegates and "release" runs its onRelease
                // delegates.
                if (held != null) EventDelegate.Execute(command == "hold" ? held.onPress : held.onRelease);
                else if (command == "hold") Input.Hold(rest);
                else Input.Release(rest);
                break;
            case "show":
                Show(rest);
                // Show only prints, so it also returns before the frame.
                return;
            default:
                // A handler that throws is logged and the frame goes on, as the engine does.
                try
                {
                    // False from Widget means the command word matched no case.
                    if (!Widget(command, rest)) Engine.Output("Unknown command: " + line);
                }
                catch (Exception e)
                {
                    // A TargetInvocationException is unwrapped, so the report shows the handler's
                    // own exception.
                    Engine.Report(e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e);
                }
                break;
        }
        // Every command except "wait" and "show" ends with exactly one frame, even when it failed
        // or was unknown.
        Engine.Frame();
    }

    private static bool Widget(string command, string rest)
    {
        string name = rest;
        string value = string.Empty;
        if (command == "type" || command == "select")
        {
            // The name is the longest prefix that names an active object; the rest is the value.
            string[] words = rest.Split(' ');
            // Prefixes are tried longest first. With an active "Name Field", "Name Field Bob
            // Smith" tries four words, then three, then finds "Name Field" and leaves "Bob Smith"
            // as the value. If nothing matches, the whole rest stays the name and the lookup below
            // fails.
            for (int n = words.Length; n > 0; n--)
            {
                if (GameObject.Find(string.Join(" ", words.Take(n))) != null)
                {
                    name = string.Join(" ", words.Take(n));
                    value = string.Join(" ", words.Skip(n));
                    break;
                }
            }
        }
        GameObject target = name.Length > 0 ? GameObject.Find(name) : null;
        // A "hover" with no target is allowed and only clears the current hover. Any other command
        // word with an unknown name prints this message and returns true, so it is not reported as
        // unknown.
        if (target == null && command != "hover")
        {
            Engine.Output("No active object: " + name);
            return true;
        }
        // A disabled button takes no click and no drop (NGUI turns its collider off).
        UIButton button = target != null ? target.GetComponent<UIButton>() : null;
        // Only "click" and "drop" check the button. "toggle", "type" and "submit" check their own
        // component's enabled flag instead.
        if (button != null && !button.isEnabled && (command == "click" || command == "drop")) return Disabled(name);
        switch (command)
        {
            case "click":
                // A second click on the same object within 0.25 simulated seconds counts as
                // double. For example, clicks at 1.0 and 1.2 do. The button's onClick still runs
                // on both clicks; only the trigger switches to onDoubleClick.
                bool isDouble = _lastClicked == target && Time.time - _lastClickTime <= 0.25f;
                _lastClicked = target;
                _lastClickTime = Time.time;
                if (button != null) EventDelegate.Execute(button.onClick);
                UIEventTrigger trigger = target.GetComponent<UIEventTrigger>();
                if (trigger != null) EventDelegate.Execute(isDouble ? trigger.onDoubleClick : trigger.onClick);
                return true;
            case "toggle":
                UIToggle toggle = target.GetComponentInChildren<UIToggle>();
                if (!toggle.enabled) return Disabled(name);
                // An ungrouped toggle flips. A grouped toggle that is off turns on, and one that
                // is on stays on.
                toggle.value = toggle.group == 0 || !toggle.value ? !toggle.value : true;
                return true;
            case "type":
            case "submit":
                // A field the interface turned off takes no typing and no submit.
                UIInput input = target.GetComponentInChildren<UIInput>();
                if (!input.enabled) return Disabled(name);
                // The value replaces the text outright; onSubmit runs only for "submit".
                if (command == "type") input.value = value;
                else EventDelegate.Execute(input.onSubmit);
                return true;
            case "select":
                target.GetComponentInChildren<UIPopupList>().value = value;
                return true;
            case "hover":
                // The old hover target gets OnTooltip(false) and its hover-out delegates before
                // the new one gets OnTooltip(true) and hover-over.
                if (UICamera.hoveredObject != null)
                {
                    UICamera.hoveredObject.SendMessage("OnTooltip", false, SendMessageOptions.DontRequireReceiver);
                    UIEventTrigger left = UICamera.hoveredObject.GetComponent<UIEventTrigger>();
                    if (left != null) EventDelegate.Execute(left.onHoverOut);
                }
                UICamera.hoveredObject = target;
                if (target != null)
                {
                    target.SendMessage("OnTooltip", true, SendMessageOptions.DontRequireReceiver);
                    UIEventTrigger over = target.GetComponent<UIEventTrigger>();
                    if (over != null) EventDelegate.Execute(over.onHoverOver);
                }
                return true;
            case "drop":
                UIEventTrigger dropTrigger = target.GetComponent<UIEventTrigger>();
                if (dropTrigger != null) EventDelegate.Execute(dropTrigger.onDragOver);
                // The drop target gets onDragOver and OnDrop before the dragged object receives
                // its Ended drag.
                target.SendMessage("OnDrop", SendMessageOptions.DontRequireReceiver);
                if (_dragged != null)
                {
                    Gesture(_dragged, new DragGesture { Phase = ContinuousGesturePhase.Ended }, "OnDrag");
                    _dragged = null;
                }
                return true;
            case "tap":
                // The ray may hit a collider in front of the target, and that object gets the tap.
                Gesture(target, new TapGesture(), "OnTap");
                return true;
            case "drag":
                // Stores the object that was actually hit, or null on a miss. A later drop then
                // sends no drag end.
                _dragged = Gesture(target, new DragGesture { Phase = ContinuousGesturePhase.Started }, "OnDrag");
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true so the caller does not also report an unknown command.
    /// </summary>
    private static bool Disabled(string name)
    {
        Engine.Output(name + " is disabled");
        return true;
    }

    /// <summary>
    /// Casts a ray from the main camera toward the object and sends the gesture, with the real
    /// hit, to the first collider the ray meets; returns the object that got it.
    /// </summary>
    private static GameObject Gesture(GameObject target, Gesture gesture, string message)
    {
        Vector3 origin = Camera.main.transform.position;
        Collider aim = target.GetComponent<Collider>();
        // The ray aims at the collider's bounds centre, or at the transform's position when there
        // is no collider. It reaches at most 1000 units.
        Vector3 point = aim != null ? aim.bounds.center : target.transform.position;
        RaycastHit hit;
        if (!Physics.Raycast(origin, (point - origin).normalized, out hit, 1000f))
        {
            Engine.Output("Nothing there");
            return null;
        }
        gesture.Raycast = new ScreenRaycastData { Hit3D = hit };
        hit.collider.gameObject.SendMessage(message, gesture, SendMessageOptions.DontRequireReceiver);
        return hit.collider.gameObject;
    }

    private static void Show(string name)
    {
        if (name.Length > 0)
        {
            GameObject target = GameObject.Find(name);
            if (target == null)
            {
                Engine.Output("No active object: " + name);
                return;
            }
            Engine.Output(Describe(target) ?? string.Format("{0}: position {1}, facing {2}", name, target.transform.position, target.transform.eulerAngles));
            return;
        }
        // With no name, every active object is listed, sorted by hierarchy path so the order is
        // stable. Objects that Describe rejects are skipped.
        foreach (GameObject shown in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)).Cast<GameObject>().OrderBy(g => Path(g)))
        {
            string text = Describe(shown);
            if (text != null) Engine.Output(text);
        }
    }

    /// <summary>What a widget shows, or null for an object that is no widget.</summary>
    private static string Describe(GameObject target)
    {
        UILabel label = target.GetComponent<UILabel>();
        UIButton button = target.GetComponent<UIButton>();
        UIToggle toggle = target.GetComponent<UIToggle>();
        UIInput input = target.GetComponent<UIInput>();
        UISprite sprite = target.GetComponent<UISprite>();
        Light light = target.GetComponent<Light>();
        var parts = new List<string>();
        // Only components on the object itself count. A label needs to be enabled and non-empty,
        // has NGUI symbols stripped and shows newlines as " / ". Example result: Menu/Start:
        // "Start Game", enabled.
        if (label != null && label.enabled && !string.IsNullOrEmpty(label.text)) parts.Add("\"" + NGUIText.StripSymbols(label.text).Replace("\n", " / ") + "\"");
        if (input != null) parts.Add("value \"" + input.value + "\"" + (input.enabled ? "" : ", disabled"));
        if (toggle != null) parts.Add((toggle.value ? "on" : "off") + (toggle.enabled ? "" : ", disabled"));
        if (button != null) parts.Add(button.isEnabled ? "enabled" : "disabled");
        if (sprite != null && sprite.enabled && !string.IsNullOrEmpty(sprite.spriteName)) parts.Add("sprite " + sprite.spriteName);
        if (light != null) parts.Add(light.enabled ? "light on" : "light off");
        return parts.Count == 0 ? null : Path(target) + ": " + string.Join(", ", parts);
    }

    private static string Path(GameObject target)
    {
        string path = target.name;
        // Parent names are prepended up to the root, giving for example "Canvas/Panel/Button".
        for (Transform parent = target.transform.parent; parent != null; parent = parent.parent) path = parent.name + "/" + path;
        return path;
    }
}
