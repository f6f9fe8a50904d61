/*
 * Persists player settings and profile values in Unity PlayerPrefs and reads them back, with no
 * caching, so every get reads the stored value and every set writes it. The nested Option classes
 * pair a key with a default that is returned while the key is absent, and the static fields create
 * one of them per setting. The other static properties do the same job by hand, and three
 * character colours are packed into one int each through Vector2ToInt and IntToVector2. Nothing
 * here calls PlayerPrefs.Save, so writing to disk is left to Unity's own flush.
 */
using UnityEngine;

public class SDataOptions : SSingleton<SDataOptions>
{
    /// <summary>
    /// Stores a bool as the int 1 or 0 under its key; on read only a stored 1 means true, so any
    /// other int reads as false.
    /// </summary>
    public class OptionBool
    {
        public string m_prefName;
        public bool m_defaultValue;

        public OptionBool(string prefName, bool defaultValue)
        {
            m_prefName = prefName;
            m_defaultValue = defaultValue;
        }

        public bool Value
        {
            get
            {
                // An absent key falls back to the default, converted to 1 or 0 so the == 1 test
                // returns the default unchanged.
                return PlayerPrefs.GetInt(m_prefName, m_defaultValue ? 1 : 0) == 1;
            }

            set
            {
                PlayerPrefs.SetInt(m_prefName, value ? 1 : 0);
            }
        }
    }

    /// <summary>
    /// Float counterpart of OptionBool, stored with PlayerPrefs.SetFloat and read with the default
    /// when the key is absent.
    /// </summary>
    public class OptionFloat
    {
        public string m_prefName;
        public float m_defaultValue;

        public OptionFloat(string prefName, float defaultValue)
        {
            m_prefName = prefName;
            m_defaultValue = defaultValue;
        }

        public float Value
        {
            get
            {
                return PlayerPrefs.GetFloat(m_prefName, m_defaultValue);
            }

            set
            {
                PlayerPrefs.SetFloat(m_prefName, value);
            }
        }
    }

    /// <summary>
    /// Int counterpart; the value is stored as is, with no range check.
    /// </summary>
    public class OptionInt
    {
        public string m_prefName;
        public int m_defaultValue;

        public OptionInt(string prefName, int defaultValue)
        {
            m_prefName = prefName;
            m_defaultValue = defaultValue;
        }

        public int Value
        {
            get
            {
                return PlayerPrefs.GetInt(m_prefName, m_defaultValue);
            }

            set
            {
                PlayerPrefs.SetInt(m_prefName, value);
            }
        }
    }

    /// <summary>
    /// String counterpart; an absent key returns m_defaultValue.
    /// </summary>
    public class OptionString
    {
        public string m_prefName;
        public string m_defaultValue;

        public OptionString(string prefName, string defaultValue)
        {
            m_prefName = prefName;
            m_defaultValue = defaultValue;
        }

        public string Value
        {
            get
            {
                return PlayerPrefs.GetString(m_prefName, m_defaultValue);
            }

            set
            {
                PlayerPrefs.SetString(m_prefName, value);
            }
        }
    }

    /// <summary>
    /// The string passed to each constructor is the stored key, so changing it leaves players'
    /// earlier values under the old key and they read back as defaults.
    /// </summary>
    public static OptionBool Fullscreen = new OptionBool("FullScreen", true);
    public static OptionInt ResX = new OptionInt("ResX", -1);
    public static OptionInt ResY = new OptionInt("ResY", -1);
    public static OptionBool AntiAliasing = new OptionBool("AntiAliasing", true);
    public static OptionBool VSync = new OptionBool("VSync", false);
    public static OptionBool Music = new OptionBool("Music", true);
    public static OptionBool Sound = new OptionBool("Sound", true);
    public static OptionFloat MusicVolume = new OptionFloat("MusicVolume", 0.7f);
    public static OptionFloat SoundVolume = new OptionFloat("SoundVolume", 0.7f);
    public static OptionBool DirectShortcut = new OptionBool("DirectShortcut", false);
    public static OptionBool MouseLock = new OptionBool("MouseLock", false);
    public static OptionBool RunInBackground = new OptionBool("RunInBackground", true);
    public static OptionInt FrameRate = new OptionInt("FrameRate", 120);
    public static OptionInt AutosaveFrequency = new OptionInt("AutosaveFrequency", 3);
    public static OptionInt ScreenShaking = new OptionInt("ScreenShaking", 0);
    public static OptionInt MultiDifficultyDefault = new OptionInt("MultiDifficultyDefault", 2);
    public static OptionInt MultiVisibilityDefault = new OptionInt("MultiVisibilityDefault", 1);
    /// <summary>
    /// The key string differs from the field name, so the stored key is the one to search for, not
    /// the field name.
    /// </summary>
    public static OptionInt MultiCustomVisibilityDefault = new OptionInt("MultiVisibilityDefaultCustom", 1);
    public static OptionString MultiGameNameDefault = new OptionString("MultiGameNameDefault", string.Empty);
    public static OptionBool HazardousEvents = new OptionBool("HazardousEvents", false);
    public static OptionBool MinimapZoomed = new OptionBool("MinimapZoomed", false);

    /// <summary>
    /// The language picked in the game menu; it reads as "english" until something is set.
    /// </summary>
    public static string LanguageSelectedInGame
    {
        get
        {
            return PlayerPrefs.GetString("LanguageSelectedInGame", "english");
        }

        set
        {
            PlayerPrefs.SetString("LanguageSelectedInGame", value);
        }
    }

    /// <summary>
    /// Kept under its own key, apart from the in-game choice, and also defaults to "english".
    /// </summary>
    public static string LanguageSelectedInSteam
    {
        get
        {
            return PlayerPrefs.GetString("LanguageSelectedInSteam", "english");
        }

        set
        {
            PlayerPrefs.SetString("LanguageSelectedInSteam", value);
        }
    }

    /// <summary>
    /// Writes one int per slot under "Input_&lt;name&gt;_&lt;index&gt;", so a binding with two key
    /// codes uses keys ending in _0 and _1.
    /// </summary>
    public static void SaveKeyBinding(SInputs.KeyBinding binding)
    {
        for (int i = 0; i < binding.m_keyCodes.Length; i++)
        {
            PlayerPrefs.SetInt("Input_" + binding.m_name + "_" + i, (int)binding.m_keyCodes[i]);
        }
    }

    /// <summary>
    /// Reads the same per-slot keys that SaveKeyBinding writes; the length of the binding's array
    /// decides how many slots are read.
    /// </summary>
    public static void LoadKeyBinding(SInputs.KeyBinding binding)
    {
        for (int i = 0; i < binding.m_keyCodes.Length; i++)
        {
            int code = PlayerPrefs.GetInt("Input_" + binding.m_name + "_" + i, -1);
            // -1 is the fallback for a missing key, so a slot that was never saved keeps its
            // current KeyCode rather than being overwritten.
            if (code >= 0)
            {
                binding.m_keyCodes[i] = (KeyCode)code;
            }
        }
    }

    public static bool HelpViewed
    {
        get
        {
            return PlayerPrefs.GetInt("HelpViewed", 0) == 1;
        }

        set
        {
            PlayerPrefs.SetInt("HelpViewed", value ? 1 : 0);
        }
    }

    public static bool GameFinished
    {
        get
        {
            return PlayerPrefs.GetInt("GameFinished", 0) == 1;
        }

        set
        {
            PlayerPrefs.SetInt("GameFinished", value ? 1 : 0);
        }
    }

    public static bool CheatedPlayed
    {
        get
        {
            return PlayerPrefs.GetInt("CheatedPlayed", 0) == 1;
        }

        set
        {
            PlayerPrefs.SetInt("CheatedPlayed", value ? 1 : 0);
        }
    }

    /// <summary>
    /// No default is passed, so an unset key returns PlayerPrefs' own default string.
    /// </summary>
    public static string LastCustomMode
    {
        get
        {
            return PlayerPrefs.GetString("LastCustomMode");
        }

        set
        {
            PlayerPrefs.SetString("LastCustomMode", value);
        }
    }

    public static bool CharacterFemale
    {
        get
        {
            return PlayerPrefs.GetInt("CharacterFemale", 0) == 1;
        }

        set
        {
            PlayerPrefs.SetInt("CharacterFemale", value ? 1 : 0);
        }
    }

    /// <summary>
    /// Reads as -1 until a style has been stored.
    /// </summary>
    public static int CharacterHairStyle
    {
        get
        {
            return PlayerPrefs.GetInt("CharacterHairStyle", -1);
        }

        set
        {
            PlayerPrefs.SetInt("CharacterHairStyle", value);
        }
    }

    /// <summary>
    /// Kept as one packed int (see Vector2ToInt); an unset key reads as 0, which unpacks to (0, 0).
    /// </summary>
    public static Vector2 CharacterColorSkin
    {
        get
        {
            return IntToVector2(PlayerPrefs.GetInt("CharacterColorSkin", 0));
        }

        set
        {
            PlayerPrefs.SetInt("CharacterColorSkin", Vector2ToInt(value));
        }
    }

    public static Vector2 CharacterColorHair
    {
        get
        {
            return IntToVector2(PlayerPrefs.GetInt("CharacterColorHair", 0));
        }

        set
        {
            PlayerPrefs.SetInt("CharacterColorHair", Vector2ToInt(value));
        }
    }

    public static Vector2 CharacterColorEyes
    {
        get
        {
            return IntToVector2(PlayerPrefs.GetInt("CharacterColorEyes", 0));
        }

        set
        {
            PlayerPrefs.SetInt("CharacterColorEyes", Vector2ToInt(value));
        }
    }

    /// <summary>
    /// Creates a new GUID string on the first call and stores it, so later calls return the same
    /// value until the key is removed.
    /// </summary>
    public static string GetPlayerGUID()
    {
        if (!PlayerPrefs.HasKey("Guid"))
        {
            PlayerPrefs.SetString("Guid", System.Guid.NewGuid().ToString());
        }

        return PlayerPrefs.GetString("Guid");
    }

    /// <summary>
    /// Keeps three decimals of each component: (0.25, 0.5) becomes 250 * 1000 + 500 = 250500.
    /// Values are truncated, so 0.1239 is stored as 123, and the scaled y must stay below 1000 or
    /// it carries into the x part.
    /// </summary>
    static int Vector2ToInt(Vector2 value)
    {
        return (int)(1000f * value.x) * 1000 + (int)(1000f * value.y);
    }

    /// <summary>
    /// Undoes Vector2ToInt: 250500 / 1000 = 250 gives x = 0.25, and 250500 % 1000 = 500 gives y =
    /// 0.5.
    /// </summary>
    static Vector2 IntToVector2(int value)
    {
        return new Vector2((value / 1000) / 1000f, (value % 1000) / 1000f);
    }
}
