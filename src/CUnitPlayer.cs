/*
 * The body of a player in the world, the local one (CUnitPlayerLocal) or a remote one. Its
 * equipment comes from the player's inventory and item vars. The local body breathes (air runs
 * out under water, then it drowns), drops its loot where it dies and comes back at the spawn point
 * after the respawn delay, invincible for a moment.
 */
using System.Collections.Generic;
using UnityEngine;

public class CUnitPlayer : CUnit
{
	public new class CDesc : CUnit.CDesc
	{
		public CTile m_tileHeadSkinEyes;
		public CTile m_tileHeadHairs;
		public CTile m_tileJetpack;

		/// <summary>
		/// The female body, the arms and the armors lie on the same sheet, in the rows under the
		/// body tiles (built on first use).
		/// </summary>
		Dictionary<(CTile, int), CTile> m_tilesVariants = new Dictionary<(CTile, int), CTile>();

		public CDesc(float speed, Vector2 size, int hpMax, CTile animStand, CTile animFight, CTile animRun, CTile animJump)
			: base(0, speed, size, hpMax, 0, "units/player", animStand, animRun, animJump, animFight)
		{
			m_tileHeadSkinEyes = G.m_tilePlayerHead;
			m_tileHeadHairs = new CTile(G.m_tilePlayerHead.m_tileIndex.x + 4, G.m_tilePlayerHead.m_tileIndex.y, 6);
			m_tileJetpack = new CTile(0, 4, animRun.m_nbImages);
			foreach (CTile tile in new CTile[] { m_tileHeadSkinEyes, m_tileHeadHairs, m_tileJetpack })
				tile.CreateSprite(m_anims.m_texture);
		}
		public CTile GetAnim(CTile anim, bool isFemale)
		{
			return isFemale ? GetVariant(anim, 6) : anim;
		}
		public CTile GetAnimArm(CTile anim, bool isBackArm, bool isFemale)
		{
			return GetVariant(anim, (isBackArm ? 1 : 2) + (isFemale ? 6 : 0));
		}
		public CTile GetAnimArmor(CTile anim, int armorTileId, bool isFemale)
		{
			return GetVariant(anim, 12 + armorTileId);
		}
		CTile GetVariant(CTile anim, int rowsDown)
		{
			CTile tile;
			if (!m_tilesVariants.TryGetValue((anim, rowsDown), out tile))
			{
				tile = anim.Clone().ModifTile(0, rowsDown);
				tile.CreateSprite(m_anims.m_texture);
				m_tilesVariants[(anim, rowsDown)] = tile;
			}
			return tile;
		}
	}

	const float RespawnInvincibleDuration = 3f;
	/// <summary>
	/// Seconds of air under water.
	/// </summary>
	const float AirDuration = 15f;

	protected bool m_isFacingRight = true;
	protected float m_lastTimeOnGroundOrWater;
	protected bool m_isInWaterLastFrame;
	protected bool m_onGroundLastFrame;

	Vector2 m_posLastOnGroundOrWater;
	float m_air = 1f;
	float m_lastDrownTime = float.MinValue;
	float m_respawnTime = float.MinValue;
	float m_lastTimeSound = float.MinValue;
	float m_lastTimeSoundLoud = float.MinValue;
	CItem m_itemUsed;
	float m_itemUsedTime = float.MinValue;

	public CUnitPlayer(CUnit.CDesc uDesc, Vector2 pos) : base(uDesc, pos)
	{
		m_posLastOnGroundOrWater = pos;
	}

	public new CDesc UDesc { get { return m_uDesc as CDesc; } set { m_uDesc = value; } }
	public Vector2 PosLastOnGroundOrWater { get { return m_posLastOnGroundOrWater; } }
	public override Vector2 PosFire { get { return PosCenter + new Vector2(0f, 0.1f) + 0.5f * m_lookingDirection.normalized; } }

	internal override bool Update()
	{
		bool res = base.Update();
		if (m_onGround || m_isInWater)
		{
			m_lastTimeOnGroundOrWater = GVars.SimuTime;
			m_posLastOnGroundOrWater = m_pos;
		}
		if (IsNetworkControlled())
			return res;
		if (IsAlive())
		{
			CItem_Device rebreather = GetPlayer().m_inventory.GetBestActiveOfGroup(GItems.ultimateRebreather.m_groupId, true);
			m_air = m_isUnderWater && rebreather == null ? Mathf.Max(0f, m_air - SMain.SimuDeltaTime / AirDuration) : Mathf.Min(1f, m_air + SMain.SimuDeltaTime);
			if (m_air <= 0f && GVars.SimuTime > m_lastDrownTime + 1f)
			{
				m_lastDrownTime = GVars.SimuTime;
				Damage(0.1f * GetHpMax(), null, true, "drown");
			}
		}
		else if (SOutgame.Params.m_respawnDelay >= 0 && GVars.SimuTime > m_deathTime + SOutgame.Params.m_respawnDelay)
		{
			Respawn();
		}
		return res;
	}

	void Respawn()
	{
		m_hp = GetHpMax();
		m_air = 1f;
		m_speed = Vector2.zero;
		m_respawnTime = GVars.SimuTime;
		Pos = SWorld.GetBestValidSpawnPoint(false);
	}

	internal override void Damage_Local(float damage, CUnit attacker = null, bool showDamage = false, string damageCause = "")
	{
		if (IsRespawnInvincible())
			return;
		base.Damage_Local(damage, attacker, showDamage, damageCause);
	}

	/// <summary>
	/// The local player drops its loot (all but its devices and weapons) where it dies.
	/// </summary>
	protected override void OnDeath(CUnit attacker, string damageCause = "")
	{
		base.OnDeath(attacker, damageCause);
		if (IsNetworkControlled())
			return;
		SSingleton<SMinimap>.Inst.OnPlayerDeadDropLoot(m_pos);
		CInventory inv = GetPlayer().m_inventory;
		foreach (CStack stack in inv.Items.ToArray())
		{
			if (stack.m_item is CItem_Device || stack.m_item is CItem_Weapon)
				continue;
			for (int n = stack.m_nb; n > 0; n--)
			{
				SMessageSingleton<SMessageRequestThrow>.Inst.Send(stack.m_item, PosCell, true);
				if (inv.RemoveFromInventory(stack.m_item, 1))
					SPickups.CreatePickup(stack.m_item, 1f, PosCenter, true, this, null, true);
			}
		}
	}

	public CPlayer GetPlayer()
	{
		return SNetwork.GetPlayer(this);
	}
	public bool IsFacingRight()
	{
		return m_isFacingRight;
	}
	public void AddHp(float hp)
	{
		m_hp = Mathf.Min(GetHpMax(), m_hp + hp);
		SSingletonScreen<SScreenHud>.Inst.AddPopText("+" + Mathf.Round(hp), Pos, SScreenHud.PopTextType.Bonus);
	}
	/// <summary>
	/// The weapon selected, or for a moment the item just used (the miniaturizor).
	/// </summary>
	public CItem GetItemHold()
	{
		if (GVars.SimuTime < m_itemUsedTime + 0.3f)
			return m_itemUsed;
		CItem item = GetPlayer().m_inventory.GetItemSelected();
		return item is CItem_Weapon ? item : null;
	}
	public void SetItemUsed(CItem item)
	{
		m_itemUsed = item;
		m_itemUsedTime = GVars.SimuTime;
	}
	/// <summary>
	/// The local player is there while its character screen is open; a remote player while its
	/// positions stop coming (the game pauses on that screen).
	/// </summary>
	public bool IsInCharacterScreen()
	{
		if (!IsNetworkControlled())
			return SSingletonScreen<SScreenCharacter>.Inst.IsActive();
		return GVars.SimuTime > GetPlayer().m_lastTimeMessagePosReceived + 1f;
	}
	public bool IsStealth()
	{
		CItem_Device item = GetPlayer().m_inventory.GetBestActiveOfGroup("Invisibility", true);
		return item != null && item.IsDurationItemActive(GetPlayer());
	}
	public bool IsInvisible()
	{
		return GItems.potionInvisibility.IsDurationItemActive(GetPlayer());
	}
	public bool IsRespawnInvincible()
	{
		return GVars.SimuTime < m_respawnTime + RespawnInvincibleDuration;
	}
	public bool IsJetpackOn()
	{
		CItem_Device item = GetPlayer().m_inventory.GetBestActiveOfGroup("Jetpack", true);
		return item != null && item.GetVars(this).IsJetpackActive;
	}
	public float GetJetpackEnergy()
	{
		CItem_Device item = GetPlayer().m_inventory.GetBestActiveOfGroup("Jetpack", true);
		return item != null ? item.GetVars(this).GetVar("JetpackEnergy", 1f) : 1f;
	}
	/// <summary>
	/// The breath left, from 0 to 1.
	/// </summary>
	public float GetAir()
	{
		return m_air;
	}
	/// <summary>
	/// Loud sounds (the jetpack) also break the stealth of the invisibility devices; any sound (the
	/// miniaturizor too) breaks the invisibility potion and draws the monsters around.
	/// </summary>
	public void MakeSound(bool isLoud = true)
	{
		m_lastTimeSound = GVars.SimuTime;
		if (isLoud)
			m_lastTimeSoundLoud = GVars.SimuTime;
	}
	public float GetLastTimeMadeSound(bool isLoud)
	{
		return isLoud ? m_lastTimeSoundLoud : m_lastTimeSound;
	}
	/// <summary>
	/// The best armor worn adds its value to the body's armor.
	/// </summary>
	public override int GetArmor()
	{
		CItem_Device armor = GetPlayer().m_inventory.GetBestActiveOfGroup("Armor", true);
		return base.GetArmor() + (armor != null ? (int)armor.m_customValue : 0);
	}
	public override float GetArmorMult()
	{
		CItem_Device potion = GetPlayer().m_inventory.GetBestActiveOfGroup("PotionArmor");
		return potion != null ? potion.m_customValue : 1f;
	}
}
