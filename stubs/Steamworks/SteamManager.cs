// Stand-in for Steam: SteamManager, the scene object that keeps the Steam API running.
using UnityEngine;

/// <summary>
/// Placed in the scene. Signs the local user in on first use and runs the Steam callbacks once a
/// frame, on the main thread.
/// </summary>
public class SteamManager : MonoBehaviour
{
	public static bool Initialized => Steamworks.SteamAPI.s_signedIn;

	void Update() => Steamworks.SteamAPI.RunCallbacks();
}
