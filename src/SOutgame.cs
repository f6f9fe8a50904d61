/*
 * Keeps the game-mode selection, screen-to-GUI scaling and mouse state for a singleton that
 * updates each frame. Modes are looked up by name in a dictionary, and the GUI scale is recomputed
 * only when the window size changes, which also repositions the UI camera. Each update refreshes
 * the scale first, then the mouse position and cursor, and runs the current mode's update only
 * during play with a player present.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SOutgame : SSingleton<SOutgame> {
	CMode m_mode;
	CParams m_gameParams;

	List<string> m_modNames = new List<string>{ "Solo", "Multi", "SkyWorld", "UnderTheSea", "Defense" };
	Dictionary<string, CMode> m_modesList = new Dictionary<string, CMode>();

	public static List<string> ModNames => Inst.m_modNames;
	/// <summary>
	/// Custom modes are every listed name except Solo and Multi, the same rule IsModeCustom applies
	/// to the current mode.
	/// </summary>
	public static List<string> ModNamesCustom => Inst.m_modNames.FindAll(x => x != "Solo" && x != "Multi");

	public static Dictionary<string, CMode> ModesList => Inst.m_modesList;

	float m_guiToScreen;
	public static float GuiToScreen => Inst.m_guiToScreen;

	Vector2 m_screenGuiSize;
	public static Vector2 ScreenGuiSize => Inst.m_screenGuiSize;

	Vector2 m_mouseGuiPos;
	public static Vector2 MouseGuiPos => Inst.m_mouseGuiPos;

	public static CMode Mode => Inst.m_mode;
	public static CParams Params {
		get => Inst.m_gameParams;
		set => Inst.m_gameParams = value;
	}

	public static bool IsModeCustom() => Inst.m_mode.m_name != "Solo" && Inst.m_mode.m_name != "Multi";

	/// <summary>
	/// Returns early when the named mode is already current; otherwise the dictionary lookup throws
	/// if the name is not a key.
	/// </summary>
	public static void SetModeIFN(string name)
    {
        if (Inst.m_mode != null && Inst.m_mode.m_name == name)
            return;
        Inst.m_mode = Inst.m_modesList[name];
        Debug.Log(SDebug.Tabs + "- SetModeIFN " + name + "... Mode found: " + Inst.m_mode.m_name);
    }

    public static string GetMyDocumentsFolder() => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Dig or Die/" + SNetwork.MySteamID;

    /// <summary>
    /// Falls back to a Solo folder while no mode is set.
    /// </summary>
    public static string GetSaveFolder() => GetMyDocumentsFolder() + "/Saves/" + (Mode != null ? Mode.m_name : "Solo");

	protected override void OnInit() => UpdateScreenScale();

	protected override void OnUpdate()
	{
		UpdateScreenScale();

		// Depends on the scale computed just above in the same update.
		m_mouseGuiPos = (Vector2)Input.mousePosition / m_guiToScreen;
		UpdateMouseCursor();

		if (SGame.Playing && G.m_player != null)
			Inst.m_mode.Update();
	}

	/// <summary>
	/// Starts negative so the first size check always triggers a refresh.
	/// </summary>
	int2 m_screenSize = int2.negative;
	private void UpdateScreenScale()
	{
		if (m_screenSize.x != Screen.width || m_screenSize.y != Screen.height)
		{
			m_screenSize = new int2(Screen.width, Screen.height);

			// The smaller ratio keeps the whole GUI on screen; width ratio 2 and height ratio 1.5
			// give a scale of 1.5.
			m_guiToScreen = Mathf.Min((float)m_screenSize.x / G.m_guiRes.x, (float)m_screenSize.y / G.m_guiRes.y);

			Debug.Log(SDebug.Tabs + "- Refresh screen size: " + Screen.width + ":" + Screen.height + " (Game res = " + G.m_guiRes + " => m_guiToScreen=" + m_guiToScreen + ")\n");

			m_screenGuiSize = m_screenSize / m_guiToScreen;

			if (G.m_cameraUI == null)
				Debug.LogError("CameraUI is null");

			// The 0.01 factor turns GUI pixels into world units, and orthographicSize is half the
			// visible height, so the camera frames exactly the GUI area.
			G.m_cameraUI.transform.position = new Vector3(0.01f * m_screenGuiSize.x / 2f, 0.01f * m_screenGuiSize.y / 2f, -10);
			G.m_cameraUI.orthographicSize = 0.01f * m_screenGuiSize.y / 2f;

			if (G.m_player != null && SNetwork.IsMulti())
				SMessageSingleton<SMessageCamFormat>.Inst.Send();
		}
	}

	int m_cursorIndex = -1;
	private void UpdateMouseCursor()
	{
		// Lock mouse
		CursorLockMode cursorLockMode = SGame.Playing && !SMain.IsPaused && SDataOptions.MouseLock.Value ? CursorLockMode.Locked : CursorLockMode.None;
        if (cursorLockMode != Cursor.lockState)
            Cursor.lockState = cursorLockMode;

        // Weapon cursor
        int index = GResources.m_txCursors.Length - 1;
		CItem_Weapon weapon = SItems.GetMyInventory().GetItemSelected() as CItem_Weapon;
		if (!SMain.IsPaused && SGame.Playing && weapon != null)
		{
			float heating = weapon.GetMyVars().Heating;

			// Heat 0.5 gives index 6, or 27 while cooling down or at maximum heat.
			index = (weapon.IsInCooldown() || weapon.IsHeatMax() ? 21 : 0) + Mathf.RoundToInt(Mathf.Clamp(heating * 12f, 0, 20));
		}

		if (m_cursorIndex != index)
		{
			m_cursorIndex = index;
			// The last texture uses hotspot (10, 4), and all heat cursors are centred at (32, 32).
			Cursor.SetCursor(GResources.m_txCursors[m_cursorIndex],
							 m_cursorIndex != GResources.m_txCursors.Length - 1 ? new Vector2(32, 32) : new Vector2(10, 4),
							 CursorMode.Auto);
		}
    }
}
