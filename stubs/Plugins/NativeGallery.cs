// Stand-in for the NativeGallery plugin: the gallery is a folder under Application.persistentDataPath, the permission a setting.
using System;
using System.IO;
using UnityEngine;

public static class NativeGallery
{
    public enum Permission
    {
        Denied = 0,
        Granted = 1,
        ShouldAsk = 2
    }

    /// <summary>The user's answer to the gallery permission (stand-in setting).</summary>
    public static Permission PermissionSetting = Permission.Granted;

    public static void Reset()
    {
        PermissionSetting = Permission.Granted;
    }

    /// <summary>The gallery folder of an album.</summary>
    public static string AlbumPath(string album)
    {
        return Path.Combine(Application.persistentDataPath, "Gallery", album);
    }

    public static Permission CheckPermission()
    {
        return PermissionSetting;
    }

    /// <summary>Writes the image into the album when the permission is granted; answers the permission.</summary>
    public static Permission SaveImageToGallery(byte[] bytes, string album, string fileName)
    {
        if (bytes == null || bytes.Length == 0)
        {
            throw new ArgumentException("Parameter 'mediaBytes' is null or empty!");
        }
        if (string.IsNullOrEmpty(fileName))
        {
            throw new ArgumentException("Parameter 'filename' is null or empty!");
        }
        if (PermissionSetting == Permission.Granted)
        {
            Directory.CreateDirectory(AlbumPath(album));
            // Like the device's media store, a name already in the album gets a number: every save is kept.
            string path = Path.Combine(AlbumPath(album), fileName);
            for (int n = 1; File.Exists(path); n++)
            {
                path = Path.Combine(AlbumPath(album), Path.GetFileNameWithoutExtension(fileName) + " (" + n + ")" + Path.GetExtension(fileName));
            }
            File.WriteAllBytes(path, bytes);
        }
        return PermissionSetting;
    }
}
