/*
 * Reads and writes Unity PlayerPrefs values under keys prefixed with the current profile's UID,
 * keeping values of different UIDs apart. Every method builds its storage key through
 * GenerateStorageKey before touching PlayerPrefs, and bools are stored as ints.
 */
using UnityEngine;

/// <summary>
/// Simple helper class used to read and write values to the player preferences.
/// </summary>
public static class PlayerPrefsHelper
{
    public static bool ContainsKey(string key)
    {
        string storageKey = GenerateStorageKey(key);
        return (PlayerPrefs.HasKey(storageKey));
    }

    public static void WriteInt(string key, int val)
    {
        string storageKey = GenerateStorageKey(key);
        PlayerPrefs.SetInt(storageKey, val);
    }

    public static int ReadInt(string key, int fallback)
    {
        string storageKey = GenerateStorageKey(key);
        return (PlayerPrefs.GetInt(storageKey, fallback));
    }

    public static void WriteBool(string key, bool val)
    {
        string storageKey = GenerateStorageKey(key);
        // True is stored as 1 and false as 0.
        int storedVal = (val == true) ? 1 : 0;
        PlayerPrefs.SetInt(storageKey, storedVal);
    }

    public static bool ReadBool(string key, bool fallback)
    {
        string storageKey = GenerateStorageKey(key);
        // The fallback is turned into 0 or 1 the same way; any stored value other than 1 reads as
        // false, so a stored 2 gives false.
        int storedVal = (fallback == true) ? 1 : 0;
        return (PlayerPrefs.GetInt(storageKey, storedVal) == 1);
    }

    public static void WriteString(string key, string val)
    {
        string storageKey = GenerateStorageKey(key);
        PlayerPrefs.SetString(storageKey, val);
    }

    public static string ReadString(string key, string fallback)
    {
        string storageKey = GenerateStorageKey(key);
        return (PlayerPrefs.GetString(storageKey, fallback));
    }

    public static void WriteFloat(string key, float val)
    {
        string storageKey = GenerateStorageKey(key);
        PlayerPrefs.SetFloat(storageKey, val);
    }

    public static float ReadFloat(string key, float fallback)
    {
        string storageKey = GenerateStorageKey(key);
        return (PlayerPrefs.GetFloat(storageKey, fallback));
    }

    private static string GenerateStorageKey(string suffix)
    {
        // Produces "<UID>_<suffix>", so UID "p7" and key "volume" give "p7_volume"; the UID is
        // read on every call, so keys follow the profile active at that moment.
        string storageKey = (string)MonoSingletonAuto<ProfileManager>.Instance.GetUID() + "_" + suffix;
        return (storageKey);
    }
}
