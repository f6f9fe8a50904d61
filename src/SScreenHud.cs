/*
 * Draws the in-game HUD: a day clock with needle and pre-night countdown, a day counter, a health
 * bar, a minimap with discovery percentage and coordinates, timers for active devices, menu and
 * help buttons, and floating pop texts. The clock face texture is generated per pixel and rebuilt
 * only when the night's share of the day changes, tracked by m_clockNightAngle. Pop texts are
 * queued through AddPopText; OnUpdate animates them and drops them after one second, and
 * OnDeactivate clears them. Escape goes to the first open sub-panel before the pause menu, and
 * inventory items and living units get an OnDisplayHud call each frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class SScreenHud : SSingletonScreen<SScreenHud>
{
	// CACHE

	public static bool m_hideUIOption = false;

	public CGuiBitmap m_bmpClock;
	public CGuiBitmap m_bmpClockOver;
	public CGuiText m_txtDays;
	public CGuiText m_txtWarning;
	public CGuiBitmap m_bmpClockNeedle;
	public CGuiText m_txtDevMode;
	public CGuiBitmap m_guiHpBack;
	public CGuiText m_guiHp;
	/// <summary>
	/// Reused GUI slots for active devices, created on demand and hidden when not needed.
	/// </summary>
	List<CGuiItem> m_guiItemsPassive = new List<CGuiItem>();

	public CGuiButton m_btMenu;
	public CGuiButton m_btHelp;
	public CGuiBasic m_guiMinimapAnchor;
	public CGuiText m_guiMinimapCoords;
	public CGuiButton m_btMinimapZoom;

	// INIT & POP TEXTS

	public class CPopText
	{
		public string m_text;
		public Vector2 m_startPos;
		public float m_startTime;
		public Vector2 m_speed;
		public PopTextType m_type;

		public CPopText(string text, Vector2 pos, PopTextType type)
		{
			m_text = text;
			m_startPos = pos;
			m_type = type;
			m_startTime = Time.time;
			// Random drift of -2..1 horizontally and 4..5 vertically, since the int overload of
			// Random.Range excludes its maximum.
			m_speed = new Vector2(Random.Range(-2, 2), Random.Range(4, 6));
		}
	}

	private const float m_popTextDuration = 1f;
	public List<SScreenHud.CPopText> m_popTexts = new List<SScreenHud.CPopText>();
	int m_popTextCount;

	public void AddPopText(string text, Vector2 pos, PopTextType type)
	{
		m_popTexts.Add(new CPopText(text, pos, type));
		m_popTextCount++;
	}

	protected override void OnInit()
	{
		base.OnInit();
		m_guiHp.m_textColor = GColors.m_textWhite.Color;
		m_txtDevMode.m_textColor = GColors.m_textRed.Color;
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		ResetClockTextureIFN();
		// In multiplayer the help button sits further right (364 instead of 176).
		m_btHelp.m_x = (SOutgame.Mode.m_isMulti) ? 364 : 176;
	}

	void ResetClockTextureIFN()
	{
		// Night angle on each half of the face; the sector is mirrored about the vertical axis, so
		// its full arc is 2π·night/total. E.g. 60 s of night in a 240 s day gives π/4 each side, a
		// quarter of the face.
		float nightAngle = Mathf.PI * SOutgame.Params.m_nightDuration / SOutgame.Params.m_dayDurationTotal;
		// With no night, -1 is below every pixel angle (0..π), so the whole face uses the day
		// colour.
		if (SOutgame.Params.m_nightDuration <= 0f)
			nightAngle = -1;
		// OnUpdate calls this every frame, so the 120×120 per-pixel rebuild runs only when the
		// angle changes.
		if (nightAngle == m_clockNightAngle)
			return;
		m_clockNightAngle = nightAngle;

		int baseRadius = 60;
		Texture2D tx = new Texture2D(baseRadius * 2, baseRadius * 2, TextureFormat.ARGB32, false);
		for (int x = 0; x < tx.width; x++)
			for (int y = 0; y < tx.height; y++)
			{
				Color32 color = new Color(0f, 0f, 0f, 0f);
				float length = new Vector2(x - baseRadius, y - baseRadius).magnitude;
				if (length < baseRadius)
				{
					// Angle from the bottom of the texture, 0 straight down and π straight up, the
					// same on both halves because of Abs.
					float angle = Mathf.Atan2(y - baseRadius, Mathf.Abs(x - baseRadius)) + Mathf.PI * 0.5f;
					// Night colour below the night angle, then three 0.1-radian transition bands,
					// then the day colour.
					color = (angle < nightAngle) ? new Color32(43, 40, 88, 255) :
						(angle < nightAngle + 0.1f) ? new Color32(163, 62, 135, 255) :
						(angle < nightAngle + 0.2f) ? new Color32(252, 113, 108, 255) :
						(angle < nightAngle + 0.3f) ? new Color32(253, 153, 118, 255) :
						new Color32(254, 190, 149, 255);
					// The outer 15% of the radius forms a darker rim: each channel moves halfway
					// to max(0, 2c-255), e.g. 200 goes to 145, giving 172.
					if (new Vector2(x - baseRadius, y - baseRadius).magnitude > 0.85 * baseRadius)
					{
						color.r = (byte)Mathf.Lerp(color.r, Mathf.Clamp(-255 + 2 * color.r, 0, 255), 0.5f);
						color.g = (byte)Mathf.Lerp(color.g, Mathf.Clamp(-255 + 2 * color.g, 0, 255), 0.5f);
						color.b = (byte)Mathf.Lerp(color.b, Mathf.Clamp(-255 + 2 * color.b, 0, 255), 0.5f);
					}
				}
				tx.SetPixel(x, y, color);
			}

		tx.Apply();
		m_bmpClock.m_sprite = Sprite.Create(tx, new Rect(0f, 0f, tx.width, tx.height), new Vector2(0.5f, 0.5f));
	}

	protected override void OnDeactivate()
	{
		m_popTexts.Clear();
	}

	// UPDATE

	protected override void OnUpdate()
	{
		ResetClockTextureIFN();
		CInventory inventory = SItems.GetMyInventory();
		List<CStack> items = SItems.GetMyInventoryItems();
		
		// Minimap
		bool isMapDisplayed = inventory.GetBestActiveOfGroup("Minimapper") != null && !SScreenCrafting.IsOpen() && !m_hideUIOption;
		m_guiMinimapCoords.SetVisible(isMapDisplayed);
		m_btMinimapZoom.SetVisible(isMapDisplayed);
		if (isMapDisplayed)
		{
			Rect r = new Rect(m_guiMinimapAnchor.GetRect().center.x - SMinimap.MinimapView_GuiSize.x / 2f, 
				m_guiMinimapAnchor.GetRect().center.y - SMinimap.MinimapView_GuiSize.y / 2, SMinimap.MinimapView_GuiSize.x, SMinimap.MinimapView_GuiSize.y);
			CMesh<CMeshQuad>.Get(this, false).DrawGui(r, SSingleton<SMinimap>.Inst.MinimapRenderTx);
			CMeshSprite.DrawGuiSpliced(this, false, new Rect(r.x - 5, r.y - 5, r.width + 10, r.height + 10), GResources.m_spUiMinimapBorder.Sprite, GetColorAlphaModified(GColors.m_uiMinimapBorder.Color));

			// Minimap percentage
			int nbCellsDiscovered = 0;
			// Rows within 13 cells of the top and bottom of the grid are not counted.
			for (int yy = 13; yy < SWorld.Gs.y - 13f; yy++)
				nbCellsDiscovered += SSingleton<SWorldDll>.Inst.m_nbCellsMapped[yy];
			// Mapped cells as a percentage of the camera grid area, rounded to one decimal.
			float percent = SMisc.Round(100f * nbCellsDiscovered / (SWorld.GridRectCam.width * SWorld.GridRectCam.height), 1);

			// Minimap coords
			int2 coords = G.m_player.PosCell;
			// Coordinates and percent are folded into one change key, so the label is rebuilt only
			// when either changes.
			if (m_guiMinimapCoords.m_str.IsModified(SMisc.ConvertCoords(coords.x, coords.y) + (int)(1000000f * percent)))
				m_guiMinimapCoords.m_str.Set(percent + "%\n" + coords.x, ":", coords.y);

			// Zooming
			if (m_btMinimapZoom.IsClicked())
				SDataOptions.MinimapZoomed.Value = !SDataOptions.MinimapZoomed.Value;
			m_btMinimapZoom.SetText(SDataOptions.MinimapZoomed.Value ? "+" : "-", false);
		}

		// Needle
		m_bmpClock.SetVisible(!SGame.HideUI);
		m_bmpClockOver.SetVisible(!SGame.HideUI);
		m_bmpClockNeedle.SetVisible(!SGame.HideUI);
		m_bmpClockNeedle.m_angle = -Mathf.PI / 2 - GVars.m_clock * Mathf.PI * 2f;

		// Seconds until night, with the night centred on the end of the cycle; e.g. a 240 s day,
		// 60 s of night and clock 0.5 give 120 - 30 = 90.
		int timeUntilNight = Mathf.CeilToInt((1f - GVars.m_clock) * SOutgame.Params.m_dayDurationTotal - (0.5f * SOutgame.Params.m_nightDuration));
		// From 60 down to 50 seconds the clock and needle blink red, 0.2 s on and 0.2 s off.
		bool isCountDanger = timeUntilNight >= 50 && timeUntilNight <= 60 && Time.time % 0.4f < 0.2f;
		m_bmpClock.SetColor(isCountDanger ? new Color(1f, 0.4f, 0.4f) : Color.white);
		m_bmpClockNeedle.SetColor(isCountDanger ? new Color(1f, 0.4f, 0.4f) : Color.white);

		// Countdown
		m_txtWarning.SetVisible(timeUntilNight > 0 && timeUntilNight <= 60);
		m_txtWarning.SetText(SLoc.GetText("HUD_COUNTDOWN", false, timeUntilNight));
		m_txtWarning.m_textColor = (isCountDanger) ? new Color(1f, 0.4f, 0.4f) : GColors.m_textBlue.Color;
		m_txtDays.m_textColor = GColors.m_textBlack.Color;

		// Day
		m_txtDays.SetVisible(!SGame.HideUI);
		if (m_txtDays.m_str.IsModified(GVars.m_nbNightsSurvived))
			m_txtDays.SetText(SLoc.GetText("HUD_DAY", false, GVars.m_nbNightsSurvived + 1));
		m_txtDays.m_x = (GVars.m_clock < 0.5f) ? -38 : -106;
		m_txtDays.m_y = 72 + SOutgame.Mode.m_spriteClockYOffset;

		// Items
		int c = 0;
		// Walks the inventory from the end; only a device that is the best active one of its group
		// gets a slot, and each new slot is 56 units further left.
		for (int i = items.Count - 1; i > 0; i--)
		{
			CItem_Device device = items[i].m_item as CItem_Device;
			if (device == null || SGame.HideUI || device != inventory.GetBestActiveOfGroup(device.m_groupId))
				continue;
			if (m_guiItemsPassive.Count <= c)
			{
				m_guiItemsPassive.Add(new CGuiItem(this, m_guiRoot, EAnchor.UpperRight, -240 - 56 * c, -25, EAnchor.Center));
				m_guiItemsPassive[c].m_isBackVisible = false;
			}
			m_guiItemsPassive[c].SetStack(items[i], true, false, true);
			// Seconds left, from last use plus duration minus simulation time, rounded up.
			m_guiItemsPassive[c].SetTxtAdditionnal(Mathf.CeilToInt(device.GetMyVars().TimeLastUse + device.m_duration - GVars.SimuTime));
			c++;
		}
		// Slots beyond this frame's count stay allocated but hidden.
		for (int i = c; i < m_guiItemsPassive.Count; i++)
			m_guiItemsPassive[i].SetVisible(false);

		// Menu
		m_btMenu.SetVisible(!SGame.HideUI && SGame.Playing);
		m_btHelp.SetVisible(!SGame.HideUI && SGame.Playing);
		if (m_btMenu.IsClicked())
			SSingletonScreen<SScreenPause>.Inst.Activate();
		// Escape closes the network panel, else crafting, else the inventory, and opens the pause
		// menu only when none of these is open.
		if (SInputs.IsEscapePressedInScreen(this))
		{
			if (SScreenHudNetwork.IsPanelOpen())
				SScreenHudNetwork.Close();
			else if (SScreenCrafting.IsOpen())
				SScreenCrafting.Close();
			else if (SSingletonScreen<SScreenInventory>.Inst.IsOpen())
				SSingletonScreen<SScreenInventory>.Inst.Open();
			else
				SSingletonScreen<SScreenPause>.Inst.Activate();
		}
		if (SInputs.hideUI.IsKeyDown())
			m_hideUIOption = !m_hideUIOption;

		// Quick save
		if (SInputs.qsave.IsKeyDown() && SSingleton<SGame>.Inst.CheckSave())
		{
			SGameStartEnd.SaveGame(SDataSave.SaveType.QuickSave);
		}

		// Quick load
		if (SInputs.qload.IsKeyDown() && SGame.Playing)
		{
			// Clients cannot quick-load and get a red message instead.
			if (!SNetwork.IsClient())
				SGameStartEnd.LoadGame(SOutgame.Mode.m_name);
			else
				SSingletonScreen<SScreenMessages>.Inst.AddMessage(SLoc.GetText("MESSAGE_CANNOT_SAVE_CLIENT"), SScreenMessages.MessageType.Red, Vector2.up * 300f);
		}

		// Help
		if (SInputs.help.IsKeyDown() && !IsInputLocked() || m_btHelp.IsClicked())
			SSingletonScreen<SScreenHelp>.Inst.Activate();
		// Until help has been viewed once, the button is highlighted for half of every second.
		m_btHelp.m_isHighlighted = !SDataOptions.HelpViewed && (SMain.TimeFrame % 1 < 0.5f);

		// Items and units
		for (int i = items.Count - 1; i > 0; i--)
			if (items[i] != null)
				items[i].m_item.OnDisplayHud(this);
		for (int u = 0; u < SUnits.Units.Count; u++)
			if (SUnits.Units[u] != null && SUnits.Units[u].IsAlive())
				SUnits.Units[u].OnDisplayHud(this);

		// Remove old texts
		m_popTexts.RemoveAll(x => Time.time > x.m_startTime + m_popTextDuration);
		for (int i = 0; i < m_popTexts.Count; i++)
		{
			float lerp = Mathf.Clamp01((Time.time - m_popTexts[i].m_startTime) / m_popTextDuration);
			// Arc path: drift by speed, then drop by 7·lerp² units; Bonus texts instead rise
			// straight up at 60% of their vertical speed.
			Vector3 textPos = m_popTexts[i].m_startPos + m_popTexts[i].m_speed * lerp - 7 * lerp * lerp * Vector2.up;
			if (m_popTexts[i].m_type == PopTextType.Bonus)
				textPos = m_popTexts[i].m_startPos + Vector2.up * m_popTexts[i].m_speed.y * lerp * 0.6f;
			Vector2 posGui = SMisc.WorldToGuiPoint(textPos);
			Color color = GetColorAlphaModified(new Color(0f, 0f, 0f, 2f - 2f * lerp));
			switch (m_popTexts[i].m_type)
			{
				// Alpha 2-2·lerp starts at 2, is 1 halfway and 0 at expiry.
				case PopTextType.Bonus: color = new Color(0f, 0.7f, 0f, 2f - 2f * lerp); break;
				case PopTextType.DamageOnPlayer: color = new Color(1f, 0f, 0f, 2f - 2f * lerp); break;
				case PopTextType.DamageOnMonsters: color = new Color(1f, 0.5f, 0f, 2f - 2f * lerp); break;
				case PopTextType.Shield: color = SMisc.GetColor(0x5E9C98); break;
				default: color = new Color(1f, 1f, 1f, 2f - 2f * lerp); break;
			}
			color = GetColorAlphaModified(color);
			CMesh<CMeshText>.Get(this, false).DrawGui(m_popTexts[i].m_text, posGui, 25f, EAnchor.Center, color, CMeshText.FontFamily.Outline, TextAlignment.Center, false);
		}

		// Misc
		m_txtDevMode.SetVisible(SDebug.IsDevMode() && !SGame.HideUI);
	}

	float m_hpDelayed; // health bar progression is delayed a bit each frame
	/// <summary>
	/// Angle the clock texture was last built for; it starts at 0, which a positive night never
	/// gives and no night turns into -1, so the first call builds the texture.
	/// </summary>
	float m_clockNightAngle;

	protected override void OnPostUpdate()
	{
		base.OnPostUpdate();
		if (G.m_player == null)
			return;

		// Health bar
		m_hpDelayed = Mathf.MoveTowards(m_hpDelayed, G.m_player.GetHp(), G.m_player.GetHpMax() * SMain.DeltaTimeFrame * 0.1f);
		m_guiHpBack.SetVisible(!SGame.HideUI);
		m_guiHp.SetVisible(!SGame.HideUI);
		if (m_guiHp.IsVisible())
		{
			int hp = Mathf.CeilToInt(G.m_player.GetHp());
			if (m_guiHp.m_str.IsModified(hp))
				m_guiHp.m_str.Set(SResources.GetCachedText("{1}/{2}", hp, G.m_player.GetHpMax()));

			// Both bars start 32 units in from the back's left edge and share the remaining width
			// in proportion to HP.
			float hpSpaceLeft = 32f;

			Rect r = m_guiHpBack.GetRect();
			// The transparent bar at the delayed HP is drawn first, then the front bar at current
			// HP, so after damage the lost part stays visible until m_hpDelayed catches up.
			r = new Rect(r.x + hpSpaceLeft, r.y, (r.width - hpSpaceLeft) * m_hpDelayed / G.m_player.GetHpMax(), r.height);
			CMesh<CMeshSprite>.Get(this, false).DrawGui(r, GResources.m_spUiHpBarTransparent.Sprite, Color.white);
			r = m_guiHpBack.GetRect();
			r = new Rect(r.x + hpSpaceLeft, r.y, (r.width - hpSpaceLeft) * G.m_player.GetHp() / G.m_player.GetHpMax(), r.height);
			CMesh<CMeshSprite>.Get(this, false).DrawGui(r, GResources.m_spUiHpBarFront.Sprite, Color.white);
		}
	}

	public enum PopTextType
	{
		DamageOnPlayer,
		DamageOnMonsters,
		Bonus,
		Craft,
		Shield
	}
}
