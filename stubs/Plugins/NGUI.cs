// Stand-in for the NGUI interface kit: widgets that keep their state, event delegates run by name, toggle groups, property bindings and the static helpers the game's scripts call.
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using UnityEngine;

// ---------------------------------------------------------------------------------------------
// Event delegates
// ---------------------------------------------------------------------------------------------

/// <summary>
/// A call to a public method, by name, on a target script. Scenes build these from
/// "@Path:Component.Method" with the (target, methodName) constructor; "Method(@PATH)" passes the
/// object at PATH as the one argument.
/// </summary>
public class EventDelegate
{
    private MonoBehaviour mTarget;
    private string mMethodName;
    private bool mHasArgument;
    private GameObject mArgument;

    public EventDelegate(MonoBehaviour target, string methodName)
    {
        mTarget = target;
        mMethodName = methodName;
        int open = methodName.IndexOf('(');
        if (open >= 0)
        {
            mMethodName = methodName.Substring(0, open).Trim();
            string path = methodName.Substring(open + 1, methodName.LastIndexOf(')') - open - 1).Trim();
            mHasArgument = true;
            mArgument = GameObject.Find(path.Substring(1).Trim());
        }
    }

    /// <summary>Runs the call; an exception of the method comes out as itself.</summary>
    public void Execute()
    {
        MethodInfo method = mTarget.GetType().GetMethod(mMethodName);
        try
        {
            method.Invoke(mTarget, mHasArgument ? new object[] { mArgument } : null);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
        }
    }

    /// <summary>Runs every delegate of the list, in order.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        foreach (EventDelegate del in list)
        {
            del.Execute();
        }
    }
}

// ---------------------------------------------------------------------------------------------
// Property references and bindings
// ---------------------------------------------------------------------------------------------

/// <summary>A public property, by name, of a component, read and written by reflection.</summary>
public class PropertyReference
{
    private Component mTarget;
    private PropertyInfo mProperty;

    public PropertyReference(Component target, string fieldName)
    {
        mTarget = target;
        mProperty = target.GetType().GetProperty(fieldName);
    }

    internal Component target
    {
        get { return mTarget; }
    }

    public object Get()
    {
        return Unwrap(() => mProperty.GetValue(mTarget));
    }

    public void Set(object value)
    {
        Unwrap(() => { mProperty.SetValue(mTarget, value); return null; });
    }

    private static object Unwrap(System.Func<object> call)
    {
        try
        {
            return call();
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
            return null;
        }
    }
}

/// <summary>
/// Ties two members together, as scenes tie a control's value to a script property (a toggle's
/// value to PartyBuilder.IsMale, an input's value to PartyBuilder.CharacterName, a label's text
/// to PartyBuilder.Strength). Every Update keeps target = source and, when the target changed
/// instead (a toggle set by a click), writes it back to the source; the first sync sets the
/// target. A toggle or an input that changes also syncs the active bindings that name it at once.
/// </summary>
public class PropertyBinding : MonoBehaviour
{
    public PropertyReference source;
    public PropertyReference target;

    private static readonly List<PropertyBinding> mAll = new List<PropertyBinding>();
    private bool mSynced;
    private object mLastSource;
    private object mLastTarget;

    public PropertyBinding()
    {
        mAll.Add(this);
    }

    private void Start()
    {
        UpdateTarget();
    }

    private void Update()
    {
        UpdateTarget();
    }

    /// <summary>Brings the two ends in line.</summary>
    public void UpdateTarget()
    {
        object sourceValue = source.Get();
        object targetValue = target.Get();
        if (!mSynced)
        {
            target.Set(sourceValue);
        }
        else if (!Equals(sourceValue, mLastSource))
        {
            target.Set(sourceValue);
        }
        else if (!Equals(targetValue, mLastTarget))
        {
            source.Set(targetValue);
        }
        mLastSource = source.Get();
        mLastTarget = target.Get();
        mSynced = true;
    }

    /// <summary>Syncs at once the active bindings that have the control at either end.</summary>
    internal static void ControlChanged(Component control)
    {
        mAll.RemoveAll(b => b == null);
        foreach (PropertyBinding binding in mAll.ToArray())
        {
            if (binding == null || !binding.mSynced || !binding.enabled || !binding.gameObject.activeInHierarchy)
            {
                continue;
            }
            if (binding.target.target == control || binding.source.target == control)
            {
                binding.UpdateTarget();
            }
        }
    }
}

// ---------------------------------------------------------------------------------------------
// Widgets
// ---------------------------------------------------------------------------------------------

/// <summary>Base of the drawn widgets; keeps a colour.</summary>
public class UIWidget : MonoBehaviour
{
    public Color color { get; set; } = Color.white;
}

/// <summary>A sprite: only the name of the atlas sprite it shows.</summary>
public class UISprite : UIWidget
{
    public string spriteName { get; set; } = "";
}

/// <summary>A text label; the text keeps NGUI's [RRGGBB]…[-] colour tags (see NGUIText.StripSymbols).</summary>
public class UILabel : UIWidget
{
    [SerializeField] private string mText = "";

    public string text
    {
        get { return mText; }
        set { mText = value ?? ""; }
    }
}

/// <summary>
/// A button: the host runs onClick when it is enabled. The UISprite on the same object shows
/// normalSprite while enabled and disabledSprite (if set) while disabled.
/// </summary>
public class UIButton : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();

    [SerializeField] private bool mIsEnabled = true;
    [SerializeField] private string mNormalSprite;
    [SerializeField] private string mDisabledSprite;

    /// <summary>Whether clicks are taken; false also while the component itself is disabled.</summary>
    public bool isEnabled
    {
        get { return enabled && mIsEnabled; }
        set
        {
            if (mIsEnabled != value)
            {
                mIsEnabled = value;
                ShowSprite();
            }
        }
    }

    public string normalSprite
    {
        get { return mNormalSprite; }
        set
        {
            mNormalSprite = value;
            ShowSprite();
        }
    }

    public string hoverSprite { get; set; }

    public string pressedSprite { get; set; }

    public string disabledSprite
    {
        get { return mDisabledSprite; }
        set
        {
            mDisabledSprite = value;
            ShowSprite();
        }
    }

    private void ShowSprite()
    {
        UISprite sprite = GetComponent<UISprite>();
        if (sprite == null)
        {
            return;
        }
        string name = mIsEnabled || string.IsNullOrEmpty(mDisabledSprite) ? mNormalSprite : mDisabledSprite;
        if (!string.IsNullOrEmpty(name))
        {
            sprite.spriteName = name;
        }
    }
}

/// <summary>
/// A check box or, with a non-zero group, a radio button. Setting value true turns the other
/// toggles of the same group off; in a group a toggle cannot be set off directly. Every change
/// runs onChange, once the toggle has started (values set while a scene loads are taken silently).
/// </summary>
public class UIToggle : MonoBehaviour
{
    // Every toggle made so far, for the groups (destroyed ones are dropped as they are met).
    private static readonly List<UIToggle> mList = new List<UIToggle>();

    public int group;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] private bool mIsActive;
    private bool mStarted;

    public UIToggle()
    {
        mList.Add(this);
    }

    public bool value
    {
        get { return mIsActive; }
        set
        {
            if (group == 0 || value)
            {
                Set(value);
            }
        }
    }

    /// <summary>The state to begin with; set without running onChange.</summary>
    public bool startsActive
    {
        get { return mIsActive; }
        set { Set(value, false); }
    }

    private void Start()
    {
        mStarted = true;
    }

    private void Set(bool state, bool notify = true)
    {
        if (mIsActive == state)
        {
            return;
        }
        notify = notify && mStarted;

        if (state && group != 0)
        {
            mList.RemoveAll(t => t == null);
            foreach (UIToggle other in mList.ToArray())
            {
                if (other != this && other != null && other.group == group && other.mIsActive)
                {
                    other.Set(false, notify);
                }
            }
        }

        mIsActive = state;

        if (notify)
        {
            PropertyBinding.ControlChanged(this);
            EventDelegate.Execute(onChange);
        }
    }
}

/// <summary>A text field. Setting value (typing) runs onChange when the text changes, once the input has started.</summary>
public class UIInput : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public List<EventDelegate> onSubmit = new List<EventDelegate>();

    [SerializeField] private string mValue = "";
    private bool mStarted;

    public string value
    {
        get { return mValue; }
        set
        {
            value = value ?? "";
            if (mValue == value)
            {
                return;
            }
            mValue = value;
            if (mStarted)
            {
                PropertyBinding.ControlChanged(this);
                EventDelegate.Execute(onChange);
            }
        }
    }

    public bool isSelected { get; set; }

    private void Start()
    {
        mStarted = true;
    }
}

/// <summary>A drop-down list: its items and the chosen value; a new value runs onChange once started.</summary>
public class UIPopupList : MonoBehaviour
{
    public List<string> items = new List<string>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] private string mValue;
    private bool mStarted;

    public string value
    {
        get { return mValue; }
        set
        {
            if (mValue == value)
            {
                return;
            }
            mValue = value;
            if (mStarted)
            {
                EventDelegate.Execute(onChange);
            }
        }
    }

    private void Start()
    {
        mStarted = true;
    }
}

/// <summary>Lays out the active children in one row, 200 apart, going right from the grid's origin.</summary>
public class UIGrid : MonoBehaviour
{
    private const float CellWidth = 200f;

    /// <summary>When set, the next Update repositions the children.</summary>
    public bool repositionNow;

    private void Start()
    {
        Reposition();
    }

    private void Update()
    {
        if (repositionNow)
        {
            repositionNow = false;
            Reposition();
        }
    }

    /// <summary>Places the children in their cells.</summary>
    public void Reposition()
    {
        Place(GetChildList());
    }

    /// <summary>Takes the child out of the layout (it stays parented) and lays out the rest.</summary>
    public bool RemoveChild(Transform t)
    {
        List<Transform> children = GetChildList();
        if (children.Remove(t))
        {
            Place(children);
            return true;
        }
        return false;
    }

    private List<Transform> GetChildList()
    {
        List<Transform> children = new List<Transform>();
        foreach (Transform child in transform)
        {
            if (child.gameObject.activeSelf)
            {
                children.Add(child);
            }
        }
        return children;
    }

    private static void Place(List<Transform> children)
    {
        for (int x = 0; x < children.Count; x++)
        {
            children[x].localPosition = new Vector3(CellWidth * x, 0f, children[x].localPosition.z);
        }
    }
}

/// <summary>A scrolled panel: ResetPosition scrolls back to where it began.</summary>
public class UIScrollView : MonoBehaviour
{
    public delegate void OnDragNotification();

    /// <summary>Called when a drag of the view has come to rest (the host never drags one).</summary>
    public OnDragNotification onStoppedMoving;

    private bool mHasOrigin;
    private Vector3 mOrigin;

    private void Awake()
    {
        RememberOrigin();
    }

    public void ResetPosition()
    {
        RememberOrigin();
        transform.localPosition = mOrigin;
    }

    /// <summary>The world position of the view's centre when it began.</summary>
    internal Vector3 GetOriginWorld()
    {
        RememberOrigin();
        Transform parent = transform.parent;
        return parent == null ? mOrigin : parent.TransformPoint(mOrigin);
    }

    private void RememberOrigin()
    {
        if (!mHasOrigin)
        {
            mHasOrigin = true;
            mOrigin = transform.localPosition;
        }
    }
}

/// <summary>Centres its scroll view on a child: the scroll view moves so the child sits where the view's centre began.</summary>
public class UICenterOnChild : MonoBehaviour
{
    public void CenterOn(Transform target)
    {
        UIScrollView view = null;
        for (Transform t = transform; view == null; t = t.parent)
        {
            view = t.GetComponent<UIScrollView>();
        }
        Vector3 offset = view.GetOriginWorld() - target.position;
        offset.z = 0f;
        view.transform.position = view.transform.position + offset;
    }
}

/// <summary>The feedback log: Add keeps each line (the last 100) and prints it without colour tags through Engine.Output.</summary>
public class UITextList : MonoBehaviour
{
    private const int ParagraphHistory = 100;

    private readonly List<string> mParagraphs = new List<string>();

    /// <summary>The lines kept, oldest first, with their colour tags.</summary>
    public List<string> paragraphs
    {
        get { return mParagraphs; }
    }

    public void Add(string text)
    {
        mParagraphs.Add(text ?? "");
        while (mParagraphs.Count > ParagraphHistory)
        {
            mParagraphs.RemoveAt(0);
        }
        Engine.Output(NGUIText.StripSymbols(text ?? ""));
    }

    public void Clear()
    {
        mParagraphs.Clear();
    }
}

/// <summary>The tooltip: Show prints "Tooltip: TEXT" (colour tags removed) through Engine.Output; empty text hides it.</summary>
public static class UITooltip
{
    public static void Show(string text)
    {
        if (!string.IsNullOrEmpty(text))
        {
            Engine.Output("Tooltip: " + NGUIText.StripSymbols(text));
        }
    }

    public static void Hide()
    {
    }
}

/// <summary>The interface's event camera; the host sets hoveredObject to the widget under the pointer.</summary>
public static class UICamera
{
    public static GameObject hoveredObject;
}

/// <summary>The delegate lists the host runs for pointer events on its object.</summary>
public class UIEventTrigger : MonoBehaviour
{
    public List<EventDelegate> onHoverOver = new List<EventDelegate>();
    public List<EventDelegate> onHoverOut = new List<EventDelegate>();
    public List<EventDelegate> onPress = new List<EventDelegate>();
    public List<EventDelegate> onRelease = new List<EventDelegate>();
    public List<EventDelegate> onClick = new List<EventDelegate>();
    public List<EventDelegate> onDoubleClick = new List<EventDelegate>();
    public List<EventDelegate> onDragOver = new List<EventDelegate>();
    public List<EventDelegate> onDragOut = new List<EventDelegate>();
}

/// <summary>A sprite atlas; only referenced.</summary>
public class UIAtlas : MonoBehaviour
{
}

// ---------------------------------------------------------------------------------------------
// Tweens
// ---------------------------------------------------------------------------------------------

/// <summary>Base of the NGUI tweens: runs from 0 to 1 over duration seconds of simulated time, then stops.</summary>
public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f;

    private float mElapsed;

    /// <summary>Begins again from the start.</summary>
    protected void Restart()
    {
        mElapsed = 0f;
        OnUpdate(0f);
        enabled = true;
    }

    protected void Update()
    {
        mElapsed += Time.deltaTime;
        float factor = System.Math.Min(1f, mElapsed / duration);
        OnUpdate(factor);
        if (factor >= 1f)
        {
            enabled = false;
        }
    }

    protected abstract void OnUpdate(float factor);
}

/// <summary>Fades the colour of the widget on its object.</summary>
public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor tween = go.GetComponent<TweenColor>();
        if (tween == null)
        {
            tween = go.AddComponent<TweenColor>();
        }
        tween.from = go.GetComponent<UIWidget>().color;
        tween.to = color;
        tween.duration = duration;
        tween.Restart();
        return tween;
    }

    protected override void OnUpdate(float factor)
    {
        GetComponent<UIWidget>().color = new Color(
            from.r + (to.r - from.r) * factor,
            from.g + (to.g - from.g) * factor,
            from.b + (to.b - from.b) * factor,
            from.a + (to.a - from.a) * factor);
    }
}

/// <summary>Changes the field of view of the camera on its object.</summary>
public class TweenFOV : UITweener
{
    public float from = 60f;
    public float to = 60f;

    public static TweenFOV Begin(GameObject go, float duration, float to)
    {
        TweenFOV tween = go.GetComponent<TweenFOV>();
        if (tween == null)
        {
            tween = go.AddComponent<TweenFOV>();
        }
        tween.from = go.GetComponent<Camera>().fieldOfView;
        tween.to = to;
        tween.duration = duration;
        tween.Restart();
        return tween;
    }

    protected override void OnUpdate(float factor)
    {
        GetComponent<Camera>().fieldOfView = from + (to - from) * factor;
    }
}

// ---------------------------------------------------------------------------------------------
// Static helpers
// ---------------------------------------------------------------------------------------------

public static class NGUITools
{
    /// <summary>Shows or hides the object (null is ignored).</summary>
    public static void SetActive(GameObject go, bool state)
    {
        if (go != null)
        {
            go.SetActive(state);
        }
    }

    /// <summary>
    /// A copy of prefab as the last child of parent, at its origin and on its layer. The widgets'
    /// state is kept in serialized fields, so the copy has the prefab's text, sprites and values,
    /// and its event delegates point into the copy where they pointed into the prefab.
    /// </summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab);
        Transform t = go.transform;
        t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localEulerAngles = Vector3.zero;
        go.layer = parent.layer;
        return go;
    }

    /// <summary>The first camera on an object of the layer, or null.</summary>
    public static Camera FindCameraForLayer(int layer)
    {
        foreach (Camera camera in Object.FindObjectsOfType<Camera>())
        {
            if (camera.gameObject.layer == layer)
            {
                return camera;
            }
        }
        return null;
    }
}

public static class NGUIText
{
    private static readonly Regex Symbols = new Regex(@"\[(?:[0-9a-fA-F]{6}|-)\]", RegexOptions.Compiled);

    /// <summary>The text without NGUI's colour tags: [RRGGBB] and [-].</summary>
    public static string StripSymbols(string text)
    {
        return Symbols.Replace(text, "");
    }
}
