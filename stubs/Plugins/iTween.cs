// Stand-in for the iTween plugin: RotateTo / MoveTo / MoveFrom, run frame by frame by an iTween component on the target.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        linear,
        easeOutCirc,
        easeOutQuint
    }

    private enum Kind
    {
        RotateTo,
        MoveTo,
        MoveFrom
    }

    private Kind kind;
    private Hashtable args;
    private float time;
    private float delay;
    private EaseType easeType;
    private float elapsed;
    private bool running;
    private Vector3 fromPosition;
    private Vector3 toPosition;
    private Quaternion fromRotation;
    private Quaternion toRotation;

    /// <summary>Key/value pairs into a table; keys are case-insensitive as in iTween.</summary>
    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable(StringComparer.OrdinalIgnoreCase);
        // An odd number of arguments silently drops the last key here, whereas iTween's own Hash
        // logs an error and returns null.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    public static void RotateTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.RotateTo, args);
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.MoveTo, args);
    }

    public static void MoveFrom(GameObject target, Hashtable args)
    {
        Launch(target, Kind.MoveFrom, args);
    }

    private static void Launch(GameObject target, Kind kind, Hashtable args)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.args = args;
        tween.time = Number(args, "time", 1f);
        tween.delay = Number(args, "delay", 0f);
        // The value is cast straight to EaseType, so a string such as "easeOutCirc" throws here,
        // whereas iTween also accepts the ease type's name as a string.
        tween.easeType = args.ContainsKey("easeType") ? (EaseType)args["easeType"] : EaseType.linear;
    }

    private static float Number(Hashtable args, string key, float fallback)
    {
        return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : fallback;
    }

    private void Update()
    {
        elapsed += Time.deltaTime;
        if (elapsed < delay)
        {
            return;
        }
        if (!running)
        {
            Begin();
        }
        float t = time > 0f ? Math.Min((elapsed - delay) / time, 1f) : 1f;
        Apply(t >= 1f ? 1f : Ease(t));
        if (t >= 1f)
        {
            Finish();
        }
    }

    // Targets are read when the tween starts (after its delay); missing keys keep the current value.
    private void Begin()
    {
        running = true;
        if (kind == Kind.RotateTo)
        {
            Vector3 euler = transform.eulerAngles;
            fromRotation = transform.rotation;
            toRotation = Quaternion.Euler(Number(args, "x", euler.x), Number(args, "y", euler.y), Number(args, "z", euler.z));
            return;
        }
        Vector3 here = transform.position;
        Vector3 given = new Vector3(Number(args, "x", here.x), Number(args, "y", here.y), Number(args, "z", here.z));
        fromPosition = kind == Kind.MoveTo ? here : given;
        toPosition = kind == Kind.MoveTo ? given : here;
        // MoveFrom moves the object to its start point only once any delay is over, whereas
        // iTween's MoveFrom does so as soon as it is called.
        transform.position = fromPosition;
    }

    private void Apply(float t)
    {
        if (kind == Kind.RotateTo)
        {
            transform.rotation = t >= 1f ? toRotation : Quaternion.Lerp(fromRotation, toRotation, t);
            return;
        }
        transform.position = t >= 1f ? toPosition : new Vector3(
            fromPosition.x + (toPosition.x - fromPosition.x) * t,
            fromPosition.y + (toPosition.y - fromPosition.y) * t,
            fromPosition.z + (toPosition.z - fromPosition.z) * t);
    }

    private float Ease(float t)
    {
        float u = t - 1f;
        switch (easeType)
        {
            case EaseType.easeOutCirc:
                return MathF.Sqrt(1f - u * u);
            case EaseType.easeOutQuint:
                return u * u * u * u * u + 1f;
            default:
                return t;
        }
    }

    private void Finish()
    {
        string onComplete = args["oncomplete"] as string;
        GameObject target = gameObject;
        Destroy(this);
        if (onComplete != null)
        {
            // oncompletetarget and oncompleteparams are ignored here, and the message requires a
            // receiver, whereas iTween sends the params to the given target with
            // DontRequireReceiver.
            target.SendMessage(onComplete);
        }
    }
}
