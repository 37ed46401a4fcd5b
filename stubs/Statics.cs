// Stand-in for the Unity engine's static services and attributes, and for the outside input library's CFInput.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Cursor
    {
        public static bool visible = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    /// <summary>Kept in memory; a missing key gives "" or 0.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static string GetString(string key) => values.TryGetValue(key, out var v) && v is string s ? s : "";
        public static int GetInt(string key) => values.TryGetValue(key, out var v) && v is int i ? i : 0;
        public static void SetString(string key, string value) => values[key] = value;
        public static void SetInt(string key, int value) => values[key] = value;
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    public class ExecuteInEditModeAttribute : Attribute
    {
    }
}

namespace UnityEngine.Rendering
{
    // The scripts only name this namespace in a using; a namespace with no type in it is not seen
    // across assemblies, so this marker keeps it there.
    internal static class NamespaceMarker
    {
    }
}

/// <summary>The input library's axes: the value the host last set, 0 when none.</summary>
public static class CFInput
{
    static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

    public static float GetAxis(string name) => axes.TryGetValue(name, out var value) ? value : 0f;

    /// <summary>For the host, in place of a device.</summary>
    public static void SetAxis(string name, float value) => axes[name] = value;
}
