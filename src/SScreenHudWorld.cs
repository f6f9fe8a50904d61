/*
 * Draws world-anchored HUD overlays every frame while the local player exists. These include air
 * and jetpack bars, health bars for players, monsters and damaged defense blocks in view, and
 * other players' names pinned to the screen edge when off screen. It also draws chat text above
 * units, teleporter link arrows, use and mode hints on the activable item, the ship AI message
 * bubble and the rocket countdown. ShowShipMessage stores the text and timing that OnUpdate later
 * reads to fade the bubble in and out. The chat text comes from the last-chat fields that
 * SScreenHudChat writes on each player.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class SScreenHudWorld : SSingletonScreen<SScreenHudWorld>
{
	const float m_shipTextWidth = 350;
	float m_shipTextHeight;
	string m_shipText = string.Empty;
	float m_shipTextStartTime = float.MinValue;
	float m_shipTextDuration = 1;
	bool m_shipTextAlreadyTold = false;
	public Sprite m_spShipMessages;
	public Sprite m_spShipMessagesTold;

	//====================================================================================================================
	public void ShowShipMessage(string textId, float duration, bool alreadyTold)
	{
		m_shipTextStartTime = GVars.SimuTime;
		m_shipTextDuration = duration;
		// Word wrapping also returns the wrapped height, which OnUpdate adds to the bubble's
		// height.
		m_shipText = CMesh<CMeshText>.Get(this).WordWrapGuiText(m_shipTextWidth, out m_shipTextHeight, SLoc.GetText(textId), 20, EAnchor.UpperCenter, FontStyle.Normal, TextAlignment.Center);
		m_shipTextAlreadyTold = alreadyTold;
	}

	//====================================================================================================================
	protected override void OnInit() { }
	protected override void OnDeactivate() { }

	//====================================================================================================================
	protected override void OnUpdate()
	{
		// With no local player, nothing is drawn, including other players' names and the monster
		// bars.
		if(G.m_player == null)
			return;

		// Player energy
		float energy = G.m_player.GetAir();
		if(energy < 0.9f && !SGame.CinematicNoUINorSave)
		{
			// Above 20% the bar is steady. At or below 20% it blinks, on for 0.25 of every 0.5
			// seconds.
			if((energy > 0.2f) || ((Time.time % 0.5f) < 0.25f))
			{
				if(G.m_player.IsAlive() && !SScreenHud.m_hideUIOption)
				{
					Vector2 pos = G.m_player.Pos + Vector2.up * 1.1f;
					CMesh<CMeshSprite>.Get("Units").Draw(pos, new Vector2(1.04f, 0.15f), GResources.m_spUiWhite.Sprite, Color.black);
					// The fill is energy wide and shifted left by (1-energy)*0.5, so its left edge
					// stays at pos.x-0.5. For example, energy 0.6 gives width 0.6 centred at
					// pos.x-0.2.
					CMesh<CMeshSprite>.Get("Units").Draw(pos - Vector2.right * (1-energy) * 0.5f, new Vector2(energy, 0.11f), GResources.m_spUiWhite.Sprite, GColors.m_uiButtonPressed.Color);
				}
			}
		}

		// Player jetpack energy
		float energyJetpack = G.m_player.GetJetpackEnergy();
		// This bar needs an active jetpack in the inventory. It uses the same position as the air
		// bar and is drawn after it.
		if(energyJetpack < 1 && !SGame.CinematicNoUINorSave && G.m_player.IsAlive() 
			&& SItems.GetMyInventory().GetBestActiveOfGroup("Jetpack") != null
			&& !SScreenHud.m_hideUIOption)
		{
			Vector2 pos = G.m_player.Pos + Vector2.up * 1.1f;
			CMesh<CMeshSprite>.Get("Units").Draw(pos, new Vector2(1.04f, 0.15f), GResources.m_spUiWhite.Sprite, Color.black);
			CMesh<CMeshSprite>.Get("Units").Draw(pos - Vector2.right * (1-energyJetpack)*0.5f, new Vector2(1f*energyJetpack, 0.11f), GResources.m_spUiWhite.Sprite, new Color(1, 0.8f, 0));
		}

		// Show player text and HP
		for(int i=0 ; i<SUnits.Units.Count ; ++i)
		{
			CUnitPlayer unit = SUnits.Units[i] as CUnitPlayer;
			if(unit == null)
				continue;

			// HP
			float hp = unit.GetHp() / unit.GetHpMax();
			// A player's health bar appears only below 30% and blinks, drawn for 0.2 of every 0.4
			// seconds.
			if(hp < 0.3f && !SGame.CinematicNoUINorSave && (((Time.time % 0.4f) < 0.2f) && unit.IsAlive()))
			{
				Vector2 pos = unit.Pos + Vector2.up * 1.3f;
				CMesh<CMeshSprite>.Get("Units").Draw(pos, new Vector2(1.04f, 0.15f), GResources.m_spUiWhite.Sprite, Color.black);
				CMesh<CMeshSprite>.Get("Units").Draw(pos - Vector2.right * (1-hp) * 0.5f, new Vector2(hp, 0.11f), GResources.m_spUiWhite.Sprite, Color.red);
			}

			// Show name
			CPlayer player = unit.GetPlayer();
			// Names are drawn only for other players' units that are alive, visible and not in the
			// character screen.
			if(!SGame.CinematicNoUINorSave && !player.IsMe() && unit.IsAlive() && !unit.IsInvisible() && !unit.IsInCharacterScreen())
			{
				Vector2 pos = unit.Pos + Vector2.up * 1.4f;

				// Clamp screen borders
				Rect rectScreen = SGame.GetRectAroundScreenF(new Vector2(-0.01f, -0.01f));
				EAnchor anchor = EAnchor.LowerCenter;
				if(!rectScreen.Contains(pos))
				{
					// When the name's spot is off screen, the segment from it toward a point 1.4
					// above the camera is cut against the screen rectangle. A zero result means no
					// crossing, and the name keeps its original spot.
					Vector2 posT = SMiscCols.CheckCol_SegmentRect(pos, (Vector2)G.m_cameraWorld.transform.position+Vector2.up*1.4f, rectScreen);
					if(posT != Vector2.zero)
					{
						pos = posT;
						// The edge that was hit is found within 0.1 and chooses the anchor, so the
						// text lies inside the screen. A hit on the bottom edge keeps LowerCenter.
						if(Mathf.Abs(posT.x-rectScreen.x) < 0.1f)
							anchor = EAnchor.MiddleLeft;
						else if(Mathf.Abs(posT.x-rectScreen.xMax) < 0.1f)
							anchor = EAnchor.MiddleRight;
						else if(Mathf.Abs(posT.y-rectScreen.yMax) < 0.1f)
							anchor = EAnchor.UpperCenter;
					}
				}

				// Convert to GUI pos
				pos = SMisc.WorldToGuiPoint(pos);

				// Moused over
				bool hasMouse = false;
				CGuiItem dragItem = SSingletonScreen<SScreenInventory>.Inst.GetDragItem();
				// The name is near the mouse when it is within 30 GUI units of the label or within
				// 1 world unit of the unit's centre. This check only counts while a non-empty item
				// stack is being dragged.
				if(((pos - SOutgame.MouseGuiPos).magnitude < 30) || ((unit.PosCenter - SGame.MouseWorldPos).magnitude < 1))
				{
					if(dragItem != null && dragItem.m_stack != null && dragItem.m_stack.m_item != null && dragItem.m_stack.m_nb > 0)
					{
						player.m_mouseOverLastTime = Time.frameCount;
						// The dragging time is written elsewhere. Accepting the previous frame as
						// well keeps the highlight from flickering when that write happens later
						// in the frame.
						if(player.m_mouseOverDraggingLastTime >= Time.frameCount-1) // One more frame
							hasMouse = true;
					}
				}

				CMesh<CMeshText>.Get(this).DrawGui(player.m_name, new Vector2(pos.x, pos.y), hasMouse ? 20 : 15,
					anchor, hasMouse ? GColors.m_textWhite.Color : GColors.m_textBlue.Color, CMeshText.FontFamily.Outline, TextAlignment.Center);
			}

			// Chat show
			if(!SGame.CinematicNoUINorSave && player.m_lastChat != string.Empty && Time.time < player.m_lastChatTime + 15)
			{
				Vector2 pos = unit.Pos + Vector2.up * 1.8f;
				pos = SMisc.WorldToGuiPoint(pos);
				CMesh<CMeshText>.Get(this).DrawGui(player.m_lastChat, new Vector2(pos.x-1.5f, pos.y+1.5f), 20, EAnchor.LowerCenter,
					GColors.m_textBlueLight.Color, CMeshText.FontFamily.Outline, TextAlignment.Center);
			}
		}

		// HP (monsters)
		for(int i=0 ; i<SUnits.Units.Count ; ++i)
		{
			CUnitMonster unit = SUnits.Units[i] as CUnitMonster;
			if(unit == null)
				continue;

			// HP
			if(unit.IsAlive() && unit.GetHp() < unit.GetHpMax()-0.01f)
			{
				float hp = unit.GetHp() / unit.GetHpMax();
				Vector2 size = unit.UDesc.m_size;
				Vector2 pos = unit.Pos + Vector2.up * (size.y+0.2f);
				CMesh<CMeshSprite>.Get("Units").Draw(pos, new Vector2(size.x+0.04f, 0.15f), GResources.m_spUiWhite.Sprite, Color.black);
				// The bar scales with the monster's width. For example, size.x 2 and hp 0.5 give a
				// fill of width 1 shifted left by 0.5.
				CMesh<CMeshSprite>.Get("Units").Draw(pos - Vector2.right * (size.x-size.x*hp) * 0.5f, new Vector2(size.x*hp, 0.11f), GResources.m_spUiWhite.Sprite, Color.red);
			}
		}

		// Show forge resource HP
		int2 boundMin = new int2(Mathf.Max(0, Mathf.FloorToInt(G.m_camMin.x)-1) , Mathf.Max(0, Mathf.FloorToInt(G.m_camMin.y)-1));
		// The cell range covers the camera view plus a margin, clamped to the grid. The loops
		// exclude the upper bound.
		int2 boundMax = new int2(Mathf.Min(SWorld.Gs.x-1, Mathf.FloorToInt(G.m_camMax.x)+2) , Mathf.Min(SWorld.Gs.y-1, Mathf.FloorToInt(G.m_camMax.y)+2));

		for(int x=boundMin.x ; x<boundMax.x ; ++x)
		{
			for(int y=boundMin.y ; y<boundMax.y ; ++y)
			{
				CItem_Defense item = SWorld.Grid[x, y].GetContent() as CItem_Defense;
				if(item == null)
					continue;
				// Undamaged cells, whose health equals the item's maximum, get no bar.
				if(SWorld.Grid[x, y].m_contentHP == item.m_hpMax)
					continue;

				float hp = ((float)SWorld.Grid[x, y].m_contentHP / (float)item.m_hpMax);
				Vector2 size = Vector2.one;
				Vector2 pos = new Vector2(x+0.5f, y+size.y+0.1f);
				CMesh<CMeshSprite>.Get("Units").Draw(pos, new Vector2(size.x+0.04f, 0.15f), GResources.m_spUiWhite.Sprite, Color.black);
				CMesh<CMeshSprite>.Get("Units").Draw(pos - Vector2.right * (size.x-size.x*hp) * 0.5f, new Vector2(size.x*hp, 0.11f), GResources.m_spUiWhite.Sprite, Color.red);
			}
		}

		// Show teleporters links (HUD)
		if(CItem_MachineTeleport.TeleportersPos.Count > 0)
		{
			List<int2> teleportersPos = CItem_MachineTeleport.TeleportersPos;

			// Show teleporter arrow
			CAssetSprite spTeleporter = SResources.GetSprite("particles/particles", "forces_arrow_head");

			// The first teleporter is the source, and an arrow runs from it to each of the others.
			Vector2 srcPos = (Vector2)teleportersPos[0] + Vector2.one * 0.5f;
			for(int i=1 ; i<teleportersPos.Count ; ++i)
			{
				Vector2 dir = (Vector2)(teleportersPos[i] - teleportersPos[0]);
				Vector2 arrowPos = CItem_MachineTeleport.GetTeleportersArrowPos(i);
				float angleZ = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
				// The length is shortened by 1 and the line is centred between the two points. A
				// second, 0.05 smaller line drawn over the black one leaves a thin outline.
				float length = (arrowPos-srcPos).magnitude-1;
				float width = 0.1f;
				Vector2 midPos = srcPos + ((arrowPos-srcPos) / 2);
				// The link colour shows whether the destination cell is powered.
				Color col = (SWorld.Grid[teleportersPos[i].x, teleportersPos[i].y].IsPowered())
					? GColors.m_uiTeleportOn.Color : GColors.m_uiTeleportOff.Color;
				CMesh<CMeshSprite>.Get("World").Draw(midPos, new Vector2(length, width), GResources.m_spUiWhite.Sprite, Color.black, angleZ);
				CMesh<CMeshSprite>.Get("World").Draw(midPos, new Vector2(length-0.05f, width-0.05f), GResources.m_spUiWhite.Sprite, col, angleZ);
				CMesh<CMeshSprite>.Get("World").Draw(arrowPos-dir.normalized*0.5f, 1, spTeleporter.Sprite, col, angleZ);
			}
		}

		// Activable item
		Vector2 activableItemPos = SItems.ActivableItemPos;
		// A zero position means there is no activable item.
		if(activableItemPos != Vector2.zero && !SGame.HideUI)
		{
			Vector2 guiPos = SMisc.WorldToGuiPoint(activableItemPos - Vector2.one * 0.5f);

			// Whenever any teleporter exists, the use hint is shown and the mode hint is
			// suppressed.
			bool hasTeleporter = CItem_MachineTeleport.TeleportersPos.Count > 0;

			// Has activable
			bool hasActivable = hasTeleporter || (activableItemPos == SShipAI.GetAiPos()) || (SItems.ActivableItem != null && SItems.ActivableItem.m_isActivable);

			// Has mode change
			bool hasModeChange = !hasTeleporter && ((activableItemPos == SShipAI.GetAiPos() && SShipAI.DroneUnit != null) || (SItems.ActivableItem != null && SItems.ActivableItem.m_isModeChangeable));

			// The font is smaller when both hints share the spot. The mode hint is drawn 20 units
			// to the right of the use hint.
			int font = (hasModeChange && hasActivable) ? 15 : 20;
			if(hasActivable)
			{
				CMesh<CMeshText>.Get(this).DrawGui(SLoc.GetText("USE_TIPS"), guiPos,
					font, EAnchor.LowerLeft, GColors.m_textRed.Color, CMeshText.FontFamily.Outline, TextAlignment.Center);
			}
			if(hasModeChange)
			{
				CMesh<CMeshText>.Get(this).DrawGui(SLoc.GetText("MODE_TIPS"), guiPos + Vector2.right*20,
					font, EAnchor.LowerLeft, GColors.m_textRed.Color, CMeshText.FontFamily.Outline, TextAlignment.Center);
			}
		}

		// Ship message
		float timeShipText = (GVars.SimuTime-m_shipTextStartTime);
		if(timeShipText > 0 && timeShipText < m_shipTextDuration)
		{
			// The alpha rises over the first third of a second and falls over the last third. For
			// example, with duration 4, t=0.1 gives 0.3 and t=2 gives 1.
			float alphaShipText = Mathf.Clamp01(timeShipText*3) * Mathf.Clamp01((m_shipTextDuration-timeShipText)*3);
			Vector2 shipPos = SMisc.WorldToGuiPoint(SShipAI.GetAiPos());
			// The bubble is 360 wide, placed 50 left of and 30 above the ship's screen point, with
			// a height of 27 plus the wrapped text height.
			Rect rectShipText = new Rect(shipPos.x-50, shipPos.y+30, 360, 20+7+m_shipTextHeight);

			float col = 1;
			CMeshSprite.DrawGuiSpliced(this, false, rectShipText, m_shipTextAlreadyTold ? m_spShipMessagesTold : m_spShipMessages, new Color(col, col, col, alphaShipText*0.7f));

			// Text
			Vector2 pos = new Vector2(rectShipText.x+0.5f*rectShipText.width, rectShipText.yMax-5);
			col = 0;
			// The text is black. A message already told uses a fainter alpha factor, 0.25 instead
			// of 0.7.
			CMesh<CMeshText>.Get(this).DrawGui(m_shipText, pos, 20, EAnchor.UpperCenter, new Color(col, col, col, alphaShipText * (m_shipTextAlreadyTold ? 0.25f : 0.7f)),
				CMeshText.FontFamily.Normal, TextAlignment.Center);
		}

		// Cinematic for rocket
		int rocketCount = -1;
		// The progress runs from 0 to 1 over half the preparation time and is clamped at 1.
		float coeffCinematicRocket = Mathf.Clamp01((GVars.SimuTime - GVars.m_cinematicRocketStepStartTime) / (SOutgame.Params.m_rocketPreparationDuration/2));
		if(GVars.m_cinematicRocketStep == GVars.RocketStep.Count0_50)
			rocketCount = (int)(50 * coeffCinematicRocket);
		else if(GVars.m_cinematicRocketStep == GVars.RocketStep.Count50_Wait)
			rocketCount = 50;
		else if(GVars.m_cinematicRocketStep == GVars.RocketStep.Count50to100)
			rocketCount = (int)(50+1 + 49 * coeffCinematicRocket);
		// Any other step leaves the count at -1, so nothing is drawn.
		if(rocketCount >= 0)
		{
			Vector2 countPos = SMisc.WorldToGuiPoint(GVars.m_cinematicRocketPos + Vector2.up*0.75f);
			int nbPlayersNotIn = 0;
			for(int i=0 ; i<SNetwork.Players.Count ; ++i)
			{
				CPlayer player = SNetwork.Players[i];
				// Only players who have a unit and are not in the rocket top are counted as
				// missing.
				if(player.HasUnitPlayer())
					if(!GItems.rocketTop.GetVars(player).IsInRocketTop)
						++nbPlayersNotIn;
			}
			// During the wait step, the plural text is chosen when more than one player is
			// missing.
			string countStr = SLoc.GetText(GVars.m_cinematicRocketStep == GVars.RocketStep.Count50_Wait ? ((nbPlayersNotIn>1)?"ROCKET_50P2":"ROCKET_50P") : "ROCKET_XXP",
				false, rocketCount, nbPlayersNotIn);
			CMesh<CMeshText>.Get(this).DrawGui(countStr, countPos, 20, EAnchor.LowerCenter, GColors.m_textRed.Color, CMeshText.FontFamily.Outline, TextAlignment.Center);
		}
	}
}
