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
/// A call to a method, by name, on a target script. Scenes build these from
/// "@Path:Component.Method" with the (target, methodName) constructor. The method may be public
/// or not. Arguments may follow the name in brackets, separated by commas, as the scene files
/// write them: "Method(@PATH)" passes the object at PATH (or its Transform, or its component of
/// the parameter's type), any other text is converted to the parameter's type. A parameter with
/// no argument is filled from the widget that raised the event: a GameObject parameter gets that
/// widget's GameObject (or UICamera.hoveredObject when no widget is known), a component
/// parameter its component of that type, anything else its default value.
/// </summary>
public class EventDelegate
{
    public delegate void Callback();

    private MonoBehaviour mTarget;
    private string mMethodName;
    private Callback mCallback;
    // Arguments written after the name: the text of each, and the object each "@PATH" names.
    private string[] mArguments = new string[0];
    private Object[] mArgumentObjects = new Object[0];

    public EventDelegate() { }

    public EventDelegate(Callback call)
    {
        mCallback = call;
    }

    public EventDelegate(MonoBehaviour target, string methodName)
    {
        mTarget = target;
        this.methodName = methodName;
    }

    public MonoBehaviour target
    {
        get { return mTarget; }
        set { mTarget = value; mCallback = null; }
    }

    /// <summary>The method's name; setting "Name(arguments)" also sets the arguments.</summary>
    public string methodName
    {
        get { return mMethodName; }
        set
        {
            mCallback = null;
            mMethodName = value;
            mArguments = new string[0];
            mArgumentObjects = new Object[0];
            int open = value == null ? -1 : value.IndexOf('(');
            if (open < 0)
            {
                return;
            }
            int close = value.LastIndexOf(')');
            string inside = close > open ? value.Substring(open + 1, close - open - 1) : value.Substring(open + 1);
            mMethodName = value.Substring(0, open).Trim();
            if (inside.Trim().Length == 0)
            {
                return;
            }
            mArguments = inside.Split(',');
            mArgumentObjects = new Object[mArguments.Length];
            for (int i = 0; i < mArguments.Length; i++)
            {
                mArguments[i] = mArguments[i].Trim();
                if (mArguments[i].StartsWith("@"))
                {
                    mArgumentObjects[i] = FindByPath(mArguments[i].Substring(1).Trim());
                }
            }
        }
    }

    /// <summary>False once the target is destroyed or when there is nothing to call.</summary>
    public bool isValid
    {
        get { return mCallback != null || (mTarget != null && !string.IsNullOrEmpty(mMethodName)); }
    }

    /// <summary>Runs the call with no sending widget.</summary>
    public bool Execute()
    {
        return Execute((GameObject)null);
    }

    /// <summary>Runs the call; sender is the GameObject of the widget that raised the event.</summary>
    public bool Execute(GameObject sender)
    {
        if (mCallback != null)
        {
            mCallback();
            return true;
        }
        if (mTarget == null || string.IsNullOrEmpty(mMethodName))
        {
            return false;
        }

        MethodInfo method = FindMethod(mTarget.GetType(), mMethodName, mArguments.Length);
        if (method == null)
        {
            throw new System.MissingMethodException(string.Format(
                "EventDelegate: {0} on '{1}' has no method '{2}'", mTarget.GetType().Name, mTarget.name, mMethodName));
        }

        ParameterInfo[] parameters = method.GetParameters();
        object[] args = new object[parameters.Length];
        GameObject source = sender != null ? sender : UICamera.hoveredObject;
        for (int i = 0; i < parameters.Length; i++)
        {
            System.Type type = parameters[i].ParameterType;
            if (i < mArguments.Length)
            {
                args[i] = Argument(i, type);
            }
            else if (type == typeof(GameObject))
            {
                args[i] = source;
            }
            else if (typeof(Component).IsAssignableFrom(type))
            {
                args[i] = source != null ? (object)source.GetComponent(type) : null;
            }
            else if (parameters[i].HasDefaultValue)
            {
                args[i] = parameters[i].DefaultValue;
            }
            else
            {
                args[i] = type.IsValueType ? System.Activator.CreateInstance(type) : null;
            }
        }

        try
        {
            method.Invoke(mTarget, args);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
        }
        return true;
    }

    public override string ToString()
    {
        string call = mArguments.Length > 0 ? mMethodName + "(" + string.Join(", ", mArguments) + ")" : mMethodName;
        if (mCallback != null)
        {
            return "[delegate]";
        }
        return mTarget != null ? mTarget.GetType().Name + "." + call : "[no target]." + call;
    }

    /// <summary>The written argument i as a value of the parameter's type.</summary>
    private object Argument(int i, System.Type type)
    {
        string text = mArguments[i];
        if (!text.StartsWith("@"))
        {
            if (text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\""))
            {
                text = text.Substring(1, text.Length - 2);
            }
            object converted;
            if (PropertyReference.TryConvert(text, type, out converted))
            {
                return converted;
            }
            throw new System.FormatException(string.Format("EventDelegate {0}: cannot pass '{1}' as {2}", this, text, type.Name));
        }

        Object named = mArgumentObjects[i];
        if (named == null)
        {
            named = mArgumentObjects[i] = FindByPath(text.Substring(1).Trim());
        }
        GameObject go = named as GameObject;
        if (go == null && named is Component)
        {
            go = ((Component)named).gameObject;
        }
        if (go == null || type == typeof(GameObject) || type == typeof(Object) || type == typeof(object))
        {
            return go;
        }
        if (type == typeof(Transform))
        {
            return go.transform;
        }
        if (typeof(Component).IsAssignableFrom(type))
        {
            return go.GetComponent(type);
        }
        throw new System.FormatException(string.Format("EventDelegate {0}: an object cannot be passed as {1}", this, type.Name));
    }

    /// <summary>The object at an "A/B" path: an active one first, else an inactive one.</summary>
    private static GameObject FindByPath(string path)
    {
        GameObject found = GameObject.Find(path);
        if (found != null)
        {
            return found;
        }
        string[] parts = path.Trim('/').Split('/');
        foreach (Transform t in Resources.FindObjectsOfTypeAll<Transform>())
        {
            Transform walk = t;
            int i = parts.Length - 1;
            while (i >= 0 && walk != null && walk.name == parts[i])
            {
                walk = walk.parent;
                i--;
            }
            if (i < 0 && (!path.StartsWith("/") || walk == null))
            {
                return t.gameObject;
            }
        }
        return null;
    }

    /// <summary>Runs every delegate of the list, in order.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        Execute(list, (GameObject)null);
    }

    /// <summary>Runs every delegate of the list, in order, naming the widget that raised the event.</summary>
    public static void Execute(List<EventDelegate> list, GameObject sender)
    {
        if (list == null)
        {
            return;
        }
        // A handler may change the list, so run over a copy.
        foreach (EventDelegate del in list.ToArray())
        {
            if (del != null)
            {
                del.Execute(sender);
            }
        }
    }

    /// <summary>
    /// The method by name on the type or its bases, public or not: the one taking as many
    /// parameters as arguments are given, else the one with the fewest.
    /// </summary>
    private static MethodInfo FindMethod(System.Type type, string name, int argumentCount)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (System.Type t = type; t != null; t = t.BaseType)
        {
            MethodInfo best = null;
            foreach (MethodInfo m in t.GetMethods(flags))
            {
                if (m.Name != name || m.IsGenericMethodDefinition)
                {
                    continue;
                }
                int count = m.GetParameters().Length;
                if (best == null || count == argumentCount
                    || (best.GetParameters().Length != argumentCount && count < best.GetParameters().Length))
                {
                    best = m;
                    if (count == argumentCount)
                    {
                        break;
                    }
                }
            }
            if (best != null)
            {
                return best;
            }
        }
        return null;
    }
}

// ---------------------------------------------------------------------------------------------
// Property references and bindings
// ---------------------------------------------------------------------------------------------

/// <summary>
/// A field or property, by name, of a component (public or not), read and written by reflection.
/// Values are converted to the member's type: the same type as is, anything to a string by
/// ToString, a string to a number, bool or enum by parsing, numbers between number types.
/// </summary>
public class PropertyReference
{
    private Component mTarget;
    private string mName;
    private MemberInfo mMember;
    private System.Type mCachedType;

    public PropertyReference() { }

    public PropertyReference(Component target, string fieldName)
    {
        mTarget = target;
        mName = fieldName;
    }

    public Component target
    {
        get { return mTarget; }
        set { mTarget = value; mMember = null; }
    }

    public string name
    {
        get { return mName; }
        set { mName = value; mMember = null; }
    }

    public bool isValid
    {
        get { return mTarget != null && !string.IsNullOrEmpty(mName); }
    }

    public System.Type GetPropertyType()
    {
        MemberInfo member = isValid ? Resolve() : null;
        if (member is FieldInfo)
        {
            return ((FieldInfo)member).FieldType;
        }
        if (member is PropertyInfo)
        {
            return ((PropertyInfo)member).PropertyType;
        }
        return typeof(void);
    }

    public object Get()
    {
        if (!isValid)
        {
            return null;
        }
        MemberInfo member = Resolve();
        if (member is FieldInfo)
        {
            return ((FieldInfo)member).GetValue(mTarget);
        }
        PropertyInfo property = member as PropertyInfo;
        if (property != null && property.CanRead)
        {
            return Unwrap(() => property.GetValue(mTarget, null));
        }
        return null;
    }

    /// <summary>Writes the value, converted to the member's type; false when it cannot.</summary>
    public bool Set(object value)
    {
        if (!isValid)
        {
            return false;
        }
        MemberInfo member = Resolve();
        if (member == null)
        {
            return false;
        }
        object converted;
        if (!TryConvert(value, GetPropertyType(), out converted))
        {
            return false;
        }
        if (member is FieldInfo)
        {
            ((FieldInfo)member).SetValue(mTarget, converted);
            return true;
        }
        PropertyInfo property = (PropertyInfo)member;
        if (!property.CanWrite)
        {
            return false;
        }
        Unwrap(() => { property.SetValue(mTarget, converted, null); return null; });
        return true;
    }

    public override string ToString()
    {
        return mTarget != null ? string.Format("{0}.{1}", mTarget.GetType().Name, mName) : "[none]." + mName;
    }

    private MemberInfo Resolve()
    {
        System.Type type = mTarget.GetType();
        if (mMember != null && mCachedType == type)
        {
            return mMember;
        }
        mMember = null;
        mCachedType = type;
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (System.Type t = type; t != null && mMember == null; t = t.BaseType)
        {
            PropertyInfo property = t.GetProperty(mName, flags);
            if (property != null && property.GetIndexParameters().Length == 0)
            {
                mMember = property;
                break;
            }
            FieldInfo field = t.GetField(mName, flags);
            if (field != null)
            {
                mMember = field;
            }
        }
        return mMember;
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

    internal static bool TryConvert(object value, System.Type type, out object result)
    {
        result = null;
        if (value == null)
        {
            if (type.IsValueType)
            {
                return false;
            }
            return true;
        }
        if (type.IsInstanceOfType(value))
        {
            result = value;
            return true;
        }
        if (type == typeof(string))
        {
            result = System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            return true;
        }
        try
        {
            string text = value as string;
            if (type.IsEnum)
            {
                result = text != null ? System.Enum.Parse(type, text.Trim(), true) : System.Enum.ToObject(type, value);
                return true;
            }
            if (type == typeof(bool) && text != null)
            {
                result = bool.Parse(text.Trim());
                return true;
            }
            if (value is System.IConvertible && typeof(System.IConvertible).IsAssignableFrom(type))
            {
                result = System.Convert.ChangeType(text != null ? text.Trim() : value, type, System.Globalization.CultureInfo.InvariantCulture);
                return true;
            }
        }
        catch (System.FormatException) { }
        catch (System.InvalidCastException) { }
        catch (System.OverflowException) { }
        catch (System.ArgumentException) { }
        return false;
    }
}

/// <summary>
/// Ties two members together, as scenes tie a control's value to a script property (a toggle's
/// value to PartyBuilder.IsMale, an input's value to PartyBuilder.CharacterName, a label's text
/// to PartyBuilder.Strength). The default, BiDirectional, keeps target = source on every Update
/// and, when the target changed instead (a toggle set by a click), writes it back to the source.
/// On the first sync the source wins, unless it is null and the target is not. A control that
/// changes (UIToggle, UIInput, UIPopupList) also syncs the active bindings that name it at once.
/// </summary>
public class PropertyBinding : MonoBehaviour
{
    public enum Direction
    {
        SourceUpdatesTarget,
        TargetUpdatesSource,
        BiDirectional,
    }

    public PropertyReference source;
    public PropertyReference target;
    public Direction direction = Direction.BiDirectional;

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

    /// <summary>Brings the two ends in line, following the direction.</summary>
    public void UpdateTarget()
    {
        if (source == null || target == null || !source.isValid || !target.isValid)
        {
            return;
        }

        switch (direction)
        {
            case Direction.SourceUpdatesTarget:
                target.Set(source.Get());
                break;
            case Direction.TargetUpdatesSource:
                source.Set(target.Get());
                break;
            default:
                object sourceValue = source.Get();
                object targetValue = target.Get();
                if (!mSynced)
                {
                    if (sourceValue == null && targetValue != null)
                    {
                        source.Set(targetValue);
                    }
                    else
                    {
                        target.Set(sourceValue);
                    }
                }
                else if (!Equals(sourceValue, mLastSource))
                {
                    target.Set(sourceValue);
                }
                else if (!Equals(targetValue, mLastTarget))
                {
                    source.Set(targetValue);
                }
                break;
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
            if ((binding.target != null && binding.target.target == control)
                || (binding.source != null && binding.source.target == control))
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
    [SerializeField] private Color mColor = Color.white;

    public Color color
    {
        get { return mColor; }
        set { mColor = value; }
    }
}

/// <summary>A sprite: only the name of the atlas sprite it shows.</summary>
public class UISprite : UIWidget
{
    [SerializeField] private string mSpriteName = "";

    public string spriteName
    {
        get { return mSpriteName; }
        set { mSpriteName = value; }
    }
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
/// A button. OnClick (what a click sends) runs the onClick delegates when the button is enabled.
/// The sprite names are kept; the UISprite on the same object shows normalSprite while enabled and
/// disabledSprite (if set) while disabled.
/// </summary>
public class UIButton : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();

    [SerializeField] private bool mIsEnabled = true;
    [SerializeField] private string mNormalSprite;
    [SerializeField] private string mHoverSprite;
    [SerializeField] private string mPressedSprite;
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
        get
        {
            if (mNormalSprite == null)
            {
                UISprite sprite = GetComponent<UISprite>();
                if (sprite != null)
                {
                    return sprite.spriteName;
                }
            }
            return mNormalSprite;
        }
        set
        {
            mNormalSprite = value;
            ShowSprite();
        }
    }

    public string hoverSprite
    {
        get { return mHoverSprite; }
        set { mHoverSprite = value; }
    }

    public string pressedSprite
    {
        get { return mPressedSprite; }
        set { mPressedSprite = value; }
    }

    public string disabledSprite
    {
        get { return mDisabledSprite; }
        set
        {
            mDisabledSprite = value;
            ShowSprite();
        }
    }

    /// <summary>A click: runs onClick if the button is enabled. Returns whether it ran.</summary>
    public bool OnClick()
    {
        if (!isEnabled)
        {
            return false;
        }
        EventDelegate.Execute(onClick, gameObject);
        return true;
    }

    private void ShowSprite()
    {
        UISprite sprite = GetComponent<UISprite>();
        if (sprite == null)
        {
            return;
        }
        if (mNormalSprite == null)
        {
            // The sprite shows the normal look until the button first changes it.
            mNormalSprite = sprite.spriteName;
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
/// toggles of the same group off; in a group a toggle cannot be set off directly unless
/// optionCanBeNone. Every change runs onChange, once the toggle has started (values set while a
/// scene loads are taken silently). OnClick (what a click sends) flips the value when enabled.
/// </summary>
public class UIToggle : MonoBehaviour
{
    // Every toggle made so far, for the groups (destroyed ones are dropped as they are met).
    private static readonly List<UIToggle> mList = new List<UIToggle>();

    public int group;
    public bool optionCanBeNone;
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
            if (group == 0 || value || optionCanBeNone)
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

    /// <summary>A click: flips the value when the toggle is enabled. Returns whether it did.</summary>
    public bool OnClick()
    {
        if (!enabled)
        {
            return false;
        }
        value = !value;
        return true;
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
            EventDelegate.Execute(onChange, gameObject);
        }
    }
}

/// <summary>
/// A text field. Setting value (typing) runs onChange when the text changes, once the input has
/// started, and shows the text on the optional label. Submit (Enter) runs onSubmit.
/// </summary>
public class UIInput : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    /// <summary>The label that shows the text, if any.</summary>
    public UILabel label;

    [SerializeField] private string mValue = "";
    private bool mSelected;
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
            if (label != null)
            {
                label.text = value;
            }
            if (mStarted)
            {
                PropertyBinding.ControlChanged(this);
                EventDelegate.Execute(onChange, gameObject);
            }
        }
    }

    public bool isSelected
    {
        get { return mSelected; }
        set { mSelected = value; }
    }

    /// <summary>Enter pressed in the field: runs onSubmit.</summary>
    public void Submit()
    {
        EventDelegate.Execute(onSubmit, gameObject);
    }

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
                PropertyBinding.ControlChanged(this);
                EventDelegate.Execute(onChange, gameObject);
            }
        }
    }

    private void Start()
    {
        mStarted = true;
    }
}

/// <summary>
/// Lays out the active children in rows (Horizontal) or columns (Vertical) of maxPerLine cells
/// (0 = one line), cellWidth by cellHeight apart, going right and down from the grid's origin.
/// </summary>
public class UIGrid : MonoBehaviour
{
    public enum Arrangement
    {
        Horizontal,
        Vertical,
    }

    public enum Sorting
    {
        None,
        Alphabetic,
        Horizontal,
        Vertical,
    }

    public Arrangement arrangement = Arrangement.Horizontal;
    public Sorting sorting = Sorting.None;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool hideInactive = true;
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

    /// <summary>The children that take cells, in layout order.</summary>
    public List<Transform> GetChildList()
    {
        List<Transform> children = new List<Transform>();
        foreach (Transform child in transform)
        {
            if (child != null && (!hideInactive || child.gameObject.activeSelf))
            {
                children.Add(child);
            }
        }
        switch (sorting)
        {
            case Sorting.Alphabetic:
                SortStable(children, (a, b) => string.CompareOrdinal(a.name, b.name));
                break;
            case Sorting.Horizontal:
                SortStable(children, (a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
                break;
            case Sorting.Vertical:
                SortStable(children, (a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
                break;
        }
        return children;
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

    private void Place(List<Transform> children)
    {
        int x = 0;
        int y = 0;
        foreach (Transform child in children)
        {
            Vector3 position = child.localPosition;
            if (arrangement == Arrangement.Horizontal)
            {
                child.localPosition = new Vector3(cellWidth * x, -cellHeight * y, position.z);
            }
            else
            {
                child.localPosition = new Vector3(cellWidth * y, -cellHeight * x, position.z);
            }
            if (++x >= maxPerLine && maxPerLine > 0)
            {
                x = 0;
                ++y;
            }
        }
    }

    private static void SortStable(List<Transform> children, System.Comparison<Transform> comparison)
    {
        List<Transform> copy = new List<Transform>(children);
        children.Clear();
        foreach (Transform t in System.Linq.Enumerable.OrderBy(copy, c => c, Comparer<Transform>.Create(comparison)))
        {
            children.Add(t);
        }
    }
}

/// <summary>A scrolled panel: ResetPosition scrolls back to where it began.</summary>
public class UIScrollView : MonoBehaviour
{
    public delegate void OnDragNotification();

    /// <summary>Called when a drag of the view has come to rest.</summary>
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
    /// <summary>The object last centred on.</summary>
    public GameObject centeredObject { get; private set; }

    public void CenterOn(Transform target)
    {
        if (target == null)
        {
            return;
        }
        centeredObject = target.gameObject;

        UIScrollView view = null;
        for (Transform t = transform; t != null && view == null; t = t.parent)
        {
            view = t.GetComponent<UIScrollView>();
        }
        if (view == null)
        {
            return;
        }
        Vector3 offset = view.GetOriginWorld() - target.position;
        offset.z = 0f;
        view.transform.position = view.transform.position + offset;
    }
}

/// <summary>
/// The feedback log: Add keeps each line (up to paragraphHistory) and prints it without colour
/// tags through Engine.Output.
/// </summary>
public class UITextList : MonoBehaviour
{
    public int paragraphHistory = 100;

    private readonly List<string> mParagraphs = new List<string>();

    /// <summary>The lines kept, oldest first, with their colour tags.</summary>
    public List<string> paragraphs
    {
        get { return mParagraphs; }
    }

    public void Add(string text)
    {
        mParagraphs.Add(text ?? "");
        while (paragraphHistory > 0 && mParagraphs.Count > paragraphHistory)
        {
            mParagraphs.RemoveAt(0);
        }
        NGUIText.Print(NGUIText.StripSymbols(text ?? ""));
    }

    public void Clear()
    {
        mParagraphs.Clear();
    }
}

/// <summary>The tooltip: Show prints "Tooltip: TEXT" (colour tags removed) through Engine.Output; empty text hides it.</summary>
public class UITooltip : MonoBehaviour
{
    /// <summary>Whether a tooltip is up.</summary>
    public static bool isVisible { get; private set; }

    /// <summary>The text of the tooltip that is up, with its colour tags (stand-in's own).</summary>
    public static string shownText { get; private set; }

    public static void Show(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            Hide();
            return;
        }
        isVisible = true;
        shownText = text;
        NGUIText.Print("Tooltip: " + NGUIText.StripSymbols(text));
    }

    public static void Hide()
    {
        isVisible = false;
        shownText = null;
    }
}

/// <summary>The interface's event camera; the host sets hoveredObject to the widget under the pointer.</summary>
public class UICamera : MonoBehaviour
{
    public static GameObject hoveredObject;
}

/// <summary>
/// Runs delegate lists for pointer events the host sends to its object (NGUI's event messages):
/// OnHover(bool), OnPress(bool), OnClick, OnDoubleClick, OnDragOver, OnDragOut.
/// </summary>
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

    public void OnHover(bool isOver)
    {
        Run(isOver ? onHoverOver : onHoverOut);
    }

    public void OnPress(bool pressed)
    {
        Run(pressed ? onPress : onRelease);
    }

    public void OnClick()
    {
        Run(onClick);
    }

    public void OnDoubleClick()
    {
        Run(onDoubleClick);
    }

    public void OnDragOver()
    {
        Run(onDragOver);
    }

    public void OnDragOut()
    {
        Run(onDragOut);
    }

    private void Run(List<EventDelegate> list)
    {
        if (enabled)
        {
            EventDelegate.Execute(list, gameObject);
        }
    }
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

    /// <summary>Begins again from the start; with no duration the end is applied at once.</summary>
    protected void Restart()
    {
        mElapsed = 0f;
        if (duration <= 0f)
        {
            OnUpdate(1f);
            enabled = false;
        }
        else
        {
            OnUpdate(0f);
            enabled = true;
        }
    }

    protected void Update()
    {
        mElapsed += Time.deltaTime;
        float factor = duration <= 0f ? 1f : System.Math.Min(1f, mElapsed / duration);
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

    public Color value
    {
        get
        {
            UIWidget widget = GetComponent<UIWidget>();
            return widget != null ? widget.color : to;
        }
        set
        {
            UIWidget widget = GetComponent<UIWidget>();
            if (widget != null)
            {
                widget.color = value;
            }
        }
    }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor tween = go.GetComponent<TweenColor>();
        if (tween == null)
        {
            tween = go.AddComponent<TweenColor>();
        }
        tween.from = tween.value;
        tween.to = color;
        tween.duration = duration;
        tween.Restart();
        return tween;
    }

    protected override void OnUpdate(float factor)
    {
        value = new Color(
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

    private float mValue = 60f;

    public float value
    {
        get
        {
            Camera camera = GetComponent<Camera>();
            return camera != null ? camera.fieldOfView : mValue;
        }
        set
        {
            mValue = value;
            Camera camera = GetComponent<Camera>();
            if (camera != null)
            {
                camera.fieldOfView = value;
            }
        }
    }

    public static TweenFOV Begin(GameObject go, float duration, float to)
    {
        TweenFOV tween = go.GetComponent<TweenFOV>();
        if (tween == null)
        {
            tween = go.AddComponent<TweenFOV>();
        }
        tween.from = tween.value;
        tween.to = to;
        tween.duration = duration;
        tween.Restart();
        return tween;
    }

    protected override void OnUpdate(float factor)
    {
        value = from + (to - from) * factor;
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
        GameObject go = Object.Instantiate(prefab) as GameObject;
        if (go != null && parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localEulerAngles = Vector3.zero;
            go.layer = parent.layer;
        }
        return go;
    }

    /// <summary>
    /// The camera that draws the layer: one with a UICamera whose culling mask takes the layer,
    /// else one on an object of that layer, else null.
    /// </summary>
    public static Camera FindCameraForLayer(int layer)
    {
        Camera[] cameras = Object.FindObjectsOfType(typeof(Camera)) as Camera[];
        if (cameras == null)
        {
            return null;
        }
        int mask = 1 << layer;
        foreach (Camera camera in cameras)
        {
            if (camera != null && (camera.cullingMask & mask) != 0 && camera.GetComponent<UICamera>() != null)
            {
                return camera;
            }
        }
        foreach (Camera camera in cameras)
        {
            if (camera != null && camera.gameObject.layer == layer)
            {
                return camera;
            }
        }
        return null;
    }
}

public static class NGUIText
{
    private static readonly Regex Symbols = new Regex(
        @"\[(?:[0-9a-fA-F]{6}(?:[0-9a-fA-F]{2})?|-|/?[bius]|/?sub|/?sup|/?c|url=[^\]]*|/url)\]",
        RegexOptions.Compiled);

    /// <summary>The text without NGUI's markup: [RRGGBB], [RRGGBBAA], [-], [b], [i], [u], [s], [sub], [sup], [c], [url=…] and their closings.</summary>
    public static string StripSymbols(string text)
    {
        return text == null ? null : Symbols.Replace(text, "");
    }

    internal static void Print(string line)
    {
        System.Action<string> output = Engine.Output;
        if (output != null)
        {
            output(line);
        }
    }
}
