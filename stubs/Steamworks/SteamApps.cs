// Stand-in for Steam: the app (its id, language "english", no beta branch) and the overlay utils,
// which do nothing.
namespace Steamworks
{
	public static class SteamApps
	{
		public static string GetCurrentGameLanguage() => "english";

		public static bool GetCurrentBetaName(out string pchName, int cchNameBufferSize)
		{
			pchName = "";
			return false;
		}

		/// <summary>No update is ever pending.</summary>
		public static bool MarkContentCorrupt(bool bMissingFilesOnly) => false;
	}

	public static class SteamUtils
	{
		public static AppId_t GetAppID() => new AppId_t(SteamAPI.AppId);

		public static void SetOverlayNotificationPosition(ENotificationPosition eNotificationPosition) { }
	}
}
