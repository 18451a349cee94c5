using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sends the game's events to analytics.
/// </summary>
public class SocialManager : MonoBehaviour
{
    public static SocialManager Access;

    void Awake()
    {
        // A copy brought by a scene loaded again does not replace the one in use.
        if (Access == null)
        {
            Access = this;
        }
    }

    public void LogEvent(string name)
    {
        Analytics.LogEvent(name);
    }

    public void LogEvent(string name, int value)
    {
        LogEvent(name, value, new Dictionary<string, object>());
    }

    public void LogEvent(string name, int value, Dictionary<string, object> values)
    {
        values["Value"] = value;
        Analytics.LogEvent(name, values);
    }
}
