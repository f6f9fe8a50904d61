/*
 * The state of the game in progress, as public static fields. Saves write every field by name,
 * and every QuitGame puts each field back to the value it had at start (SDataSave.ClearVars), so
 * the initial values below are the values of a game that has not started.
 */
using System.Collections.Generic;
using UnityEngine;

public class GVars : SSingleton<GVars>
{
	/// <summary>
	/// The steps of the rocket cinematic, sent as a byte.
	/// </summary>
	public enum RocketStep
	{
		_Inactive,
		Count0_50,
		Count50_Wait,
		Count50to100,
		Liftoff
	}

	public static float SimuTime => (float)m_simuTimeD;

	public static double m_simuTimeD = 0d;
	/// <summary>
	/// Set to -1 before a save is loaded, so a save without it can be detected.
	/// </summary>
	public static double m_worldTimeD = 0d;

	/// <summary>
	/// Time of day as a fraction: 0 (and 1) is midnight, 0.5 is noon.
	/// </summary>
	public static float m_clock = 0f;
	public static int m_nbNightsSurvived = 0;
	public static float m_cloudPosRatio = 0f;

	public static bool m_achievementsLocked = false;
	public static bool m_achievNoElectricity = false;
	public static bool m_achievNoShoot = false;
	public static bool m_achievNoCraft = false;
	public static bool m_achievNoMK2 = false;
	public static bool m_achievWentToSea = false;
	public static bool m_achievEarlyDive = false;

	/// <summary>
	/// True once the rocket has left: the game goes on after its end.
	/// </summary>
	public static bool m_postGame = false;
	public static bool m_monsterT2AlreadyHit = false;

	/// <summary>
	/// Simulation time the intro cinematic started at; -1 when there is none or it is over.
	/// </summary>
	public static float m_cinematicIntroTime = -1f;
	public static RocketStep m_cinematicRocketStep = RocketStep._Inactive;
	public static float m_cinematicRocketStepStartTime = 0f;
	/// <summary>
	/// Position of the rocket's top cell; it rises during the liftoff.
	/// </summary>
	public static Vector2 m_cinematicRocketPos = Vector2.zero;

	/// <summary>
	/// idNum of the current environment event, -1 for none.
	/// </summary>
	public static int m_eventIdNum = -1;
	public static float m_eventStartTime = 0f;
	public static float m_eruptionStartPressure = 0f;
	public static float m_eruptionTime = 0f;
	public static bool m_lavaCycleSkipped = false;

	public static List<string> m_aiSentencesTold = new List<string>();
	public static int m_autoBuilderLevelBuilt = 0;
	/// <summary>
	/// -1 until an auto-builder level has been used.
	/// </summary>
	public static int m_autoBuilderLevelUsed = -1;
	/// <summary>
	/// The custom bosses' areas, as text split on load; empty for none.
	/// </summary>
	public static string m_bossAreas = string.Empty;
	public static bool m_bossKilled_DwellerLord = false;
	public static bool m_bossKilled_FireflyQueen = false;
	public static bool m_bossKilled_Madcrab = false;
	public static bool m_brokenHeart = false;
	public static int2 m_heartPos = int2.negative;

	public static int m_droneComboNb = 0;
	public static float m_droneLastTimeEnters = 0f;
	public static float m_droneLastTimeDontEnter = 0f;
	public static ushort m_droneTargetId = 0;

	public static string m_lastSaveDate = string.Empty;
}
