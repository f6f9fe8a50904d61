/*
 * The parameters of a game. Each mod's Lua defines "params" (SDataLua adds "paramsDefault"), and
 * SOutgame.Params holds a copy edited by the menus. The values below are the C# defaults written
 * into defaults_params.lua. Fields marked NonUserParam belong to one game (set by the code) and are
 * not user tuning: they are left out of the params files and of the lobby's custom params.
 */
public class CParams : CDesc
{
	// Set per game by the code
	[NonUserParam] public int m_seed = 0;
	[NonUserParam] public int2 m_spawnPos = int2.zero;
	[NonUserParam] public int2 m_shipPos = int2.zero;
	/// <summary>
	/// -1 peaceful, 0 easy, 1 normal, 2 hard, 3 brutal.
	/// </summary>
	[NonUserParam] public int m_difficulty = 1;
	[NonUserParam] public bool m_startCheated = false;
	[NonUserParam] public bool m_eventsActive = false;
	/// <summary>
	/// 0 public, 1 friends, 2 solo (see EParamVisibility).
	/// </summary>
	[NonUserParam] public int m_visibility = 0;
	[NonUserParam] public ulong m_hostId = 0;
	[NonUserParam] public string m_hostName = string.Empty;
	[NonUserParam] public string m_gameName = string.Empty;
	[NonUserParam] public string m_passwordMD5 = string.Empty;

	// World generation
	/// <summary>
	/// Divides the ore rarity: the vein periods are multiplied by it.
	/// </summary>
	public float m_generationOreDiv = 1f;

	// Multiplayer
	public int m_nbPlayersMax = 8;
	public bool m_clientGetHostItems = false;
	public bool m_banGiveLootToHost = false;

	// Day and night, in seconds
	public float m_dayDurationTotal = 720f;
	public float m_nightDuration = 240f;

	// Events, in seconds
	public float m_eventsDelayMin = 600f;
	public float m_eventsDelayMax = 1200f;

	// Weather and world simulation
	/// <summary>
	/// Altitude of the clouds the rain falls from.
	/// </summary>
	public int m_rainY = 900;
	public int m_cloudRadius = 100;
	public float m_rainQuantity = 1f;
	/// <summary>
	/// Water evaporates fast below this row.
	/// </summary>
	public int m_fastEvaporationYMax = 0;
	/// <summary>
	/// The rows between which sunlight enters the open cells.
	/// </summary>
	public int m_sunLightYMin = 0;
	public int m_sunLightYMax = 700;
	public float m_weightMult = 1f;
	public float m_speedSimu = 1f;
	public float m_speedSimuWorld = 1f;
	public bool m_speedSimuWorldLocked = false;

	// Monsters and players
	public float m_monstersDamagesMult = 1f;
	public float m_monstersHpMult = 1f;
	public float m_monstersDamagesAddPerPlayer = 0.2f;
	/// <summary>
	/// Seconds before a dead player respawns; negative for no respawn.
	/// </summary>
	public float m_respawnDelay = 5f;
	/// <summary>
	/// Seconds of the rocket's countdown (0 to 100%).
	/// </summary>
	public float m_rocketPreparationDuration = 60f;

	// Checks
	public bool m_devMode = false;
	public bool m_checkMinerals = false;

	/// <summary>
	/// "m_dayDurationTotal" gives "dayDurationTotal".
	/// </summary>
	public static string Remove_m_(string fieldName)
	{
		return fieldName.StartsWith("m_") ? fieldName.Substring(2) : fieldName;
	}
}
