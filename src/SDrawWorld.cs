/*
 * Draws the visible part of the world on each update. A cell window is taken from the camera
 * bounds, padded and clamped to the grid, and layers are drawn in a fixed order: backgrounds, ship
 * and clouds, background surfaces and backwalls, wires, cell objects, rocket cinematic, units,
 * pickups, projectiles, water and lava, lightning, foreground surfaces with grass and foreground
 * objects, front particles, an optional electricity overlay, halos and mist. Stacking leans on the
 * shared counter SDisplay.m_sortingOrder, which DrawCellsTiles raises by 2000 per call and which
 * water meshes and bullet trails take values from. Players are built from stacked tiles, and
 * counts of fires, falls, rain and lava gathered while drawing drive looped sounds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SDrawWorld : SSingleton<SDrawWorld>
{
	/// <summary>
	/// Four-corner buffer reused for every water and lava quad in DrawWater, filled bottom-left,
	/// top-left, top-right, bottom-right before each DrawTextureQuad, so no array is created per
	/// cell.
	/// </summary>
	private Vector2[] m_waterPosTemp = new Vector2[4];

	//
	// Player display
	//

	private CMeshSprite GetPlayerSprite(bool isForUI = false) {
		// UI drawing goes to the mesh of the character screen and world drawing to the shared
		// "Units" mesh; each call in DrawSpecificPlayer asks again rather than caching the result.
		return isForUI ? CMeshSprite.Get(SScreenCharacter.Inst) : CMeshSprite.Get("Units");		
	}		

	/// <summary>
	/// Builds a player from layered tiles in back-to-front order: back arm, body, armor, jetpack,
	/// in-object particles, held item, front arm, head skin, eyes, hair, shield.
	/// </summary>
	public void DrawSpecificPlayer(CUnitPlayer player, Vector2 pos, CTile anim, float frame, bool isForUI = false)
	{
		// Nothing is drawn for other players shown in the character screen, for a player inside
		// the rocket top, or while respawn-invincible during the second half of each 0.4 s period
		// (at Time.time 1.3 the phase is 0.1 and the player shows; at 1.5 it is 0.3 and it is
		// hidden), which makes it blink.
		if ((player.IsInCharacterScreen() && !player.GetPlayer().IsMe()) ||
			player.IsRespawnInvincible() && Time.time % 0.4f > 0.2f ||
			GItems.rocketTop.GetVars(player).IsInRocketTop) {
			return;
		}

		// Stealth takes priority over invisibility; this alpha is used for body, armor, jetpack
		// and held item and is copied into the hair, eye and cloth colours.
		float playerAlpha = player.IsStealth() ? 0.5f : player.IsInvisible() ? 0.1f : 1;
		CUnitPlayer.CDesc desc = player.UDesc;

		CPlayer owner = SNetwork.GetPlayer(player);
		CInventory inv 			= owner.m_inventory;
		bool isFemale 			= owner.m_skinIsFemale;
		bool facingRight		= player.IsFacingRight();

		Color hairColor 		= owner.m_skinColorHair; hairColor.a = playerAlpha;
		// The stored style is shifted down by one, so a stored 0 becomes -1 and skips every hair
		// draw below, while a stored 3 selects hair tile 2.
		int hairStyle			= owner.m_skinHairStyle-1;
		Color eyesColor			= owner.m_skinColorEyes; eyesColor.a = playerAlpha;
		// Skin value maps tint brightness into 0.3..1.0: 0 gives 0.3, 0.5 gives 0.65, 1 gives 1.0;
		// this grey is used for arms and head skin.
		float brightness 		= 0.3f + 0.7f * owner.m_skinColorSkin;
		Color clothColor		= new Color(brightness, brightness, brightness, playerAlpha);

		// Dead pose: arms, body, head and hair are taken from run frame 4 (head tile 0), moved 0.3
		// down and back along the facing side, and rotated by the same angle; nothing else is
		// drawn for a dead player.
		if (!player.IsAlive()) {

			// 1.1 × π/2 is about 1.73, signed by facing so the body tips over toward its back.
			float angle = 1.1f * (facingRight ? Mathf.PI / 2 : -Mathf.PI / 2);

			GetPlayerSprite(isForUI).DrawTile(desc.GetAnimArm(desc.m_anims.m_run, true, isFemale), 4, pos + new Vector2(facingRight ? -0.2f : 0.2f, -0.3f) ,
							!facingRight, angle, 1, clothColor, !isForUI);
			GetPlayerSprite(isForUI).DrawTile(desc.GetAnim(desc.m_anims.m_run, isFemale), 4, pos + new Vector2(facingRight ? -0.2f : 0.2f, -0.3f),
							!facingRight, angle, 1, 1, !isForUI);
			GetPlayerSprite(isForUI).DrawTile(desc.GetAnimArm(player.UDesc.m_anims.m_run, false, isFemale), 4, pos+ new Vector2(facingRight ? -0.2f : 0.2f, -0.3f), 
							!facingRight, angle, 1, clothColor, !isForUI);

			GetPlayerSprite(isForUI).DrawTile(desc.m_tileHeadSkinEyes, 0, pos+ new Vector2(facingRight ? -0.3f : 0.3f, -0.3f),
												!facingRight, angle, 1, clothColor, !isForUI);
			if (hairStyle >= 0) {
				GetPlayerSprite(isForUI).DrawTile(desc.m_tileHeadHairs, hairStyle, pos+ new Vector2(facingRight ? -0.3f : 0.3f, -0.3f),
												!facingRight, angle, 1, hairColor, !isForUI);
			}

			return;
		}

		CItem itemHold 					= player.GetItemHold();
		// Jetpack lookup is done once here and reused for the arm pose, the jetpack tile and the
		// flame particles.
		CItem_Device itemJetpack	= inv.GetBestActiveOfGroup("Jetpack", true);

		// Holding an item makes arms and head follow the aim side instead of the walking side.
		// Head angle is half the look angle when an item is held or aim agrees with facing, else
		// 0; arms and item take the full angle only with an item. With an item and a relative look
		// angle of 40, arms and item turn 40 and the head 20.
		bool aimingForward = player.GetLookingDirection().x >= 0;
		bool facingObject = (itemHold != null) ? aimingForward : facingRight;
		float armAngleRelative = (itemHold != null || aimingForward == facingRight) ? player.GetLookingAngleRelative() / 2.0f : 0.0f;
		float itemAngleRelative = (itemHold != null) ? player.GetLookingAngleRelative() : 0.0f;

		// On the character screen these four orientation values are passed by reference to the
		// screen, which can replace the ones computed from the player.
		if (isForUI)
			SSingletonScreen<SScreenCharacter>.Inst.GetAngles(ref facingRight, ref facingObject, ref armAngleRelative, ref itemAngleRelative);

		// Head offset starts 0.05 back from the side the upper body faces; in the run animation
		// this value is replaced, not added to.
		Vector2 playerHeadJiggle = Vector2.zero;
		playerHeadJiggle += Vector2.right * 0.05f * (facingObject ? -1 : 1);

		// Run bob: the head's vertical offset is interpolated between table entries at frame-0.5
		// and frame+0.5 and divided by the texture resolution. With frame 2.7 and 8 images,
		// entries 2 and 3 are blended at t = 2.2 % 1 = 0.2; a further 0.1 sideways toward the aim
		// side is added when aiming against the run direction.
		if (anim == desc.m_anims.m_run) {
			playerHeadJiggle = Vector2.up *
				Mathf.Lerp(G.m_tilePlayerHeadYOffsetRun[(int) (frame-0.5f) % anim.m_nbImages],
				G.m_tilePlayerHeadYOffsetRun[(int)(frame +0.5f) % anim.m_nbImages],
					 (frame -0.5f) % 1) / G.m_textureResolution;
			if (facingObject != facingRight)
				playerHeadJiggle += Vector2.right * 0.1f * (facingObject ? 1 : -1);
		}

		// Jump lifts the head 0.1, and frame 1 (falling, per DrawUnits) adds 0.05 toward the aim
		// side.
		if (anim == player.UDesc.m_anims.m_jump)
			playerHeadJiggle += Vector2.up*0.1f;
		if (anim == player.UDesc.m_anims.m_jump && frame == 1)
			playerHeadJiggle += Vector2.right * 0.05f * (facingObject ? 1 : -1);
			
		playerHeadJiggle -= Vector2.up*0.01f;

		// Arms and held item follow 80% of the head offset, and only when something is held.
		Vector2 playerHoldingJiggle = itemHold != null ? 0.8f * playerHeadJiggle : Vector2.zero;

		// First arm layer, drawn before the body so it sits behind it; fight pose when holding,
		// stand pose while rising in a jump with a jetpack, else the current animation.
		CTile animArm = desc.GetAnimArm(anim, true, isFemale);
		if (itemHold != null) {
			animArm = desc.GetAnimArm(desc.m_anims.m_fight, true, isFemale);
		}
		else if( itemJetpack != null && anim == desc.m_anims.m_jump ) {
			if( player.GetSpeed().y > 0 )
				animArm = desc.GetAnimArm(desc.m_anims.m_stand, true, isFemale);
		}
		GetPlayerSprite(isForUI).DrawTile(animArm, frame, pos+playerHoldingJiggle, !facingObject, itemAngleRelative, 1, clothColor, !isForUI);

		// In water the body and armor tilt by ±0.7 toward the facing side; arms, head and jetpack
		// are not tilted.
		float rotation = player.IsInWater() ? (facingRight ? -0.7f : 0.7f) : 0;
		GetPlayerSprite(isForUI).DrawTile(desc.GetAnim(anim, isFemale), frame, pos, !facingRight, rotation, 1, playerAlpha, !isForUI);
		// Armor tile depends on the current animation and the armor item's tile id, and shares
		// frame, flip and tilt with the body.
		CItem_Device equArmor = inv.GetBestActiveOfGroup("Armor", true);
		if (equArmor != null) {
			CTile armorTile = desc.GetAnimArmor(anim, equArmor.m_armorTileId, isFemale);
			GetPlayerSprite(isForUI).DrawTile(armorTile, frame, pos, !facingRight, rotation, 1, playerAlpha, !isForUI);
		}

		// Jetpack sits at half the head offset with no rotation; flame particles are emitted only
		// while it is switched on and working, behind the player, with a value of minus twice the
		// horizontal speed.
		if (itemJetpack != null) {
			GetPlayerSprite(isForUI).DrawTile(desc.GetAnim(desc.m_tileJetpack, isFemale),
				frame, pos+playerHeadJiggle/2.0f, !facingRight, 0, 1, playerAlpha, !isForUI);

			if (player.IsJetpackOn() && itemJetpack.IsJetpackWorking(player)) {
				SParticles.item_Jetpack.EmitAuto(pos + new Vector2(facingRight ? -0.3f : 0.3f,-0.3f),
					-player.GetSpeed().x*2);
			}
		}

		// This particle layer is drawn once per drawn player, after the jetpack and before the
		// held item and front arm.
		SSingleton<SParticles>.Inst.DrawParticles(CParticleGroup.Layer.InObjects);

		if (itemHold != null) {
			// Only devices and weapons have a held sprite; any other held item shows just the
			// fight arm pose.
			if (itemHold is CItem_Device || itemHold is CItem_Weapon) {
				GetPlayerSprite(isForUI).DrawTile(itemHold.m_tile, 0, pos+playerHoldingJiggle, !facingObject, itemAngleRelative, 1, playerAlpha, !isForUI);
			}
		}

		// Second arm layer, chosen by the same rules as the first but drawn after the held item so
		// it covers it.
		animArm = desc.GetAnimArm(anim, false, isFemale);
		if (itemHold != null) {
			animArm = desc.GetAnimArm(desc.m_anims.m_fight, false, isFemale);
		}
		else if( itemJetpack != null && anim == desc.m_anims.m_jump ) {
			if( player.GetSpeed().y > 0 )
				animArm = desc.GetAnimArm(desc.m_anims.m_stand, false, isFemale);
		}
		GetPlayerSprite(isForUI).DrawTile(animArm, frame, pos+playerHoldingJiggle, !facingObject, itemAngleRelative, 1, clothColor, !isForUI);

		// Head skin uses tile 0 with the cloth tint; eye layers 1 to 3 sit on the same offset and
		// rotation.
		CTile animEyes = desc.GetAnim(desc.m_tileHeadSkinEyes, isFemale);
		GetPlayerSprite(isForUI).DrawTile(animEyes, 0, pos+playerHeadJiggle + Vector2.up*0.1f , !facingObject,
			armAngleRelative, 1, clothColor, !isForUI);
		// Eye layers are skipped during the first 0.15 of every 3, 7.55 and 13.33 time units,
		// giving blinks at irregular intervals.
		if (SMain.TimeFrame % 3.0f > 0.15f && SMain.TimeFrame % 7.55f > 0.15f && SMain.TimeFrame % 13.33f > 0.15f) {
			// Eye shift follows the head angle over 30, signed by aim side and clamped to ±0.01:
			// 0.2 gives about 0.0067, 1 gives 0.01.
			float dy = Mathf.Clamp((facingObject ? 1 : -1) * armAngleRelative / 30.0f, -0.01f, 0.01f);
			GetPlayerSprite(isForUI).DrawTile(animEyes, 1, pos+playerHeadJiggle + Vector2.up*0.1f, !facingObject,
				armAngleRelative, 1, playerAlpha, !isForUI);
			GetPlayerSprite(isForUI).DrawTile(animEyes, 2, pos+playerHeadJiggle + Vector2.up*(0.1f + dy), !facingObject,
				armAngleRelative, 1, eyesColor, !isForUI);
			// Layer 3 uses alpha 1 regardless of stealth or invisibility.
			GetPlayerSprite(isForUI).DrawTile(animEyes, 3, pos+playerHeadJiggle + Vector2.up*(0.1f + dy), !facingObject,
				armAngleRelative, 1, 1, !isForUI);
		}
		if (hairStyle >= 0) {
			GetPlayerSprite(isForUI).DrawTile(desc.GetAnim(desc.m_tileHeadHairs, isFemale), hairStyle,
				pos+playerHeadJiggle + Vector2.up*0.1f, !facingObject, armAngleRelative, 1, hairColor, !isForUI);
		}

		// Shield alpha for G.m_player is remaining shield over capacity (custom value × max HP):
		// custom value 0.5 and 100 HP give capacity 50, so 25 left gives alpha 0.5; other players
		// get 1. Both shield sprites are centred on PosCenter, not on pos.
		CItem_Device itemShield = inv.GetBestActiveOfGroup("Shield", true);
		if (itemShield != null) {
			CItemVars itemVars = itemShield.GetVars(player);

			float shieldAlpha = player == G.m_player ? itemVars.ShieldValue / (itemShield.m_customValue * player.GetHpMax()) : 1.0f;
			GetPlayerSprite(isForUI).Draw(player.PosCenter, 1, SResources.GetSprite("particles/particles", "shield").Sprite,
				new Color(1, 1, 1, shieldAlpha), 0, true);

			// Impact flash lasts 0.3 s at alpha 1 - 5·dt, so it reaches 0 at 0.2 s, and is rotated
			// to the stored hit angle.
			float shieldHitDt = GVars.SimuTime - itemVars.ShieldLastHitTime;
			if (shieldHitDt < 0.3f) {
				GetPlayerSprite(isForUI).Draw(player.PosCenter, 1, SResources.GetSprite("particles/particles", "shield_impact").Sprite,
					new Color(1, 1, 1, 1 - 5 * shieldHitDt), itemVars.ShieldLastHitAngle, true);
			}
		}
	}

	/// <summary>
	/// Per-frame entry point that builds the visible cell window and calls every draw step in
	/// stacking order.
	/// </summary>
	protected override void OnUpdate()
	{
		SDebug.BeginFPS("\tSDrawWorld");

		// Camera bounds floored, padded 1 cell left/below and 2 right/above, clamped to [0, Gs-1].
		// Camera (10.3, 5.7)-(40.2, 25.1) on a 200×100 grid gives (9, 4)-(42, 27); loops stop
		// before gMax but read i+1 and j+1, which stay inside the clamp.
		int2 gMin = new int2(Mathf.Max(0, Mathf.FloorToInt(G.m_camMin.x)-1), Mathf.Max(0, Mathf.FloorToInt(G.m_camMin.y)-1));
		int2 gMax = new int2(Mathf.Min(SWorld.Gs.x-1, Mathf.FloorToInt(G.m_camMax.x)+2), Mathf.Min(SWorld.Gs.y-1, Mathf.FloorToInt(G.m_camMax.y)+2));

		// The first DrawCellsTiles call below (background mode) draws background surfaces and
		// backwalls before wires, objects and units; the second call after lightning draws content
		// surfaces, grass and foreground objects over them.
		CBackground.DrawBackgrounds(gMin, gMax);

		//
		// 0. Crash ship and Clouds
		//

		// crashed ship
		if (new Rect(gMin.x-10, gMin.y-10, gMax.x-gMin.x+20, gMax.y-gMin.y+20).Contains(SOutgame.Params.m_shipPos)) 
		{
			// Ship is drawn when inside the window grown 10 cells per side; the replacement sprite
			// is used after the game ends, otherwise the wreck plus its smoke particles.
			CMeshSprite.Get("World").Draw(SOutgame.Params.m_shipPos, 1,
				GVars.m_postGame ? GResources.m_spNewShip.Sprite : GResources.m_spCrashedShip.Sprite, Color.white, 0, true);

			if (!GVars.m_postGame) {
				SParticles.terrain_CrashedShip.EmitAuto(SOutgame.Params.m_shipPos, 0);
			}
		}

		// clouds
		Vector2 cloudPos = new Vector2(SGame.GetCloudPosX(), SOutgame.Params.m_rainY);
		// Cloud band spans the cloud radius on each side of the cloud x and 30 cells above and
		// below the rain height; particles appear only when it overlaps the grown window.
		Rect cloudRect = new Rect(cloudPos.x - SOutgame.Params.m_cloudRadius, cloudPos.y - 30, SOutgame.Params.m_cloudRadius * 2, 60);
		int rFrequency = 50;
		if (new Rect(gMin.x-10, gMin.y-10, gMax.x-gMin.x+20, gMax.y-gMin.y+20).Overlaps(cloudRect)) {

			if (cloudPos.x < SWorld.Gs.x-2) {
				// Integer Random.Range excludes its maximum, so offsets fall in -100..99
				// horizontally and -7..6 vertically.
				Vector2 cPos = cloudPos + new Vector2(UnityEngine.Random.Range(-100,100),UnityEngine.Random.Range(-7,7));
				SParticles.terrain_Clouds.EmitAtFrequency(cPos, rFrequency, false, 8, 0.8f, -5, 5, true);
			}
		}

		//
		// B. tiles
		//

		DrawCellsTiles(gMin, gMax, true);

		//
		// C. content
		//

		DrawElectricity(gMin, gMax, false);
		// Objects before units, then pickups and projectiles, then water last in this block, so
		// liquid covers everything drawn so far.
		DrawCellsContentObjects(gMin, gMax);
		DrawEndCinematic();
		DrawUnits();
		DrawPickups(gMin, gMax);
		DrawProjectiles(gMin, gMax);
		DrawWater(gMin, gMax);

		List<SItems.LightningStrike> lightningStrikes = SItems.Inst.LightningStrikes;
		for (int i=0;i<lightningStrikes.Count;i++) 
		{
			// Each strike is a sprite anchored at its end point, stretched toward the start and
			// faded out over 0.5 s since it was created.
			Sprite sprLight = SResources.GetSprite("particles/particles", "lightning1").Sprite;						
			Vector2 dv = lightningStrikes[i].m_startPos - lightningStrikes[i].m_endPos;
			Color col = new Color(1,1,1,1 - 1.0f*(GVars.SimuTime - lightningStrikes[i].m_simuTime)/0.5f);
			// Scale is distance × texture height / 220, so a 220-pixel-tall sprite gets a scale
			// equal to the distance.
			float length = dv.magnitude*sprLight.textureRect.height/220; // longueur image
			// Width scale 0.5 for small strikes and 2.0 for any other mode.
			Vector2 scale = new Vector2(lightningStrikes[i].m_mode == SItems.LightningStrikeMode.Small ? 0.5f : 2.0f, length);

			// atan2 in degrees minus 90 lines the sprite's vertical axis with the strike: a strike
			// straight down, dv = (0, 10), gives 0°; the last argument mirrors strikes depending
			// on the end x.
			CMeshSprite.Get("Storm").Draw(lightningStrikes[i].m_endPos, scale, sprLight, col,
				Mathf.Atan2(dv.y, dv.x)*Mathf.Rad2Deg-90, false, lightningStrikes[i].m_endPos.x*1000%2 == 0);
		}

		DrawCellsTiles(gMin, gMax);

		// Front particles come after the foreground tiles and before the wire overlay.
		SSingleton<SParticles>.Inst.DrawParticles(CParticleGroup.Layer.Front);

		CItemCell selectedItem = SItems.GetMyInventory().GetItemSelected() as CItemCell;
		if (selectedItem != null) {
			// The coloured wire overlay is shown only when the selected item is a wire or has an
			// electric value or outlet flags.
			if (selectedItem is CItem_MachineWire || selectedItem.m_electricValue != 0 || selectedItem.m_electricityOutletFlags != 0) {
				DrawElectricity(gMin, gMax, true);
			}
		}

		// A halo flashes at the strike midpoint for 0.1 s, size 3 for small strikes and 20
		// otherwise, with alpha 0.5 - 5·dt, which reaches 0 at 0.1 s.
		for (int i=0;i<lightningStrikes.Count;i++) {
			if (GVars.m_simuTimeD - lightningStrikes[i].m_simuTime < 0.1f) {
				CMeshSprite.Get("Storm").Draw((lightningStrikes[i].m_startPos + lightningStrikes[i].m_endPos)/2,
					Vector2.one * (lightningStrikes[i].m_mode == SItems.LightningStrikeMode.Small ? 3 : 20),
					GResources.m_spHalo.Sprite, new Color(1, 1, 1, 0.5f - 5 *(GVars.SimuTime - lightningStrikes[i].m_simuTime)));
			}
		}

		// Mist draws a static rain background over everything at up to 0.3 alpha, scaled by the
		// environment's begin/end smoothing value.
		if (SEnvironment.GetEnvironmentCurrent().m_mist) {
			// Particules rain are in a single mesh so stack order problems occur
			CBackground.DrawBackgroundStatic(gMin, gMax, CBackground.Type.StaticRain,
				new Color(1,1,1,0.3f*SEnvironment.GetEnvironmentCurrent().GetBeginEndSmoothingValue(5)), true);
		}

		SDebug.EndFPS("\tSDrawWorld");
	}
		
	/// <summary>
	/// Two passes over all units culled to the camera grown by 5 cells per side: the first calls
	/// OnDisplayWorld and draws defense cannons, the second picks an animation and draws players
	/// and monsters.
	/// </summary>
	void DrawUnits()
	{	
		for (int i=0;i<SUnits.Units.Count;i++) {
			CUnit unit = SUnits.Units[i];
			SMisc.Assert(unit != null);
			if (!new Rect(G.m_camMin.x - 5, G.m_camMin.y - 5,
									G.m_camMax.x - G.m_camMin.x + 10, G.m_camMax.y - G.m_camMin.y + 10).Overlaps(unit.RectCol))
				continue;
			unit.OnDisplayWorld();
			// Units are drawn half a cell above their stored position.
			Vector2 unitPos =  new Vector2(unit.Pos.x, unit.Pos.y + 0.5f);

			if (unit is CUnitDefense) {
				DrawSpecificDefenses(unitPos, unit as CUnitDefense);
			}
		}

		// Second loop to display defense cannon (we want player in front)
		for (int i=0;i<SUnits.Units.Count;i++) {
			CUnit unit = SUnits.Units[i];
			// Debug outline: red for network-controlled units, green for others; a network unit
			// whose last position update is older than 0.5 s blinks with a 0.4 s period.
			if (G.m_debugUnitNetworkControl) {
				if (!unit.IsNetworkControlled() ||
					!(GVars.SimuTime - unit.GetNetworkPosLastT() > 0.5f) ||
					!(Time.time %  0.4f < 0.2f)) {
					SMisc.DrawRect(unit.RectCol, unit.IsNetworkControlled() ? Color.red : Color.green, 0.0f);
				}
			}

			if (!new Rect(G.m_camMin.x - 5, G.m_camMin.y - 5,
				G.m_camMax.x - G.m_camMin.x + 10, G.m_camMax.y - G.m_camMin.y + 10).Overlaps(unit.RectCol))
				continue;

			CUnit.CDesc unitDesc = unit.UDesc;
			Vector2 unitPos =  new Vector2(unit.Pos.x, unit.Pos.y + 0.5f);
			// Animation runs at 10 frames per second with a per-unit phase of 100 × GetRand()
			// frames (0.37 adds 37 frames), so units do not animate in step.
			float frame = 10.0f*(Time.time + 10*unit.GetRand());
			// Default is the stand animation, or run for units without one.
			CTile anim = unitDesc.m_anims.m_stand != null ? unitDesc.m_anims.m_stand : unitDesc.m_anims.m_run;

			// Animation priority: dead, fight within 0.2 s of firing, jump when moving vertically
			// out of water, hurt within 0.1 s of a hit, then run when moving sideways, in water,
			// or a bird off the ground.
			if (!unit.IsAlive() && unitDesc.m_anims.m_dead != null) {
				anim = unitDesc.m_anims.m_dead;
				// Death frame advances 5 per second and stops on the last image: 0.5 s after death
				// on a 4-image strip gives 2.5, after 1 s it is held at 3; until the body hits the
				// ground the frame stays 0.
				frame = Mathf.Clamp((GVars.SimuTime - unit.GetDeathTime()) * 5.0f, 0, anim.m_nbImages-1);
				if (!unit.IsDeadAndHitGround())
					frame = 0;
			}
			else if (GVars.m_simuTimeD < unit.GetLastFireTime() + 0.2f && unitDesc.m_anims.m_fight != null) {
				anim = unitDesc.m_anims.m_fight;
				// Fight frame advances 10 per second; monsters with an even, positive number of
				// attacks left play it at 20 per second (0.15 s gives 3 instead of 1.5).
				frame = Mathf.Clamp((GVars.SimuTime - unit.GetLastFireTime()) * 10.0f, 0, anim.m_nbImages-1);

				if (unit is CUnitMonster) {
					int nbAttackLeft = ((CUnitMonster)unit).GetNbAttackLeft();
					if (nbAttackLeft > 0 && nbAttackLeft % 2 == 0) {
						frame = Mathf.Clamp((GVars.SimuTime - unit.GetLastFireTime()) * 20.0f, 0, anim.m_nbImages-1);
					}
				}
			}
			else if (unit.GetSpeed().y != 0 && !unit.IsInWater() && unitDesc.m_anims.m_jump != null) {
				anim = unitDesc.m_anims.m_jump;
				// Frame 0 while rising and 1 while falling; DrawSpecificPlayer reads frame 1 as
				// the falling pose.
				frame = unit.GetSpeed().y > 0 ? 0 : 1;
			}
			else if (unitDesc.m_anims.m_hurt != null && GVars.SimuTime - unit.GetLastHurtTime() < 0.1f) {
				anim = unitDesc.m_anims.m_hurt;
			}
			else if (unit.GetSpeed().x != 0 || unit.IsInWater() || (unit is CUnitBird && !unit.IsOnGround())) {
				if (unitDesc.m_anims.m_run != null) {
					anim = unitDesc.m_anims.m_run;
				}
			}

			// Defenses were drawn in the first pass; units that are neither player nor monster get
			// nothing here.
			if (unit is CUnitPlayer) {
				DrawSpecificPlayer(unit as CUnitPlayer, unitPos, anim, frame);
			}
			else if (unit is CUnitMonster) {
				(unit as CUnitMonster).Draw(unitPos, anim, frame);
			}
		}
	}

	/// <summary>
	/// Draws a defense cannon turned to its aim angle, pulled back briefly after firing.
	/// </summary>
	void DrawSpecificDefenses(Vector2 pos, CUnitDefense def) {

		CItem_Defense itemDef = def.m_item;
		if (itemDef.m_tileUnit != null) {
			// Recoil factor is 1 at firing and 0 after 0.1 s; the tile moves back along the aim by
			// 0.1 × factor, so 0.05 s after a shot it is 0.05 back.
			float dt = Mathf.Clamp01(1 - 10 * (GVars.SimuTime - def.GetLastFireTime()));
			// In a cell flagged as x-reversed the tile is mirrored and π is added to its angle.
			bool xReversed = SWorld.Grid[def.PosCell.x, def.PosCell.y].HasFlag(CCell.Flag_IsXReversed);
			CMeshSprite.Get("Units").DrawTile(itemDef.m_tileUnit, 0,
				pos - SMisc.GetVector(def.GetAngleRad(), 0.1f * dt), xReversed,
				def.GetAngleRad() + (xReversed ? Mathf.PI : 0));
		}
	}

	/// <summary>
	/// Draws active pickups whose position lies inside the visible window, bounds included.
	/// </summary>
	void DrawPickups(int2 gMin, int2 gMax)
	{
			for (ushort i=0;i<SPickups.Pickups.Count;i++) {
					if( !SPickups.Pickups[i].m_active ) continue;
					Vector2 pos = SPickups.Pickups[i].m_pos;
					if( pos.x < gMin.x || pos.x > gMax.x || pos.y < gMin.y || pos.y > gMax.y )
						continue;
					CItem item = SPickups.Pickups[i].m_item;
				// Some items draw their full tile instead of the icon; pickups are shown at 0.75
				// scale unless the item asks for normal size.
				CMeshSprite.Get("Items").DrawTile(item.m_pickupDrawTileInsteadOfTileIcon ? item.m_tile : item.m_tileIcon, 0, SPickups.Pickups[i].m_pos, false, 0,
					 item.m_pickupDrawNormalSize ? 1 : 0.75f);
			}
	}

	/// <summary>
	/// Draws cell content that is not marked for the foreground (DrawCellsTiles draws those),
	/// column by column and top row first within each column.
	/// </summary>
	void DrawCellsContentObjects(int2 gMin, int2 gMax)
	{
		CCell[,] grid = SWorld.Grid;
		for (int i=gMin.x;i<gMax.x;i++) {
			for (int j=gMax.y-1;j>=gMin.y;j--) {
				CItemCell item = grid[i,j].GetContent();
				if (item == null || item.IsDrawnOnForeground())
					continue;

				Vector2 pos = new Vector2(i + 0.5f, j + 0.5f);
				// A missing tile is only logged and nothing is drawn for that cell.
				if (item.m_tile == null) {
					Debug.LogError("Tile for ItemMaterial "+item.m_id+" "+item.Name+" is null\n");
				}
				else if (item is CItem_Plant) {
					CTile tile = item.m_tile;

					// Multi-cell trees are drawn per cell as top, middle or bottom pieces one cell
					// and 10/60 above the cell centre; a single-cell tree drops through to the
					// plain plant path.
					if (item is CItem_Tree) {
						CItem_Tree tree = item as CItem_Tree;

						bool canHaveTop = grid[i,j+1].GetContent() != tree;
						bool canHaveBottom = grid[i,j-1].GetContent() != tree;

						if (canHaveTop && canHaveBottom) {
							// tree is single cell
						} else {
							// With no tree above the cell is the top (piece 0); tree above but not
							// below gives the bottom (3); between both it alternates 1 and 2 by
							// (i·i + j) % 2, so i = 3, j = 5 gives 14 % 2 = 0, piece 1.
							int part = canHaveTop ? 0 : (canHaveBottom ? 3 : 1 + (i*i+j)%2);
							CTile[] tiles = grid[i,j].HasDeadPlant() ? tree.m_tilesDead : tree.m_tilesAlive;
							// Missing middle pieces fall forward: 1 to 2, then 2 to 3, so a tree
							// with neither middle piece uses piece 3.
							if (part == 1 && tiles[part] == null) { part = 2; }
							if (part == 2 && tiles[part] == null) { part = 3; }
							CMeshQuadLit.Get("Items").DrawTile(tiles[part], 0, new Vector2(i+0.5f, j+1.0f+10.0f/60.0f), Color.white, SMisc.GetRandomBool(i,j));
							continue;
						}
					}

					CItem_Plant itemPlant = item as CItem_Plant;
					// Dead plants use their dead tile when one exists.
					if (itemPlant != null && grid[i,j].HasDeadPlant() && itemPlant.m_tileDead != null) {
						tile = itemPlant.m_tileDead;
					}
					// Plant frame is the rendered frame count, so plant tiles animate once per
					// drawn frame.
					CMeshQuadLit.Get("Items").DrawTile(tile, Time.frameCount, pos, Color.white, SMisc.GetRandomBool(i,j));
				}
				else {
					// Other content is drawn with a tile and rotation chosen from its anchoring
					// neighbours.
					CTile tile = item.m_tile;
					float rotation = 0;
					// A big left/right anchored item with no background surface picks extra tile 2
					// when both side neighbours accept it everywhere, 0 for right only, 1 for left
					// only, else keeps its normal tile.
					if (item.m_anchor == CItemCell.Anchor.LeftRightBack_Big && !grid[i,j].HasBgSurface()) {
						if (grid[i-1,j].IsContentAnchorableByBig() == CItemCell.Anchorable.Everywhere
						&&  grid[i+1,j].IsContentAnchorableByBig() == CItemCell.Anchorable.Everywhere) {
							tile = item.m_tilesAdditionalAnchors[2];
						}
						else if (grid[i+1,j].IsContentAnchorableByBig() == CItemCell.Anchorable.Everywhere) {
							tile = item.m_tilesAdditionalAnchors[0];
						}
						else if (grid[i-1,j].IsContentAnchorableByBig() == CItemCell.Anchorable.Everywhere) {
							tile = item.m_tilesAdditionalAnchors[1];
						}
					}
					else if (item.m_anchor == CItemCell.Anchor.Everywhere_Small || item.m_anchor == CItemCell.Anchor.Everyside_Small) {
						// Small items rotate toward the first support found: below (anything but
						// Nowhere) 0, above π, right π/2, left 1.5π; the neighbours above, right
						// and left must accept Everywhere.
						if (grid[i,j-1].IsContentAnchorableBySmall() != CItemCell.Anchorable.Nowhere) {
							rotation = 0;
						}
						else if (grid[i,j+1].IsContentAnchorableBySmall() == CItemCell.Anchorable.Everywhere) {
							rotation = Mathf.PI;
						}
						else if (grid[i+1,j].IsContentAnchorableBySmall() == CItemCell.Anchorable.Everywhere) {
							rotation = Mathf.PI/2;
						}
						else if (grid[i-1,j].IsContentAnchorableBySmall() == CItemCell.Anchorable.Everywhere) {
							rotation = Mathf.PI*1.5f;
						}
						else if (grid[i,j].HasBgSurfaceOrBackwall() && item.m_anchor == CItemCell.Anchor.Everywhere_Small) {
							tile = item.m_tilesAdditionalAnchors[0];
						}
					}

					CMeshQuadLit.Get("Items").DrawTile(tile, 0, new Vector2(i+0.5f, j+0.5f), Color.white, grid[i,j].HasFlag(CCell.Flag_IsXReversed), rotation);


					// The alternative tile is drawn over the base one for powered consumers
					// (negative electric value) and for switches with CustomData0 set; alarms show
					// it only in the second half of each simulated second.
					CItem_Machine itMach = item as CItem_Machine;
					if (itMach != null && itMach.m_tileAlternative != null) {
						if (item != GItems.elecAlarm || GVars.SimuTime % 1.0f >= 0.5f) {
							if ((item.m_electricValue < 0 && grid[i,j].IsPowered())
								|| ((item == GItems.elecSwitch || item == GItems.elecSwitchPush) && grid[i,j].HasFlag(CCell.Flag_CustomData0))) {
								tile = itMach.m_tileAlternative;
								CMeshQuadLit.Get("Items").DrawTile(tile, 0, new Vector2(i+0.5f, j+0.5f), Color.white, grid[i,j].HasFlag(CCell.Flag_IsXReversed), rotation);
							}
						}
					}

					// Play alarm sound
					if (item == GItems.elecAlarm && grid[i,j].IsPowered() && GVars.m_simuTimeD%1.0f > 0.5f
						&& (GVars.m_simuTimeD-SMain.SimuDeltaTimeD)%1.0f <= 0.5f) {
						// Fires once per simulated second, on the frame whose time crosses the
						// half-second mark: previous 3.48 and current 3.52 give 0.48 ≤ 0.5 < 0.52.
						// It plays at the local player's position.
						SAudio.Get("alarm").Play(G.m_player.Pos, 0.4f);
					}

					// Adds LEDs or sensor bars on top of the item with no offset.
					DrawElectricLightIFN(grid, i, j, item, Vector2.zero);
				}
			}
		}
	}

	/// <summary>
	/// Draws the rocket during the liftoff step while it is below the top grid row.
	/// </summary>
	void DrawEndCinematic()
	{
		if (GVars.m_cinematicRocketStep == GVars.RocketStep.Liftoff)
		{
			if (GVars.m_cinematicRocketPos.y < SWorld.Gs.y-1) 
			{
				CMeshQuadLit.Get("World").DrawTile(GItems.rocketTop.m_tile, 0, GVars.m_cinematicRocketPos, Color.white, false, 0.0f, 1, true);
				// Top at the rocket position, five tanks 1 to 5 cells below, engine 6 cells below:
				// a column of seven tiles.
				for (int i=1;i<6;i++) {
				CMeshQuadLit.Get("World").DrawTile(GItems.rocketTank.m_tile, 0, GVars.m_cinematicRocketPos + new Vector2(0, -i), Color.white, false, 0.0f, 1, true);

				}
				CMeshQuadLit.Get("World").DrawTile(GItems.rocketEngine.m_tile, 0, GVars.m_cinematicRocketPos + new Vector2(0, -6), Color.white, false, 0.0f, 1, true);
			}
		}
	}

	/// <summary>
	/// Draws terrain surfaces per 2×2 block whose shared corner is (i+1, j+1), from the cells at
	/// (i, j), (i+1, j), (i+1, j+1) and (i, j+1). isBg picks background or content surfaces; the
	/// content pass also draws grass, fires and foreground objects, the background pass backwalls.
	/// </summary>
	void DrawCellsTiles(int2 gMin, int2 gMax, bool isBg = false)
	{
		CCell[,] grid = SWorld.Grid;

		//
		// Background and Surface Tiles
		//

		for(int i=gMin.x;i<gMax.x;i++) {
			for(int j=gMax.y-1;j>=gMin.y;j--) {

				// Center, top, top-right and right cell surfaces, all from the same layer as isBg
				// selects.
				CSurface surfCenter = isBg ? grid[i,j].GetBgSurface() : grid[i,j].GetContentSurface();
				CSurface surfTop = isBg ? grid[i,j+1].GetBgSurface() : grid[i,j+1].GetContentSurface();
				CSurface surfTopR = isBg ? grid[i+1,j+1].GetBgSurface() : grid[i+1,j+1].GetContentSurface();
				CSurface surfRCenter = isBg ? grid[i+1,j].GetBgSurface() : grid[i+1,j].GetContentSurface();

				if (isBg) {
					// Background blocks are skipped when each of the four cells either has a
					// content surface or has no background surface.
					if ((grid[i,j].GetContentSurface() != null || surfCenter == null) &&
						(grid[i,j+1].GetContentSurface() != null || surfTop == null) && 
						(grid[i+1,j+1].GetContentSurface() != null || surfTopR == null) && 
						(grid[i+1,j].GetContentSurface() != null || surfRCenter == null)) {
						continue;
					}
				}

				// Shared corner of the four cells, where partial surface pieces are placed.
				Vector2 poscenter = new Vector2(i+1.0f, j+1.0f);

				// When m_light is zero and all four cells have background surfaces, every corner
				// takes the first non-null of center, top, top-right, right, so the block draws as
				// one uniform fill.
				if (grid[i,j].m_light.IsZero()) {
					if (surfCenter != null || surfTop != null || surfTopR != null || surfRCenter != null) {
						if (grid[i,j].HasBgSurface() && 
							grid[i,j+1].HasBgSurface() && 
							grid[i+1,j].HasBgSurface() &&
							grid[i+1,j+1].HasBgSurface()) {
							CSurface mid = surfCenter != null ? surfCenter : (surfTop != null ? surfTop : (surfTopR != null  ? surfTopR : surfRCenter));
							surfRCenter = mid;
							surfTopR = mid;
							surfTop = mid;
							surfCenter = mid;
						}
					}
				}

				// One surface in all four cells: one repeated texture quad at the cell centre with
				// a checkerboard flag from (i + j) parity, and no partial pieces.
				if (surfCenter != null && surfTop == surfCenter && surfTopR == surfCenter && surfRCenter == surfCenter) {
					bool even = (i + j)%2 == 0;
					CMeshPoly.GetMeshPoly(surfCenter.m_surfaceMat.Material, SDisplay.m_sortingOrder + surfCenter.m_sortingOrder)
					.DrawTextureRepeated(new Vector2(i+0.5f, j+0.5f), int2.one , even);
					continue;
				}

				// Each surface draws pieces by the corners it shares. Corners are numbered
				// counterclockwise: 0 center (bottom-left), 1 right, 2 top-right, 3 top. Group 0
				// is a corner unlike both edge neighbours, group 1 the edge from corner k to k+1,
				// group 2 the L of three corners around corner k; the sort offset adds the
				// surface's own order.
				int sortingOrder = SDisplay.m_sortingOrder;
				// The two trailing flags report whether cells in the top row of the block are
				// empty and are set only for some pieces.
				if (surfCenter != null && surfTop != surfCenter && surfRCenter != surfCenter) {
					// 0402
					// 1--- 1st order stack
					// 000

					CMeshPoly.GetMeshPoly(surfCenter.m_surfaceMat.Material, sortingOrder + surfCenter.m_sortingOrder)
						.DrawSurfaceParts(poscenter, 0, 0, isBg, surfTop == null, false);
				}

				if (surfRCenter != null && surfCenter != surfRCenter && surfTopR != surfRCenter) {
					// 0442
					// 001- 1st order stack
					// 000-

					CMeshPoly.GetMeshPoly(surfRCenter.m_surfaceMat.Material, sortingOrder + surfRCenter.m_sortingOrder)
						.DrawSurfaceParts(poscenter, 0, 1, isBg, false, surfTopR == null);
				}

				if (surfTopR != null && surfTop != surfTopR && surfRCenter != surfTopR) {
					// 02
					// -1 1st order stack
					// --

					CMeshPoly.GetMeshPoly(surfTopR.m_surfaceMat.Material, sortingOrder + surfTopR.m_sortingOrder)
						.DrawSurfaceParts(poscenter, 0, 2, isBg, false, false);
				}

				if (surfTop != null && surfCenter != surfTop && surfTopR != surfTop) {
					// 202
					// -1- 1st order stack
					// ---

					CMeshPoly.GetMeshPoly(surfTop.m_surfaceMat.Material, sortingOrder + surfTop.m_sortingOrder)
						.DrawSurfaceParts(poscenter, 0, 3, isBg, false, false);
				}

				if (surfCenter != null && surfRCenter == surfCenter && surfTop != surfCenter && surfTopR != surfCenter) {
					// 0404
					// 1-1- 2nd order stack
					// 000-

					CMeshPoly.GetMeshPoly(surfCenter.m_surfaceMat.Material, sortingOrder + surfCenter.m_sortingOrder)
						.DrawSurfaceParts(poscenter, 1, 0, isBg, surfTop == null, surfTopR == null);
				}

				if (surfRCenter != null && surfTopR == surfRCenter && surfCenter != surfRCenter && surfTop != surfRCenter) {
					// 0401
					// 1--1 2nd order stack
					// 000-

					CMeshPoly.GetMeshPoly(surfRCenter.m_surfaceMat.Material, sortingOrder + surfRCenter.m_sortingOrder)
						.DrawSurfaceParts(poscenter, 1, 1, isBg, false, false);
				}

				if (surfTop != null && surfTopR == surfTop  && surfCenter != surfTop && surfRCenter != surfTop) {
					// 0201
					// 1--1 2nd order stack
					// -1--

					CMeshPoly.GetMeshPoly(surfTop.m_surfaceMat.Material, sortingOrder + surfTop.m_sortingOrder)
						.DrawSurfaceParts(poscenter, 1, 2, isBg, false, false);
				}

				if (surfCenter != null && surfTop == surfCenter && surfRCenter != surfCenter && surfTopR != surfCenter) {
					// 0202
					// 1--1 2nd order stack
					// 11--

					CMeshPoly.GetMeshPoly(surfCenter.m_surfaceMat.Material, sortingOrder + surfCenter.m_sortingOrder)
						.DrawSurfaceParts(poscenter, 1, 3, isBg, false, false);
				}

				if (surfCenter != null && surfRCenter == surfCenter && surfTop == surfCenter && surfTopR != surfCenter) {
					// 0404
					// 1-1- 3rd order stack
					// 00--

					CMeshPoly.GetMeshPoly(surfCenter.m_surfaceMat.Material, sortingOrder + surfCenter.m_sortingOrder)
						.DrawSurfaceParts(poscenter, 2, 0, isBg, surfTopR == null, false);
				}

				if (surfRCenter != null && surfTopR == surfRCenter && surfCenter == surfRCenter && surfTop != surfRCenter) {
					// 0401
					// 1--1 3rd order stack
					// 000-

					CMeshPoly.GetMeshPoly(surfRCenter.m_surfaceMat.Material, sortingOrder + surfRCenter.m_sortingOrder)
						.DrawSurfaceParts(poscenter, 2, 1, isBg, false, surfTop == null);
				}

				if (surfTopR != null && surfTop == surfTopR && surfRCenter == surfTopR && surfCenter != surfTopR) {
					// 0201
					// 1--1 3rd order stack
					// -1--

					CMeshPoly.GetMeshPoly(surfTopR.m_surfaceMat.Material, sortingOrder + surfTopR.m_sortingOrder)
						.DrawSurfaceParts(poscenter, 2, 2, isBg, false, false);
				}

				if (surfTop != null && surfCenter == surfTop && surfTopR == surfTop && surfRCenter != surfTop) {
					// 0202
					// 1--1 3rd order stack
					// 11--

					CMeshPoly.GetMeshPoly(surfTop.m_surfaceMat.Material, sortingOrder + surfTop.m_sortingOrder)
						.DrawSurfaceParts(poscenter, 2, 3, isBg, false, false);
				}
			}
		}

		// After the surface layer the counter rises by 1000, and grass tops use a further 500 so
		// they stack above every surface piece.
		SDisplay.m_sortingOrder += 1000;
		int foregroundOrder = SDisplay.m_sortingOrder + 500;

		//
		// Surface grass
		//

		if (!isBg)
		{
			// Content pass: fire particles, grass tops and foreground objects, top row first
			// within each column.
			int nbFires = 0;
			Vector2 posFire = Vector2.zero;

			for(int i=gMin.x;i<gMax.x;i++) {
				for(int j=gMax.y-1;j>=gMin.y;j--) {
					// Unlit blocks whose four cells all have content surfaces are skipped
					// entirely.
					if (grid[i,j].m_light.IsZero() && grid[i,j].GetContentSurface() != null && grid[i,j+1].GetContentSurface() != null &&
						grid[i+1,j+1].GetContentSurface() != null && grid[i+1,j].GetContentSurface() != null)
						continue;


					// Burning cells emit fire at a random point in the cell (raised 0.25 on
					// minerals) and add to the count and position sum used for the fire sound.
					if (grid[i,j].HasFlag(CCell.Flag_IsBurning)) {
						SParticles.common_Fire.EmitAtFrequency(new Vector2(i + UnityEngine.Random.value, (j + UnityEngine.Random.value) +
							 (grid[i,j].GetContent() is CItem_Mineral ? 0.25f : 0)), 15, false, 0, 0, 0, 0);
						nbFires ++;
						posFire += new Vector2(i + 0.5f, j + 0.5f);
					}
				
					CSurface surf = grid[i,j].GetContentSurface();		// center cell
					// Only surface cells with nothing above get a top; grassy cells use the grass
					// surface's top sprites.
					if (surf != null && grid[i,j+1].GetContentSurface() == null) {

						bool haveGrass = grid[i,j].HasGrass();
						CSurface surfTop = haveGrass ? surf.m_surfaceGrass : surf;

						if( surfTop==null ) {
							Debug.LogError(""+i+":"+j+" surf="+surf.m_surfaceTexture+" surfTop"+surfTop);
						}

						// Wet grass overlay alpha is 0.8 × min(slowed water above, 0.15) / 0.15:
						// 0.075 gives 0.4, 0.15 or more gives 0.8.
						CSurface surfTopWet = surf.m_surfaceGrassWet;
						int stackOrder = foregroundOrder + surfTop.m_sortingOrder;
						float waterRatio = 0.8f * Mathf.Min(SWorld.GetCellLocal(i,j+1).m_waterSlowed, 0.15f)/0.15f;

						Material objectMat = surfTop.m_matTop.Material;
						// The alternate top sprite is used when the surface has one and
						// GetRandomBool picks it for this cell; the wet overlay then uses the
						// matching alternate.
						Sprite objectTop = surfTop.m_spTopAlt != null && SMisc.GetRandomBool(i,j) ? surfTop.m_spTopAlt : surfTop.SpTop;

						CMeshQuadLit.Get("World").Draw(stackOrder, new Vector2(i + 0.5f, j + 0.5f),
							1, objectMat, objectTop);

						if (grid[i,j+1].IsWaterS() && haveGrass) {
							Sprite objectTopWet = objectTop == surfTop.m_spTopAlt ? surfTopWet.m_spTopAlt : surfTopWet.SpTop;
							CMeshQuadLit.Get("World").Draw(stackOrder+1, new Vector2(i + 0.5f, j + 0.5f), 
								1, objectMat, objectTopWet, waterRatio);
						}

						// A right cap is drawn on the shared edge when the right neighbour has a
						// different surface, a different grass state, or a surface above it; the
						// left cap at 706 mirrors this.
						if (grid[i+1,j].GetContentSurface() != surf || grid[i+1,j].HasGrass() != haveGrass
							|| grid[i+1,j+1].GetContentSurface() != null) {

							CMeshQuadLit.Get("World").Draw(stackOrder, new Vector2(i + 1.0f, j + 0.5f),
								1, objectMat, surfTop.m_spTopR, 1.0f, 0, true, false, i+1);

							if (grid[i,j+1].IsWaterS() && haveGrass) {
								CMeshQuadLit.Get("World").Draw(stackOrder+1, new Vector2(i + 1.0f, j + 0.5f),
									1, objectMat, surfTopWet.m_spTopR, waterRatio, 0, true, false, i+1);
							}
						}

						if (grid[i-1,j].GetContentSurface() != surf || grid[i-1,j].HasGrass() != haveGrass 
							|| grid[i-1,j+1].GetContentSurface() != null) {

							CMeshQuadLit.Get("World").Draw(stackOrder, new Vector2(i + 0.0f, j + 0.5f),
								1, objectMat, surfTop.m_spTopL, 1.0f, 0, true, false, i);

							if (grid[i,j+1].IsWaterS() && haveGrass) {
								CMeshQuadLit.Get("World").Draw(stackOrder+1, new Vector2(i + 0.0f, j + 0.5f),
									1, objectMat, surfTopWet.m_spTopL, waterRatio, 0, true, false, i);
							}
						}
					}

					// Draw cell items (objects) on top of grass
					CItemCell item = grid[i,j].GetContent();
					// Foreground items (blocks, walls, doors, minerals) are drawn here over grass,
					// with optional shake, lights, door and crack overlays.
					if (item != null && item.IsDrawnOnForeground()) {

						Vector2 pos = new Vector2(i+0.5f, j+0.5f);
						float forceRatio = 0;
						Vector2 jiggle = Vector2.zero;
						if (item.IsReceivingForces() && item is CItem_Wall) {
							float forceResist = ((CItem_Wall) item).m_forceResist;
							// Force ratio is 0 below 60% of the wall's resistance and 1 at 100%:
							// resistance 100 under force 80 gives (80 - 60) / 40 = 0.5.
							forceRatio = Mathf.Clamp01((SWorld.Inst.GetForceMaxInCell(i,j) - 0.6f * forceResist)/ (0.4f * forceResist));

							// Shake starts at ratio 0.5 and uses a random offset of up to ratio/20
							// (0.025 at 0.5), recomputed each frame.
							jiggle = forceRatio  < 0.5f ? Vector2.zero : UnityEngine.Random.insideUnitCircle * Mathf.Max(0, forceRatio/20.0f);
						}

						if (item.m_tile != null) {

							CItem_Mineral itemMin = item as CItem_Mineral;
							// Minerals not flagged to keep one direction get a random angle of 2π
							// × a table entry indexed by (i + 210·j) % 1024, and are mirrored by
							// GetRandomBool or by the cell flag.
							float angleRad = itemMin == null || itemMin.m_isDisplayInSameDirection ? 0 : 2 * Mathf.PI * G.m_randomList[(i + 210*j) % 1024];
							bool reversed = grid[i,j].HasFlag(CCell.Flag_IsXReversed) || (item is CItem_Mineral && SMisc.GetRandomBool(i,j));

							CMeshQuadLit.Get("Items").DrawTile(item.m_tile, 0, pos+jiggle, Color.white, reversed, angleRad);
						}

						DrawElectricLightIFN(grid, i, j, item, jiggle);

						CItem_Wall itWall = item as CItem_Wall;
						// Doors show the closed tile while the cell's CustomData0 flag is clear.
						if (itWall != null && itWall.m_isDoor && !grid[i,j].HasFlag(CCell.Flag_CustomData0)) {
							CMeshSprite.Get("Items").DrawTile(itWall.m_tileDoorClosed, 0,
								pos+jiggle, false, 0);
						}

						// Draw block damage
						float blockDamageDt = 1 - Mathf.Clamp01(grid[i,j].m_contentHP / (0.9f * item.m_hpMax - 8.0f));
						if (grid[i,j].IsContentBlock() && blockDamageDt > 0) {
							// Cracks go 200 above the current order and the counter is restored
							// right after; both crack sprites use the same angle from (i + 313·j)
							// % 1024, and their alpha is the larger of damage and force ratio.
							SDisplay.m_sortingOrder += 200;
							float angleTurns = G.m_randomList[(i + 313*j) % 1024];
							CMeshSprite.Get("World").Draw(pos+jiggle, 1, GResources.m_spCrackDamage.Sprite,
							        new Color(1,1,1, Mathf.Max(blockDamageDt, forceRatio)), angleTurns * 360, true);
							SDisplay.m_sortingOrder -= 200;
						}

						if (grid[i,j].IsContentBlock() && forceRatio > 0) 
						{
							SDisplay.m_sortingOrder += 200;
							float angleTurns = G.m_randomList[(i + 313*j) % 1024];
							CMeshSprite.Get("World").Draw(pos+jiggle, 1, GResources.m_spCrack.Sprite,
							    new Color(1,1,1, Mathf.Max(blockDamageDt, forceRatio)), angleTurns * 360, true);
							SDisplay.m_sortingOrder -= 200;
						}
					}
				}
			}

			// The average is taken before the count check; with no fires the float division yields
			// NaN, which goes unused because the sound needs more than one fire.
			posFire /= nbFires;
			// Forest-fire loop volume is fires / 20: 10 fires give 0.5, 20 or more give 1.
			if (nbFires > 1) {
				SAudio.Get("fireForest").PlayLoop(posFire, Mathf.Clamp01(nbFires / 20.0f));
			}
		}

		//
		// Backwalls
		//

		else
		{
			for(int i=gMin.x;i<gMax.x;i++) {
				for(int j=gMax.y-1;j>=gMin.y;j--) {
					// Background pass draws each visible backwall tile unflipped and unrotated.
					CItem_Wall backWall = grid[i,j].GetBackwall();
					if (backWall != null && backWall.m_tile != null) {
						CMeshQuadLit.Get("World").DrawTile(backWall.m_tile, 0, new Vector2(i+0.5f, j+0.5f),
										Color.white, false, 0, 1, false);
					}
				}
			}
		}

		// Second 1000 step, so each call leaves the counter 2000 higher and the next layer stacks
		// above.
		SDisplay.m_sortingOrder += 1000;
	}

	/// <summary>
	/// Draws bullets inside the visible window, bounds included.
	/// </summary>
	void DrawProjectiles(int2 gMin, int2 gMax)
	{
		for (int i=0;i<SBullets.Bullets.Count;i++) {
			CBullet bullet = SBullets.Bullets[i];
			if (bullet == null) continue;
			if (bullet.m_pos.x < gMin.x || bullet.m_pos.x > gMax.x ||
				bullet.m_pos.y < gMin.y || bullet.m_pos.y > gMax.y)
				continue;

			// Debug square is red for network-controlled attackers and green for others.
			if (G.m_debugUnitNetworkControl && bullet.m_attacker != null) {
				SMisc.DrawRect(new Rect(bullet.m_pos, Vector2.one*0.2f),
					bullet.m_attacker.IsNetworkControlled() ? Color.red : Color.green, 0.0f);
			}

			// Travel ratio: distance flown over range, clamped to 0..1.
			float distDoneRatio = Mathf.Clamp01(bullet.m_distDone / bullet.m_attackDesc.m_range);
			// Flamethrower shots draw two growing puffs. Size 1.5 × (4 + 12r) goes from 6 to 24;
			// alpha 1 - 2|0.5 - r| is 0 at both ends and 1 midway.
			if (bullet.Desc == GBullets.flamethrower)
			{
				SParticles.particlesFlamethrower.DrawCustomPart(
					bullet.m_pos, 1.5f*(4+12*distDoneRatio), new Color(1,1,1,1 - Mathf.Clamp01(2 * Mathf.Abs(0.5f - distDoneRatio))),
					-bullet.m_angleRad * Mathf.Rad2Deg - 90, 1 - distDoneRatio, false);

				// Second puff uses the ratio plus 0.05 and sits behind the bullet along its angle
				// + 0.2 by 0.2 × (2 + 10r).
				distDoneRatio += 0.05f;
				SParticles.particlesFlamethrower.DrawCustomPart(
					bullet.m_pos - SMisc.GetVector(bullet.m_angleRad + 0.2f,
					 0.2f*(2+10*distDoneRatio)), 1.5f*(3+10*distDoneRatio), new Color(1,1,1,
					 1 - Mathf.Clamp01(2 * Mathf.Abs(0.5f - distDoneRatio))),
					-bullet.m_angleRad * Mathf.Rad2Deg - 90, distDoneRatio, false);
			}
			else {
				// Explosive shots stay opaque; others fade over the last 20% of range (r = 0.9
				// gives 0.5), and grenades spin 100° per second of flight.
				float ratio = bullet.Desc.m_explosionRadius != 0 ? 1 : Mathf.Clamp01(5 - 5 * distDoneRatio);
				CMeshSprite.Get("Particles").Draw(bullet.m_pos, 1, bullet.Desc.m_sprite.Sprite, new Color(1,1,1,ratio),
					 bullet.m_angleRad * Mathf.Rad2Deg +
							 (bullet.Desc.m_grenadeYSpeed != 0 ? (GVars.SimuTime - bullet.m_fireTime) * 100 : 0), true); // grenade spin

				// Each trail takes the next sorting order and advances the counter.
				if (bullet.GetTrail() != null) {
					bullet.GetTrail().sortingOrder = SDisplay.m_sortingOrder++;
				}
			}
		}

	} // end DrawProjectiles()

	/// <summary>
	/// Draws water and lava surfaces, falling drops, splash, smoke and burn particles, and sets the
	/// waterfall, rain and lava loop sounds.
	/// </summary>
	void DrawWater(int2 gMin, int2 gMax)
	{
		SSingleton<SParticles>.Inst.DrawParticles(CParticleGroup.Layer.InBackOfWater);

		float nbFall = 0;
		float nbRain = 0;
		Vector2 vecFall = Vector2.zero;
		float nbLava = 0;
		Vector2 vecLava = Vector2.zero;

		CMeshPoly meshWater = null;
		CMeshPoly meshLava = null;

		for(int i=gMin.x;i<gMax.x;i++) {
			for(int j=gMax.y-1;j>=gMin.y;j--) {
				if (G.m_debug && G.m_debugWater) {
					if (SWorld.Grid[i,j].m_water > 0.001f) {
						CMesh<CMeshText>.Get("WaterDebug").Draw(
							string.Format(SWorld.Grid[i,j].m_water < 10 ? "{0:0.000}" : "{0:0}", SWorld.Grid[i,j].m_water),
							new Vector2(i+0.9f, j+0.5f), 0.35f, EAnchor.MiddleRight, Color.red, CMeshText.FontFamily.Normal, TextAlignment.Center);
					}
				}
				// Cells with 0.001 water or less, or that are not passable, are skipped after the
				// debug text.
				if (SWorld.Grid[i,j].m_water <= 0.001f || !SWorld.Grid[i,j].IsPassable()) {
					continue;
				}

				CCell cell 		= SWorld.Grid[i,j];
				CCell cellB 	= SWorld.Grid[i,j-1];
				CCell cellL 	= SWorld.Grid[i-1,j];
				CCell cellR 	= SWorld.Grid[i+1,j];
				CCell cellT 	= SWorld.Grid[i,j+1];

				// Heights are clamped to one cell; fuller cells still draw at height 1.
				float h 	= Mathf.Clamp01(cell.m_water);
				float h_left 	= Mathf.Clamp01(cellL.m_water);
				float h_right 	= Mathf.Clamp01(cellR.m_water);

				// Falling-liquid cells draw drops instead of a surface quad.
				if (cell.HasFlag(CCell.Flag_WaterFall)) {
					// Drop count is (h - 0.0025) × 500, capped at 5: h = 0.005 gives 1.25, so the
					// loop runs twice; below 0.0025 none are drawn.
					float nbDrops = Mathf.Min((h - 0.0025f) * 500, 5);
					// A slope case is liquid running off a side edge: water on one side, the other
					// side dry or blocked, nothing above and water below; drops then bend
					// sideways.
					bool hasSlopeLeft = h_left > 0.005f && (h_right < 0.002f || cellR.IsContentBlock()) && cellT.m_water < 0.002f && cellB.m_water > 0.005f;
					bool hasSlopeRight = h_right > 0.005f && (h_left < 0.002f || cellL.IsContentBlock()) && cellT.m_water < 0.002f && cellB.m_water > 0.005f;
					bool lightDrops = hasSlopeLeft || hasSlopeRight;
					// Time since row j's rain update over 0.05 shifts the drop window down: 0.025
					// s gives 0.5, window j-0.5 to j+0.5.
					float bottomCut = (float)((GVars.m_worldTimeD - SSingleton<SWorldDll>.Inst.m_rainUpdateTimes[j])/0.05);
					for(int n = 0; n < nbDrops; ++ n) {
						// Drop width grows with height up to 2, and the colour moves toward the
						// fall colour by 10h (fully at h = 0.1); lava uses its light colour.
						float widthDx = Mathf.Min(2.0f, 1 + 2 * h);
						Color waterColor = Color.Lerp(GColors.m_water.Color, GColors.m_waterAcid.Color, SEnvironment.GetEnvironmentCurrent().GetWaterAcidRatio());
						Color waterColorFall = Color.Lerp(waterColor, GColors.m_waterFall.Color, h * 10);
						if (cell.IsLava()) {
							waterColorFall = GColors.m_lavaLight.Color;
						}

						for (int k=-1;k<2;k++) {
							// simulate cycling of rainy cell, compute current pos
							int kk = j+k + (int)(20 * Time.time);
							Vector2 pos = new Vector2(i + G.m_randomList[(3 * i + 27 * kk + 2 * n) % G.m_randomList.Length]
								, j + k + G.m_randomList[(243 * i + 13 * kk + 3 * n) % G.m_randomList.Length] - 20 * Time.time % 1);
							// Normal drops show inside the shifted window; slope drops show only
							// in the cell below.
							if ((!lightDrops && pos.y > j - bottomCut && pos.y < (j + 1) - bottomCut) ||
								(lightDrops && pos.y > j - 1 && pos.y < j)) 
							{
								// A sine of the depth below the cell pulls slope drops from the
								// edge toward the cell side they fall from.
								if (hasSlopeLeft) {
									pos.x = i + (pos.x - i) * Mathf.Sin(Mathf.PI / 2 * (j - pos.y));
								}
								if (hasSlopeRight) {
									pos.x = i + 1 - (i + 1 - pos.x) * Mathf.Sin(Mathf.PI / 2 * (j - pos.y));
								}

								SParticles.particlesRain.DrawCustomPart(pos, widthDx, waterColorFall, 0, 1, true);
							}
						}
					}

					if (!cell.IsLava()) {
						// Falling into standing water (more than 0.03) makes ground splash, scaled
						// by how many falling cells are stacked above: 1, 2, 3, or 0.3 with none.
						if (SWorld.Grid[i,j-1].IsWaterS() && h > 0.03f)
						{
							float cascadeHeight = SWorld.Grid[i,j+1].IsWaterF() ? (SWorld.Grid[i,j+2].IsWaterF() ? 
								(SWorld.Grid[i,j+3].IsWaterF() ? 3 : 2) : 1) : 0.3f;
							
							SParticles.terrain_WaterSmoke.EmitAtFrequency(new Vector2(i, j-1+Mathf.Min(1,h)),
								Mathf.Min(20,h*70*cascadeHeight), true, 5+5*cascadeHeight, 0.1f/0.25f, 20, 160);	// liquid drops on ground
							nbFall ++;
							vecFall += new Vector2(i, j);
						}
						else if (SWorld.Grid[i,j-1].IsWaterF() && h > 0.1f && cellB.IsPassable() && cellB.m_water > 0.1f) {
							// Falling onto falling liquid below that is passable and holds over
							// 0.1 splashes on its surface; any other falling water counts as rain.
							SParticles.terrain_WaterSmoke.EmitAtFrequency(new Vector2(i, j+UnityEngine.Random.value),
								Mathf.Min(10,h*15), true, 10, 0.1f/0.25f, 20, 160);	// liquid drops on water surface
							nbFall ++;
							vecFall += new Vector2(i, j);
						}
						else {
							nbRain ++;
						}
					}

					// Any passable neighbour holding more than 0.05 of the other liquid (water
					// against lava) emits burn particles.
					for (int k=0;k<4;k++) {
						int2 dir = SMisc.Dirs0to3[k];
						if (SWorld.Grid[i+dir.x, j+dir.y].m_water > 0.05 && SWorld.Grid[i+dir.x, j+dir.y].IsLava() != cell.IsLava()
							&& SWorld.Grid[i+dir.x, j+dir.y].IsPassable()) {

							SParticles.terrain_LavaWaterBurn.EmitAtFrequency(new Vector2(i, j+UnityEngine.Random.value - 0.5f),
								3, true, 3, 0.1f/0.25f, 20, 160);	// liquid drops on ground
						}
					}
				}
				else {
					// Standing liquid becomes a quad from the bottom corners up to edge heights
					// waterHL and waterHR.
					CCell cellDiagL = SWorld.Grid[i-1,j+1];
					CCell cellDiagR = SWorld.Grid[i+1,j+1];

					// Above 0.8 with water above, the cell snaps to full height.
					if (h > 0.8f && cellT.IsWaterS()) {
						h = 1;
					}

					float waterHL = h;
					float waterHR = h;
					// Passable neighbours lend their heights to the edges, snapped to 1 above 0.8
					// when the diagonal cell above is water.
					if (cellL.IsPassable()) {
						waterHL = h_left > 0.8f && cellDiagL.IsWaterS() ? 1 : h_left;
					}
					if (cellR.IsPassable()) {
						waterHR = h_right > 0.8f && cellDiagR.IsWaterS() ? 1 : h_right;
					}

					// When the neighbour and the cell above are not water and the neighbour is
					// passable, the edge drops to 0 over a passable cell below, or is capped at
					// 0.15 on support; otherwise it is at least h. A left neighbour at 0.3 on
					// support gives 0.15; a wall keeps the edge at h.
					waterHL = (!cellL.IsWaterS() && !cellT.IsWaterS()) && cellL.IsPassable() ? Mathf.Min(cellB.IsPassable() ? 0.0f : 0.15f, waterHL) : 
						Mathf.Max(h, waterHL);
					waterHR = (!cellR.IsWaterS() && !cellT.IsWaterS()) && cellR.IsPassable() ? Mathf.Min(cellB.IsPassable() ? 0.0f : 0.15f, waterHR) : 
						Mathf.Max(h, waterHR);

					m_waterPosTemp[0] = new Vector2(i, j);
					m_waterPosTemp[1] = new Vector2(i, j+waterHL);
					m_waterPosTemp[2] = new Vector2(i+1, j+waterHR);
					m_waterPosTemp[3] = new Vector2(i+1, j);

					// Lava and water each get one mesh per call, created on first use with the
					// next sorting order.
					if (cell.IsLava()) {
						if (meshLava == null)
							meshLava = CMeshPoly.GetMeshPoly(GResources.m_matLava.Material, SDisplay.m_sortingOrder++);			
						meshLava.DrawTextureQuad(m_waterPosTemp, new Color(1,1,1,0.7f));
					}
					else {
						if (meshWater == null) {
							meshWater = CMeshPoly.GetMeshPoly(GResources.m_matWater.Material, SDisplay.m_sortingOrder++);
						}

						// Acid ratio lowers blue by up to half (ratio 1 gives 0.5); water alpha is
						// 0.4, lava 0.7.
						meshWater.DrawTextureQuad(m_waterPosTemp, new Color(1,1,1 - 0.5f*SEnvironment.GetEnvironmentCurrent().GetWaterAcidRatio(),0.4f));
					}

					// Lava under an open, nearly dry cell smokes, and bursts with probability 0.3
					// × frame time, about 0.3 bursts per second per cell.
					if (SWorld.Grid[i,j+1].IsPassable() && SWorld.Grid[i,j+1].m_water < 0.1f && cell.IsLava() && cell.m_water > 0.007f) {
						SParticles.terrain_LavaSmoke.EmitAtFrequency(new Vector2(i+UnityEngine.Random.value, j+h), 1, true, 10, 0.1f/0.25f, 20, 160);
						if (UnityEngine.Random.value < 0.3*SMain.SimuDeltaTime) {
							SParticles.terrain_LavaBurst.EmitNb(new Vector2(i+UnityEngine.Random.value, j+h),
							25, false, UnityEngine.Random.Range(1.5f, 5), 0.1f);
						}
					}
					for (int k=0;k<4;k++) {
						int2 dir = SMisc.Dirs0to3[k];
						if (SWorld.Grid[i+dir.x, j+dir.y].m_water > 0.05 && SWorld.Grid[i+dir.x, j+dir.y].IsLava() != cell.IsLava()
							&& SWorld.Grid[i+dir.x, j+dir.y].IsPassable()) 
						{
							SParticles.terrain_LavaWaterBurn.EmitAtFrequency(new Vector2(i+UnityEngine.Random.value, j+UnityEngine.Random.value - 0.5f),
								3, true, 3, 0.1f/0.25f, 20, 160);	// liquid drops on ground
						}
					}
				}
				// lava particules
				if (cell.IsLava() && h > 0.01f) {
					// Lava above 0.01 adds to the count and position sum for the lava sound.
					nbLava ++;
					vecLava += new Vector2(i, j);
				}
			}
		}

		// Averages are NaN when a count is zero, but are read only when that count exceeds 5.
		vecFall /= nbFall;
		vecLava /= nbLava;

		// Compute nb grid visible in screen
		int screenGridSurface = (int) (G.m_camMax - G.m_camMin).sqrMagnitude;
		// For 1348, surfacePressing is 404.4; rain plays above 121.3 rain cells at volume nbRain /
		// 404.4.
		float surfacePressing = 0.3f * screenGridSurface;

		// Waterfall needs over 5 falls, volume falls / 15; lava needs over 5 cells, volume cells /
		// 100.
		if (nbFall > 5) {
			SAudio.Get("waterfall").PlayLoop(vecFall,  Mathf.Clamp01(nbFall/15.0f));
		}

		if (nbRain > 0.3f * surfacePressing) {
			SAudio.Get("rain").PlayLoop(G.m_player.Pos, Mathf.Clamp01(nbRain/surfacePressing));
		}

		if (nbLava > 5) {
			SAudio.Get("lava").PlayLoop(vecLava,  Mathf.Clamp01(nbLava/100.0f));
		}

		// Front-of-water particles close the step, so they sit on top of the liquid.
		SSingleton<SParticles>.Inst.DrawParticles(CParticleGroup.Layer.InFrontOfWater);
	}

	/// <summary>
	/// Normal mode draws wire tiles; overlay mode draws coloured wire bars, outlets, item power
	/// labels and a label for the wired cell nearest the mouse.
	/// </summary>
	void DrawElectricity(int2 gMin, int2 gMax, bool isWireFrontUI)
	{
		// int2.negative marks that no cell was picked for the label.
		int2 highlightCell = int2.negative;
		float highlightCellDist = float.MaxValue;

		for(int i=gMin.x;i<gMax.x;i++) {
			for(int j=gMax.y-1;j>=gMin.y;j--) {

			    CCell cell = SWorld.Grid[i,j];
			    if( isWireFrontUI )
			    {
					// Outlets and labels are drawn for the cell one row down.
					DrawItemElectricUI(i,j-1);

					// Overlay colour index 1 when the cell produces power, else 0.
					Color overlayColor = GColors.m_electricityOverlay[cell.m_elecProd > 0 ? 1 : 0].Color;
				    if( cell.HasFlag(CCell.Flag_HasWireRight) ) {
						CMeshSprite.Get("Electricity").Draw(new Vector2(i+0.95f,j+0.45f),new Vector2(0.05f,1),
							GResources.m_spUiWhite.Sprite, overlayColor);
				    }
				    if( cell.HasFlag(CCell.Flag_HasWireTop) ) {
						CMeshSprite.Get("Electricity").Draw(new Vector2(i+0.45f,j+0.95f),new Vector2(1,0.05f),
							GResources.m_spUiWhite.Sprite, overlayColor);
				    }

				    // Crossing pieces draw a 45° diagonal in their own cell and a -45° one from
				    // the left neighbour's loop; 1.415 is about √2, a cell's diagonal.
				    if( cell.GetContent() == GItems.elecCross )
				    {
						CMeshSprite.Get("Electricity").Draw(new Vector2(i+0.45f,j+0.45f),new Vector2(1.415f,0.05f),
							GResources.m_spUiWhite.Sprite, overlayColor, 45);
				    }

				    if( SWorld.Grid[i+1,j].GetContent() == GItems.elecCross )
				    {
						CMeshSprite.Get("Electricity").Draw(new Vector2(i+1.45f,j+0.45f),new Vector2(1.415f,0.05f),
							GResources.m_spUiWhite.Sprite, overlayColor, -45);
				    }

				    if( cell.HasFlag(CCell.Flag_HasWireRight) || cell.HasFlag(CCell.Flag_HasWireTop) )
				    {
				        // Only wired cells whose content has electric value 0 can get the label;
				        // the nearest one by squared distance from cell centre to mouse wins.
				        if( SItems.ItemsPluginData[cell.m_contentId].m_electricValue == 0 )
				        {
				            float d2 = (new Vector2(i+0.5f,j+0.5f) - SGame.MouseWorldPos).sqrMagnitude;
				            if( d2 < highlightCellDist )
				            {
				                highlightCell = new int2(i,j);
				                highlightCellDist = d2;
				            }
				        }
				    }
				}
			    else {
					// Right and top connections use the wire's base and alternative tiles, both at
					// the cell centre.
					if( cell.HasFlag(CCell.Flag_HasWireRight) ) {
						CMeshSprite.Get("Electricity").DrawTile(GItems.electricWire.m_tile, 0, new Vector2(i+0.5f,j+0.5f),
								false, 0);
					}
					if( cell.HasFlag(CCell.Flag_HasWireTop) ) {
						CMeshSprite.Get("Electricity").DrawTile(GItems.electricWire.m_tileAlternative, 0, new Vector2(i+0.5f,j+0.5f),
								false, 0);
					}
				}
			}
		}

		if( highlightCell != int2.negative )
		{
			CCell cell = SWorld.Grid[highlightCell.x,highlightCell.y];

			// Label box sits near the top-right of the picked cell at half alpha, with production
			// above consumption.
			CMeshSprite.Get("Electricity").Draw(new Vector2(highlightCell.x+0.62f,highlightCell.y+0.58f),new Vector2(0.6f, 0.7f),
				GResources.m_spUiWhite.Sprite,new Color(1,1,1,0.5f), 0, true);

			// 255 is shown as an epsilon sign instead of a number, for both production and
			// consumption.
			string cellProdText = cell.m_elecProd != 255 ? SResources.GetCachedText("+{1}", cell.m_elecProd) :"+ɛ";
			string cellConsText = cell.m_elecCons != 255 ? SResources.GetCachedText("-{1}", cell.m_elecCons) :"-ɛ";
			CMesh<CMeshText>.Get("Electricty").Draw(cellProdText,
				new Vector2(highlightCell.x+0.68f,highlightCell.y+0.75f), 0.33f, EAnchor.Center, GColors.m_electricityOverlay[cell.m_elecProd > 0 ? 1 : 0].Color,
				CMeshText.FontFamily.Normal, TextAlignment.Center);
			CMesh<CMeshText>.Get("Electricty").Draw(cellConsText,
				new Vector2(highlightCell.x+0.68f,highlightCell.y+0.41f), 0.33f, EAnchor.Center, GColors.m_electricityOverlay[cell.m_elecProd > 0 ? 1 : 0].Color,
				CMeshText.FontFamily.Normal, TextAlignment.Center);
		}
	} // end DrawElectricity()

	/// <summary>
	/// Draws outlet markers and the power label for one cell's content.
	/// </summary>
	void DrawItemElectricUI(int i, int j)
	{
		CCell cell = SWorld.Grid[i,j];
		CItem_PluginData itemData = SItems.ItemsPluginData[cell.m_contentId];
		// Outlet bits map to corners of cell (i, j), since DrawElecOutlet draws at x + 0.95, y +
		// 0.95: 1 bottom-right, 2 top-right, 4 top-left, 8 bottom-left.
		if( (itemData.m_electricOutletFlags & 1) != 0 )
		{
			DrawElecOutlet(i,j-1);
		}
		if( (itemData.m_electricOutletFlags & 2) != 0 )
		{
			DrawElecOutlet(i,j);
		}
		if( (itemData.m_electricOutletFlags & 4) != 0 )
		{
			DrawElecOutlet(i-1,j);
		}
		if( (itemData.m_electricOutletFlags & 8) != 0 )
		{
			DrawElecOutlet(i-1,j-1);
		}

		int customProd = itemData.m_electricValue;
		// Labels are shown only for non-zero values other than ±255.
		if( customProd != 0 && Mathf.Abs(customProd) != 255 )
		{
			CMeshSprite.Get("Electricity").Draw(new Vector2(i+0.5f,j+0.7f),new Vector2(0.7f, 0.35f),
				GResources.m_spUiWhite.Sprite, new Color(1,1,1,0.5f), 0, true);
			
			// Unpowered shows 0; powered variable-power items ask SWorldDll.CallbackGetElecProd,
			// others show the absolute value; the sign comes from producing or consuming.
			int elecValue = cell.IsPowered() ? (itemData.m_elecVariablePower != 0 ? SWorldDll.CallbackGetElecProd(i,j) : Mathf.Abs(customProd) ) : 0;
			string text = (customProd > 0 ? "+{1}" : "-{1}");

			CMesh<CMeshText>.Get("Electricty").Draw(SResources.GetCachedText(text, elecValue),
				new Vector2(i+0.5f,j+0.7f), 0.35f, EAnchor.Center,
				GColors.m_electricityOverlay[cell.IsPowered() ? 1 : 0].Color, CMeshText.FontFamily.Normal, TextAlignment.Center);
		}
	}

	/// <summary>
	/// A 0.2 black square under a 0.15 coloured one gives a 0.025 border, coloured by that cell's
	/// production.
	/// </summary>
	void DrawElecOutlet(int i, int j)
	{
	    CMeshSprite.Get("Electricity").Draw(new Vector2(i+1 -0.05f,j+1 -0.05f),new Vector2(0.2f,0.2f),
	            GResources.m_spUiWhite.Sprite,Color.black, 0);
		CMeshSprite.Get("Electricity").Draw(new Vector2(i+1 -0.05f,j+1 -0.05f),new Vector2(0.15f,0.15f),
				GResources.m_spUiWhite.Sprite, GColors.m_electricityOverlay[SWorld.Grid[i,j].m_elecProd > 0 ? 1 : 0].Color);
	}

	/// <summary>
	/// Draws power LEDs for powered producers and a state bar for the two sensors, shifted by
	/// offset; shown callers ignore the return value.
	/// </summary>
	Vector2 DrawElectricLightIFN(CCell[,] grid, int i, int j, CItemCell item, Vector2 offset)
	{
		if (item.m_electricValue > 0 && item.m_electricValue != 255 && grid[i,j].IsPowered())
		{
			// Variable-power items ask SWorldDll.CallbackGetElecProd for their output, others use
			// their fixed electric value.
			int power = item.m_electricVariablePower ? SWorldDll.CallbackGetElecProd(i,j) : item.m_electricValue;

			if (item.m_electricVariablePower)
			{
				// Ones go as small LEDs along the bottom 0.0725 apart, tens as large LEDs higher
				// up 0.175 apart: 23 gives 3 small and 2 large.
				for (int k=0;k<power % 10;k++) {
					CMeshSprite.Get("Items").Draw(new Vector2(i + 0.32f + 0.145f*k/2, j+0.12f) + offset, 1, GResources.m_spElectricityLed.Sprite, Color.white);
				}
				for (int k=0;k<power/10;k++) {
					CMeshSprite.Get("Items").Draw(new Vector2(i + 0.15f + 0.175f*k, j+0.73f) + offset, 1, GResources.m_spElectricityLed2.Sprite, Color.white);
				}
			}
			else {
				// Fixed power shows one small LED per unit, placed right to left from x + 0.9.
				for (int k=0;k<power;k++) {
					CMeshSprite.Get("Items").Draw(new Vector2(i + 0.9f - 0.145f*k, j+0.12f) + offset, 1, GResources.m_spElectricityLed.Sprite, Color.white);
				}
			}
		}

		// Any powered producer drawn, including value 255, clears this flag.
		if (item.m_electricValue > 0 && grid[i,j].IsPowered()) {
			GVars.m_achievNoElectricity = false;
		}

		// Sensor bar colour comes from the cell's custom data: 0 red, 1 green, anything else blue.
		if (item == GItems.elecProximitySensor || item == GItems.elecDistanceSensor)
		{
			int customData = SWorld.Grid[i,j].GetCustomData();
			CMeshSprite.Get("Items").Draw(new Vector2(i + 0.5f, j+0.3f) , new Vector2(0.2f,0.08f), GResources.m_spUiWhite.Sprite,
				customData == 0 ? Color.red : (customData == 1 ? new Color(0,0.7f,0) : new Color(0.3f,0.3f,1)));
		}

		return offset;
	}
}
