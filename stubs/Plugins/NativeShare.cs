// Stand-in for the NativeShare plugin: hands the share to the device stand-in (AndroidHost), which records it.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class NativeShare
{
    private List<string> files = new List<string>();
    private string text = "";
    private string target = "";

    public NativeShare AddFile(string filePath)
    {
        // Like the plugin: a missing file is reported and left out.
        if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
        {
            files.Add(filePath);
        }
        else
        {
            Debug.LogError("File does not exist at path or permission denied: " + filePath);
        }
        return this;
    }

    public NativeShare SetText(string text)
    {
        this.text = text;
        return this;
    }

    public NativeShare SetTarget(string androidPackageName)
    {
        target = androidPackageName;
        return this;
    }

    public void Share()
    {
        AndroidHost.Current.Share(new List<string>(files), text, target);
    }

    public static bool TargetExists(string androidPackageName)
    {
        return AndroidHost.Current.InstalledPackages.Contains(androidPackageName);
    }
}
