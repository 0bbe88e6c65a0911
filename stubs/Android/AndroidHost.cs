// Stand-in for the Android host activity (UnityPlayer.currentActivity) and the device around it: answers the Java methods the game calls by name, records and prints each call, calls back with UnitySendMessage on the next frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>One share handed to the device's share sheet (NativeShare).</summary>
public class SharedItem
{
    public List<string> Files;
    public string Text;
    public string Target;
}

public class AndroidHost : AndroidJavaObject
{
    public const string UnityPlayerClass = "com.unity3d.player.UnityPlayer";
    // The object UnitySendMessage addresses: the start prefab's root, carrying AdSdk and PermissionManager.
    public const string CallbackObject = "AdSdk";

    public static AndroidHost Current { get; private set; }

    // Settings: whether a rewarded video is loaded, whether runtime permissions exist on this Android
    // version, and the user's answer to a permission request.
    public bool VideoReady;
    public bool NeedDynamicPermission = true;
    public bool GrantPermissions = true;

    // What the game did to the host and the device.
    public bool Quit;
    public List<(string Method, object[] Args)> Calls = new List<(string Method, object[] Args)>();
    public HashSet<string> InstalledPackages = new HashSet<string>();
    public List<SharedItem> Shares = new List<SharedItem>();

    /// <summary>A fresh activity, registered as UnityPlayer.currentActivity.</summary>
    public static void Reset()
    {
        Current = new AndroidHost();
        AndroidJavaClass.RegisterStatic(UnityPlayerClass, "currentActivity", Current);
    }

    public override void Call(string methodName, params object[] args)
    {
        Dispatch(methodName, args);
    }

    public override T Call<T>(string methodName, params object[] args)
    {
        object result = Dispatch(methodName, args);
        if (!(result is T))
        {
            throw new MissingMethodException("activity method " + methodName + " does not return " + typeof(T).Name);
        }
        return (T)result;
    }

    /// <summary>The device's share sheet: records what NativeShare hands over.</summary>
    public void Share(List<string> files, string text, string target)
    {
        Shares.Add(new SharedItem { Files = files, Text = text, Target = target });
        Console.WriteLine("device: share " + Format(files) + " text " + Format(text) + " target " + Format(target));
    }

    public static string Describe(string method, object[] args)
    {
        return string.Join(" ", new[] { method }.Concat(args.Select(Format)));
    }

    private static string Format(object arg)
    {
        if (arg == null)
        {
            return "null";
        }
        if (arg is string text)
        {
            return text.Length == 0 ? "\"\"" : text;
        }
        if (arg is IEnumerable items)
        {
            string joined = string.Join(",", items.Cast<object>().Select(Format));
            return joined.Length == 0 ? "[]" : joined;
        }
        return Convert.ToString(arg, CultureInfo.InvariantCulture);
    }

    private object Dispatch(string method, object[] args)
    {
        args = args ?? new object[0];
        Calls.Add((method, args));
        Console.WriteLine("host: " + Describe(method, args));
        switch (method)
        {
            case "loadBannerADS":
            case "loadNativeADS":
            case "loadFullADS":
            case "loadVideoADS":
            case "getExitAdShow":
            case "startGooglePlay":
            case "logEvent":
            case "showNativeBanner":
            case "hideNativeBanner":
            case "showNative":
            case "hideNative":
            case "BrocastSystem":
                return null;
            case "showFullScreen":
                SendToUnity("DoCallBack", "");
                return null;
            case "showVideoAds":
                SendToUnity("DoVideoCallBack", "");
                return null;
            case "isVideoReady":
                return VideoReady;
            case "NeedDynamicPermission":
                return NeedDynamicPermission;
            case "GetStoragePath":
                return Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Storage")).FullName;
            case "verifyPermissions":
                SendToUnity(GrantPermissions ? "OnGranted" : "OnDenied", Convert.ToString(args[0], CultureInfo.InvariantCulture));
                return null;
            case "quitSelf":
                Quit = true;
                return null;
            default:
                throw new MissingMethodException("the host activity has no method " + method);
        }
    }

    // UnitySendMessage: delivered on the next frame to the object by name, if it exists then.
    private static void SendToUnity(string method, string arg)
    {
        EngineLoop.NextFrame(() =>
        {
            GameObject receiver = GameObject.Find(CallbackObject);
            if (receiver == null)
            {
                Console.WriteLine("host: SendMessage " + method + ": object " + CallbackObject + " not found");
                return;
            }
            receiver.SendMessage(method, arg);
        });
    }
}
