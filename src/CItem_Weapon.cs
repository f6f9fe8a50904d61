using UnityEngine;

/// <summary>
/// A weapon or tool held in hand. While it is selected and the fire key is held it is used at the
/// mouse: each use fires its attack's bullets and heats it up; it cools down over time and stops
/// firing while in cooldown or at the heat limit (SItems.HeatingMax). The ultimate tools change
/// the cell under the mouse instead of firing.
/// </summary>
public class CItem_Weapon : CItem
{
	/// <summary>
	/// Heat lost per second.
	/// </summary>
	public const float CoolingSpeed = 0.5f;

	public CAttackDesc m_attackDesc;
	public float m_heatingPerUse = 0.1f;

	public CItem_Weapon(CTile tile, CTile tileIcon, CAttackDesc attackDesc) : base(tile, tileIcon)
	{
		m_attackDesc = attackDesc;
		m_categoryId = "CITEM_WEAPON";
		m_tileTextureName = "items_devices";
	}

	public bool IsInCooldown()
	{
		return GVars.SimuTime < GetMyVars().TimeLastUse + m_attackDesc.m_cooldown;
	}

	public bool IsHeatMax()
	{
		return GetMyVars().Heating >= SItems.HeatingMax;
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
		CItemVars vars = GetMyVars();
		vars.Heating = Mathf.Max(0f, vars.Heating - CoolingSpeed * SMain.SimuDeltaTime);

		if (this == SItems.GetMyInventory().GetItemSelected() && SInputs.fire.IsKey() && SSingleton<SDisplay>.Inst.GetFocus() == null
			&& !IsInCooldown() && !IsHeatMax())
		{
			Use();
		}
	}

	internal override void Use_Local(CPlayer player, Vector2 pos, bool isShift)
	{
		CUnitPlayer unit = player.m_unitPlayer;
		CItemVars vars = GetVars(player);
		if (unit == null || !unit.IsAlive())
			return;
		vars.TimeLastUse = GVars.SimuTime;
		vars.Heating += m_heatingPerUse;

		for (int i = 0; i < m_attackDesc.m_nbAttacks; i++)
			SSingleton<SBullets>.Inst.FireBullet(m_attackDesc, unit, unit.PosFire, pos);
		if (m_attackDesc.m_nbAttacks > 0)
			SMisc.PlaySound(m_attackDesc.Sound, unit.PosFire);

		int2 cell = new int2(pos);
		if (!SWorld.GridRectM2.Contains(cell))
			return;
		if (this == GItems.gunStorm && player.IsMe())
		{
			if (SNetwork.IsClient())
				SMessageSingleton<SMessageRequestStormRain>.Inst.Send(cell);
			else
				GunStorm_MakeRain_local(cell);
		}
		if (!SWorld.Grid[cell.x, cell.y].IsPassable())
			return;
		if (this == GItems.ultimateWaterPistol || this == GItems.ultimateLavaPistol)
		{
			SWorld.Grid[cell.x, cell.y].m_water += 0.5f;
			SWorld.Grid[cell.x, cell.y].SetFlag(CCell.Flag_IsLava, this == GItems.ultimateLavaPistol);
		}
		else if (this == GItems.ultimateSpongePistol)
		{
			for (int i = -1; i <= 1; i++)
				for (int j = -1; j <= 1; j++)
					SWorld.Grid[cell.x + i, cell.y + j].m_water = 0f;
		}
		else if (this == GItems.ultimateTotoroGun && !SNetwork.IsClient())
		{
			// Grows the plant under the mouse, or the one standing on the cell below.
			for (int j = cell.y; j >= cell.y - 1; j--)
			{
				CItem_Plant plant = SWorld.Grid[cell.x, j].GetContent() as CItem_Plant;
				if (plant != null)
				{
					SSingleton<SWorldDll>.Inst.ProcessPlant(cell.x, j, plant, false, true);
					SWorldNetwork.OnSetContent(cell.x, j);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Host side: a burst of rain over the target, falling from the sky with a lightning strike.
	/// </summary>
	public void GunStorm_MakeRain_local(int2 target)
	{
		for (int i = -3; i <= 3; i++)
		{
			for (int j = 0; j <= 3; j++)
			{
				int2 p = target + new int2(i, j);
				if (SWorld.GridRectM2.Contains(p) && SWorld.Grid[p.x, p.y].IsPassable() && !SWorld.Grid[p.x, p.y].IsLava())
					SWorld.Grid[p.x, p.y].m_water += 0.3f;
			}
		}
		SItems.AddLightningStrike((Vector2)target + new Vector2(0.5f, 12f), (Vector2)target + new Vector2(0.5f, 0.5f), SItems.LightningStrikeMode.Small);
	}
}
