/*
 * Gathers game-wide constants, tuning values and mutable static state into one class that other
 * code reads directly, without creating instances. Consts and static readonly fields are fixed
 * once the type loads. Plain static fields such as the debug switches, cameras, zoom, sun light
 * and the local player are shared writable state that any caller may change.
 */
using UnityEngine;
using DevLib;
using MoonSharp.Interpreter;
using UnityEngine.EventSystems;

public class G
{
    public const int m_buildSaveMin = 481;

    static public readonly int2 m_guiRes = new int2(1872, 1152);

    /// <summary>
    /// One sixth of a tile, computed at compile time because the field is a const float.
    /// </summary>
    public const float m_tilesBorderSize = 1f / 6f;
    public const float m_gridBorderNoCam = 13f;
    public const float m_fontBaseSize = 64f; // so when scale = 0.2, size = 12.8 = 1/5 of tilesize.

    public static float m_version = 0f;
    /// <summary>
    /// These are static readonly, not const, so they stay fixed for the whole run but are still
    /// read as fields; m_autoCreateMode starts as null.
    /// </summary>
    public static readonly string m_autoCreateMode = null;
    public static readonly bool m_autoCreateMode_Fast = true;
    public static readonly bool m_debugSmallWorld = false;
    public static readonly bool m_skipSteam = false;
    public static readonly string m_languageForced = null;
    public static bool m_debugDrawAllBackgrounds = false;
    public static bool m_debugCameras = false;
    public static bool m_debugBullets = false;
    public static bool m_debugPF = true;
    public static bool m_debugPFDetails = false;
    public static bool m_debugCols = true;
    public static bool m_debugUnits = false;
    public static bool m_debugUnitNetworkControl = false;
    public static bool m_debugDefenses = false;
    public static bool m_debugWater = false;
    public static bool m_debugLight = false;
    public static bool m_debugCrashes = false;
    public static bool m_debugCrashesFull = false;

    public static int m_versionBuild;

    public static bool m_debug = false;
    public static Camera m_cameraUI = null;
    public static Camera m_cameraWorld = null;
    public static Camera m_cameraScroll = null;
    public static float m_zoom = 1f;
    public static int m_zoomIndex = 0;
    public static Vector2 m_camMin, m_camMax;
    public const bool m_rain = true;

    public const float m_sunLightDay = 1f;
    public const float m_sunLightNight = 0.1f;

    public static int m_invincibleBlockYmax = 13;

    public static CTile m_tilePlayerHead = new CTile(1, 3, 1, 128, 128);
    /// <summary>
    /// Six vertical head offsets, ranging from -2 to 1.
    /// </summary>
    public static int[] m_tilePlayerHeadYOffsetRun = new int[] { -2, 1, 0, -2, 1, 0 };

    // Defenses spawning count in the grid
    public const int m_distDefensesSpawn = 12;
    /// <summary>
    /// The unspawn distance sits 2 beyond the spawn distance of 12.
    /// </summary>
    public const int m_distDefensesUnspawn = 14;

    #region --- Tweaks

    public const int m_atlasSize = 1024;
    public const int m_textureResolution = 96;

    /// <summary>
    /// Each component of the unspawn box is 2 larger than the spawn box below: 20 versus 18 for the
    /// first, and 14 versus 12 for the second.
    /// </summary>
    public static readonly int2 m_distMonstersUnspawn = new int2(20, 14); // real grid distance
    public static readonly int2 m_distMonstersSpawn = new int2(18, 12);

    public const float m_distAggressiveVision = 8f;
    public const float m_distAggressiveSound = 10f;
    public const float m_distAggressiveSilence = 2f;
    public const float m_distAggressivePropagate = 4f;
    public const float m_distStopFollowing = 18f;

    /// <summary>
    /// These three arrays have four entries each and line up by position; at the last position the
    /// player gets 0.5 times HP while monsters get 1.5 times. Readonly fixes only the array
    /// references, not their elements.
    /// </summary>
    public static readonly float[] m_nightSpawnFrequency = { 0.375f, 0.75f, 1.5f, 1.5f };
    public static readonly float[] m_playerHpMult = { 2f, 1.5f, 1f, 0.5f };
    public static readonly float[] m_monstersHpMult = { 0.5f, 0.75f, 1f, 1.5f };

    /// <summary>
    /// Allocated with 1024 entries, all 0 until they are filled.
    /// </summary>
    public static float[] m_randomList = new float[1024];

    // Miniaturizors
    public const float m_miniaturizorsDpsRatio = 1f;

    // Items
    public const float m_itemsGuiScale = 0.55f;
    public const float m_distPlaceItem = 4.5f;
    public const float m_distPlaceWire = 5.5f;
    public const float m_digDistance = 4f;
    public const float m_useDistance = 3.5f;
    public const float m_pickupPickDistance = 3.5f;
    public const float m_wallWoodWeight = 1f;
    public const float m_wallWoodSolidity = 10f;

    // Loading of a map
    public const float m_reloadingDuration = 2f;

    #endregion

    #region --- Cache

    public static bool m_check = false;

    /// <summary>
    /// Starts at 1, the same value as m_sunLightDay.
    /// </summary>
    public static float m_sunLight = 1f;

    /// <summary>
    /// Null until a local player is assigned, so readers must handle null.
    /// </summary>
    public static CUnitPlayerLocal m_player = null;

    #endregion

}
