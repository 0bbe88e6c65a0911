using UnityEngine;

/// <summary>
/// Trace output for the save and share steps.
/// </summary>
public static class OutLog
{
    public static void Log(string message)
    {
        Debug.Log("[OutLog] " + message);
    }
}
