// Stand-in for the iTween animation plug-in: moves, rotates, punches, shakes and camera fades over simulated time, with onstart/oncomplete callbacks by name.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each tween is an iTween component on the object it moves. After "delay" seconds it calls
/// "onstart" (SendMessage to "onstarttarget"), changes the transform over "time" seconds (default
/// 1; 0 applies the end at once, within the call), sets the exact end value, calls "oncomplete" on
/// "oncompletetarget" and removes itself. A new tween of the same kind on an object stops the one
/// running there. Moves and rotations to x/y/z change only the axes given, in world space; MoveBy
/// and PunchPosition go along the object's own axes; RotateBy amounts are whole turns, as in
/// iTween; punches and shakes come back to where they began.
/// </summary>
public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        linear,
        easeInOutQuad,
        easeOutSine,
    }

    private enum Kind
    {
        MoveTo,
        MoveBy,
        RotateTo,
        RotateBy,
        PunchPosition,
        ShakePosition,
        CameraFade,
    }

    private const string CameraFadeName = "iTween Camera Fade";

    private static readonly List<iTween> mRunning = new List<iTween>();
    private static float mCameraFadeAlpha;

    private Kind mKind;
    private Hashtable mArgs;
    private string mName;
    private float mTime;
    private float mDelay;
    private EaseType mEase;

    private float mElapsed;
    private bool mBegun;
    private bool mDone;

    private Vector3 mFrom;
    private Vector3 mTo;
    private Vector3 mApplied;
    private float mLastFactor;
    private int mShakeStep;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable(args.Length / 2);
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.MoveTo);
    }

    public static void MoveBy(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.MoveBy);
    }

    public static void RotateTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.RotateTo);
    }

    public static void RotateBy(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.RotateBy);
    }

    public static void PunchPosition(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.PunchPosition);
    }

    public static void ShakePosition(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.ShakePosition);
    }

    /// <summary>Puts up the camera fade's cover (clear); the fades below make it if needed.</summary>
    public static void CameraFadeAdd()
    {
        CameraFadeObject();
    }

    /// <summary>Fades the cover to "amount" (0 clear .. 1 black).</summary>
    public static void CameraFadeTo(Hashtable args)
    {
        Launch(CameraFadeObject(), args, Kind.CameraFade);
    }

    /// <summary>Sets the cover to "amount" at once and fades it to clear.</summary>
    public static void CameraFadeFrom(Hashtable args)
    {
        mCameraFadeAlpha = GetFloat(args, "amount", 1f);
        Hashtable toClear = new Hashtable(args);
        toClear["amount"] = 0f;
        Launch(CameraFadeObject(), toClear, Kind.CameraFade);
    }

    /// <summary>Stops the tweens on the object.</summary>
    public static void Stop(GameObject target)
    {
        Stop(target, false);
    }

    /// <summary>Stops the tweens on the object and, with includechildren, on all below it.</summary>
    public static void Stop(GameObject target, bool includechildren)
    {
        foreach (iTween tween in Running())
        {
            if (tween.gameObject == target)
            {
                tween.Dispose();
            }
        }
        if (includechildren)
        {
            foreach (Transform child in target.transform)
            {
                Stop(child.gameObject, true);
            }
        }
    }

    /// <summary>Stops the tweens on the object that were given this "name".</summary>
    public static void StopByName(GameObject target, string name)
    {
        foreach (iTween tween in Running())
        {
            if (tween.gameObject == target && tween.mName == name)
            {
                tween.Dispose();
            }
        }
    }

    // -----------------------------------------------------------------------------------------

    private static void Launch(GameObject target, Hashtable args, Kind kind)
    {
        if (target == null)
        {
            return;
        }

        foreach (iTween other in Running())
        {
            if (other.gameObject == target && other.mKind == kind)
            {
                other.Dispose();
            }
        }

        iTween tween = target.AddComponent<iTween>();
        tween.mKind = kind;
        tween.mArgs = args;
        tween.mName = args["name"] as string;
        tween.mTime = GetFloat(args, "time", 1f);
        tween.mDelay = GetFloat(args, "delay", 0f);
        tween.mEase = args["easetype"] is EaseType ease ? ease : EaseType.linear;
        mRunning.Add(tween);

        if (tween.mDelay <= 0f)
        {
            tween.Begin();
            if (!tween.mDone && tween.mTime <= 0f)
            {
                tween.Complete();
            }
        }
    }

    private void Update()
    {
        if (mDone)
        {
            return;
        }
        mElapsed += Time.deltaTime;
        if (!mBegun)
        {
            if (mElapsed < mDelay)
            {
                return;
            }
            mElapsed -= mDelay;
            Begin();
            if (mDone)
            {
                return;
            }
        }
        if (mTime <= 0f || mElapsed >= mTime)
        {
            Complete();
        }
        else
        {
            Apply(mElapsed / mTime);
        }
    }

    /// <summary>Takes the start values and calls onstart.</summary>
    private void Begin()
    {
        mBegun = true;
        mElapsed = 0f;
        mLastFactor = 0f;
        mApplied = Vector3.zero;
        Transform t = transform;

        switch (mKind)
        {
            case Kind.MoveTo:
                mFrom = t.position;
                mTo = Target(mFrom);
                break;
            case Kind.RotateTo:
                mFrom = t.eulerAngles;
                mTo = Target(mFrom);
                break;
            case Kind.MoveBy:
            case Kind.PunchPosition:
                mTo = OwnAxes(t, Amount());
                break;
            case Kind.RotateBy:
                mTo = Amount() * 360f;
                break;
            case Kind.ShakePosition:
                mTo = Amount();
                break;
            case Kind.CameraFade:
                mFrom = new Vector3(mCameraFadeAlpha, 0f, 0f);
                mTo = new Vector3(GetFloat(mArgs, "amount", 1f), 0f, 0f);
                break;
        }

        Callback("onstart");
    }

    /// <summary>Sets the exact end, calls oncomplete and removes the tween.</summary>
    private void Complete()
    {
        Apply(1f);
        if (mKind == Kind.MoveTo)
        {
            transform.position = mTo;
        }
        else if (mKind == Kind.RotateTo)
        {
            transform.eulerAngles = mTo;
        }

        mDone = true;
        mRunning.Remove(this);
        Callback("oncomplete");
        Destroy(this);
    }

    /// <summary>Stops without callbacks.</summary>
    private void Dispose()
    {
        if (mDone)
        {
            return;
        }
        mDone = true;
        mRunning.Remove(this);
        Destroy(this);
    }

    private void Apply(float linear)
    {
        float factor = Ease(linear < 0f ? 0f : (linear > 1f ? 1f : linear));
        Transform t = transform;

        switch (mKind)
        {
            case Kind.MoveTo:
                t.position = Vector3.Lerp(mFrom, mTo, factor);
                break;

            case Kind.RotateTo:
                t.eulerAngles = new Vector3(
                    mFrom.x + DeltaAngle(mFrom.x, mTo.x) * factor,
                    mFrom.y + DeltaAngle(mFrom.y, mTo.y) * factor,
                    mFrom.z + DeltaAngle(mFrom.z, mTo.z) * factor);
                break;

            case Kind.MoveBy:
                t.position = t.position + mTo * (factor - mLastFactor);
                break;

            case Kind.RotateBy:
                t.Rotate(mTo * (factor - mLastFactor));
                break;

            case Kind.PunchPosition:
                // Out toward the amount and back, twice, dying away; 0 at both ends.
                float punch = linear >= 1f ? 0f : System.MathF.Sin(linear * System.MathF.PI * 3f) * (1f - linear);
                Vector3 punchOffset = mTo * punch;
                t.position = t.position + (punchOffset - mApplied);
                mApplied = punchOffset;
                break;

            case Kind.ShakePosition:
                Vector3 shakeOffset = Vector3.zero;
                if (linear < 1f)
                {
                    // A fixed pattern, so runs repeat and the game's random numbers are left alone.
                    mShakeStep++;
                    float fade = 1f - linear;
                    shakeOffset = new Vector3(
                        mTo.x * fade * ((mShakeStep % 2 == 0) ? 1f : -1f),
                        mTo.y * fade * ((mShakeStep % 3 == 0) ? 1f : -1f),
                        mTo.z * fade * ((mShakeStep % 5 < 2) ? 1f : -1f));
                }
                t.position = t.position + (shakeOffset - mApplied);
                mApplied = shakeOffset;
                break;

            case Kind.CameraFade:
                mCameraFadeAlpha = mFrom.x + (mTo.x - mFrom.x) * factor;
                break;
        }
        mLastFactor = factor;
    }

    private float Ease(float value)
    {
        switch (mEase)
        {
            case EaseType.easeInOutQuad:
                return value < 0.5f ? 2f * value * value : 1f - 2f * (1f - value) * (1f - value);
            case EaseType.easeOutSine:
                return System.MathF.Sin(value * System.MathF.PI * 0.5f);
            default:
                return value;
        }
    }

    /// <summary>The start with the axes given as x, y, z replaced.</summary>
    private Vector3 Target(Vector3 start)
    {
        return new Vector3(GetFloat(mArgs, "x", start.x), GetFloat(mArgs, "y", start.y), GetFloat(mArgs, "z", start.z));
    }

    /// <summary>"amount" as a vector, or the x, y, z keys.</summary>
    private Vector3 Amount()
    {
        Vector3 amount = mArgs["amount"] is Vector3 vector ? vector : Vector3.zero;
        return new Vector3(GetFloat(mArgs, "x", amount.x), GetFloat(mArgs, "y", amount.y), GetFloat(mArgs, "z", amount.z));
    }

    /// <summary>A vector along the object's own right, up and forward axes, in world space.</summary>
    private static Vector3 OwnAxes(Transform t, Vector3 v)
    {
        return t.right * v.x + t.up * v.y + t.forward * v.z;
    }

    private void Callback(string key)
    {
        if (mArgs[key] is string method)
        {
            ((GameObject)mArgs[key + "target"]).SendMessage(method, SendMessageOptions.DontRequireReceiver);
        }
    }

    private static float DeltaAngle(float from, float to)
    {
        float delta = (to - from) % 360f;
        if (delta > 180f)
        {
            delta -= 360f;
        }
        else if (delta < -180f)
        {
            delta += 360f;
        }
        return delta;
    }

    private static List<iTween> Running()
    {
        mRunning.RemoveAll(tween => tween == null);
        return new List<iTween>(mRunning);
    }

    private static GameObject CameraFadeObject()
    {
        GameObject cover = GameObject.Find(CameraFadeName);
        if (cover == null)
        {
            cover = new GameObject(CameraFadeName);
            mCameraFadeAlpha = 0f;
        }
        return cover;
    }

    private static float GetFloat(Hashtable args, string key, float fallback)
    {
        return args[key] == null ? fallback : System.Convert.ToSingle(args[key], System.Globalization.CultureInfo.InvariantCulture);
    }
}
