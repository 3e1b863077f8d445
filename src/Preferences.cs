/*
 * Wraps PlayerPrefs in typed getters and setters; each getter returns the given default while the
 * key has never been saved.
 */
using UnityEngine;

/// <summary>
/// Typed settings kept in PlayerPrefs; a bool is stored as the int 1 or 0.
/// </summary>
public static class Preferences
{
    public static bool GetBool(string key, bool defaultValue = false)
    {
        // Only a stored 1 reads as true, so a key holding 2 reads as false.
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
    }

    public static void SetBool(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }

    public static float GetFloat(string key, float defaultValue)
    {
        return PlayerPrefs.GetFloat(key, defaultValue);
    }

    public static void SetFloat(string key, float value)
    {
        PlayerPrefs.SetFloat(key, value);
    }

    public static int GetInt(string key, int defaultValue)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
    }
}
