/*
 * Runs the locally controlled player each simulation step: it first applies any
 * regeneration-potion heal, then turns keyboard and mouse input into horizontal and vertical
 * forces, and finally calls the base Update, which consumes those forces. Horizontal force is
 * capped so that current speed plus new force stays under a limit scaled by the jetpack, the speed
 * potion and the shift key. Upward force comes either from jetpack thrust, with its energy kept in
 * the item's variables, or from a three-stage jump. On death a chat line is sent, chosen by the
 * killer or the damage cause.
 */
using UnityEngine;

public class CUnitPlayerLocal : CUnitPlayer
{
	
	public class CDesc : CUnitPlayer.CDesc
	{
		public CDesc(float speed, Vector2 size, int hpMax, CTile animStand, CTile animFight, CTile animRun, CTile animJump)
		: base(speed, size, hpMax, animStand, animFight, animRun, animJump)
		{
		}
	}
	public CDesc UDesc		{ get{ return m_uDesc as CDesc; } }
	
	int m_jumpMode;
	float m_jumpStartTime = -1;
	float m_lastTimeRegen = float.MinValue;
	
	internal CUnitPlayerLocal(CUnit.CDesc uDesc, Vector2 pos) : base(uDesc, pos)
	{
	}


	/// <summary>
	/// Holding shift keeps only 30% of any push, so the player resists knockback while moving
	/// slowly.
	/// </summary>
	public override void Push(Vector2 force)
	{
		m_forcesPush += force * (SInputs.shift.IsKey() ? 0.3f : 1f);
	}

	/// <summary>
	/// Damage is dropped entirely in dev mode and during the first two seconds after the game
	/// starts.
	/// </summary>
	internal override void Damage_Local(float damage, CUnit attacker = null, bool showDamage = false, string damageCause = "")
	{
		if (SDebug.IsDevMode() || GVars.m_simuTimeD < SGame.GameStartTime + 2f)
			return;
		base.Damage_Local(damage, attacker, showDamage, damageCause);
	}

	internal override bool Update()
	{
		if (IsAlive() && GItems.potionHpRegen.IsDurationItemActive(GetPlayer()) && GVars.m_simuTimeD > m_lastTimeRegen + 1.6f)
		{
			m_lastTimeRegen = GVars.SimuTime;
			// Each 1.6-second tick heals an equal slice, so a full potion restores m_customValue
			// times max HP, capped at the missing HP; e.g. hpMax 100, customValue 0.5, duration 16
			// gives 10 ticks of 5, but only 2 if hp is 98.
			int increase = Mathf.RoundToInt(Mathf.Min(GetHpMax() - m_hp, GetHpMax() * GItems.potionHpRegen.m_customValue / (GItems.potionHpRegen.m_duration / 1.6f)));
			if (increase > 0)
			{
				SSingletonScreen<SScreenHud>.Inst.AddPopText("+" + increase, Pos, SScreenHud.PopTextType.Bonus);
				m_hp += increase;
			}
		}
		// The previous frame's water and ground flags are saved before the base Update recomputes
		// them.
		m_isInWaterLastFrame = m_isInWater;
		m_onGroundLastFrame = m_onGround;
		if (IsAlive() && !SMain.IsPaused)
		{
			m_lookingDirection = SGame.MouseWorldPos - PosCenter;
			m_lookingAngleRad = Mathf.Atan2(m_lookingDirection.y, m_lookingDirection.x);

			var itemJetpack = SItems.GetMyInventory().GetBestActiveOfGroup("Jetpack");
			var itemPotionSpeed = SItems.GetMyInventory().GetBestActiveOfGroup("PotionSpeed");

			// Facing follows horizontal speed once it exceeds 0.2, otherwise the mouse; a held
			// direction key overrides both.
			m_isFacingRight = (Mathf.Abs(m_speed.x) > 0.2f ? m_speed : m_lookingDirection).x >= 0f;
			if (SInputs.left.IsKey())
			{
				m_forces.x -= 100 * SMain.SimuDeltaTime;
				m_isFacingRight = false;
			}
			else if (SInputs.right.IsKey())
			{
				m_forces.x += 100 * SMain.SimuDeltaTime;
				m_isFacingRight = true;
			}

			// With a jetpack the coefficient ramps from 0.5 at takeoff to 1.5 once about 0.63 s
			// have passed since last touching ground or water, plus half the item's custom value.
			float jetPackCoef = itemJetpack != null ? (0.5f + Mathf.Clamp01(3f * (GVars.SimuTime - m_lastTimeOnGroundOrWater - 0.3f)) + itemJetpack.m_customValue * 0.5f) : 1f;
			// Only the headroom between the scaled limit and the current horizontal speed is
			// allowed, floored at 0; e.g. limit 10 at speed 7 clamps the force to ±3.
			float speedMaxMvt = Mathf.Max(0.0f, m_uDesc.m_speedMax * jetPackCoef * (itemPotionSpeed != null ? itemPotionSpeed.m_customValue : 1f) * (SInputs.shift.IsKey() ? 0.5f : 1f) - Mathf.Abs(m_speed.x));
			m_forces.x = Mathf.Clamp(m_forces.x, -speedMaxMvt, speedMaxMvt);

			if (itemJetpack != null)
			{
				bool itemIsActive = false;
				// Energy defaults to a full 1 and is kept between 0 and 1 by MoveTowards.
				float itemEnergy = itemJetpack.GetMyVars().GetVar("JetpackEnergy", 1f);
				if (SInputs.up.IsKey() && !m_isUnderWater && itemEnergy > 0)
				{
					if (itemJetpack.IsJetpackWorking(this))
					{
						m_forces.y += 85f * SMain.SimuDeltaTime * (SInputs.shift.IsKey() ? 0.587f : 1f);
						MakeSound();
					}
					itemIsActive = true;

					// Only jetpacks with custom value 0 drain: a full tank lasts about 5.3 s, or
					// twice that with shift, and refills in 2 s on ground or in water.
					if (itemJetpack.m_customValue == 0f)
						itemEnergy = Mathf.MoveTowards(itemEnergy, 0f, 0.19f * SMain.SimuDeltaTime * (SInputs.shift.IsKey() ? 0.5f : 1f));
					SAudio.Get("jetpack").PlayLoop(Pos, 0.3f);
				}
				else if (m_onGround || m_isInWater)
					itemEnergy = Mathf.MoveTowards(itemEnergy, 1f, 0.5f * SMain.SimuDeltaTime);

				itemJetpack.GetMyVars().SetVar("JetpackEnergy", itemEnergy);
				// The flag update message is sent only when the active state changes, not every
				// frame.
				if (itemIsActive != itemJetpack.GetMyVars().IsJetpackActive)
				{
					itemJetpack.GetMyVars().IsJetpackActive = itemIsActive;
					SMessageSingleton<SMessageItemUpdateFlags>.Inst.Send(itemJetpack);
				}
			}
			else
			{
				// Releasing up resets the jump, so the later boosts only fire while up is still
				// held; landing also resets it, so holding up jumps again on touchdown.
				if (SInputs.up.IsKeyUp() || m_onGround)
					m_jumpMode = 0;
				// The first stage zeroes vertical speed and adds 15, scaled by the speed potion;
				// two more stages add 7 each after 0.1 s and 0.2 s.
				if ((m_onGround || (m_isInWater && !m_isUnderWater)) && m_jumpMode == 0 && SInputs.up.IsKey() && !SGame.CinematicPlayerNoControl)
				{
					SAudio.Get("jump").Play(Pos, 0.5f);
					m_jumpStartTime = GVars.SimuTime;
					m_jumpMode++;
					m_forces.y += 15 * (itemPotionSpeed != null ? itemPotionSpeed.m_customValue : 1f);
					m_speed.y = 0f;
				}
				else if (m_jumpMode == 1 && GVars.m_simuTimeD - m_jumpStartTime > 0.1f && !m_isUnderWater)
				{
					m_forces.y += 7f;
					m_jumpMode++;
				}
				else if (m_jumpMode == 2 && GVars.m_simuTimeD - m_jumpStartTime > 0.2f && !m_isUnderWater)
				{
					m_forces.y += 7f;
					m_jumpMode++;
				}
			}

			if (m_isInWater)
			{
				if (SInputs.down.IsKey())
					m_forces.y -= 50f * SMain.SimuDeltaTime;
			}
			// In water, a jetpack with custom value 0 adds a steady sinking force.
			if (m_isInWater && itemJetpack != null && itemJetpack.m_customValue == 0f)
				m_forces.y -= 20f * SMain.SimuDeltaTime;
			if (m_isUnderWater)
			{
				if (SInputs.up.IsKey())
					m_forces.y += 20f * SMain.SimuDeltaTime;
			}
		}
		return base.Update();
	}

	override protected void OnDeath(CUnit attacker, string damageCause = "")
	{
		SNetwork.GetPlayer(this).CleanItemVars();
		// A negative respawn delay means no respawn, so a game-over message is shown.
		if (SOutgame.Params.m_respawnDelay < 0)
			SSingletonScreen<SScreenMessages>.Inst.AddMessage(SLoc.GetText("MESSAGE_GAME_OVER"), SScreenMessages.MessageType.Normal, Vector2.up * 300, 5, 0.1f, 0.3f);
		// A monster kill sends the player's name and the monster code name, separated by '|'.
		if (attacker != null && attacker != this && attacker is CUnitMonster)
			SScreenHudChat.AddChatMessage_Networked("/system CHAT_DEATH_KILLED|" + GetPlayer().m_name + "|" + (attacker as CUnitMonster).UDesc.m_codeName);
		else
		{
			if (damageCause == "hit_down" || damageCause == "hit_up" || damageCause == "hit_side")
				SendDeathMessage("CHAT_DEATH_FALL");
			else if (damageCause == "drown")
				SendDeathMessage("CHAT_DEATH_DROWN");
			else if (damageCause == "crushed")
				SendDeathMessage("CHAT_DEATH_CRUSHED");
			else if (damageCause == "burnt")
				SendDeathMessage("CHAT_DEATH_BURNT");
			else if (damageCause == "rocket")
				SendDeathMessage("CHAT_DEATH_ROCKET");
			else
			{
				SendDeathMessage("CHAT_DEATH_OTHER");
				Debug.LogWarning("Player killed in unknown circumstances: attacker=" + attacker + " damageCause=" + damageCause);
			}
		}
		base.OnDeath(attacker);
	}

	/// <summary>
	/// Sends a system chat message with the text id and the player's name, separated by '|'.
	/// </summary>
	void SendDeathMessage(string strId)
	{
		SScreenHudChat.AddChatMessage_Networked("/system " + strId + "|" + GetPlayer().m_name);
	}
}
