/*
 * Computes each machine's electric output for a cell and handles player activation of switches,
 * sensors and the rocket top. Output starts from the item's electric value and is zeroed or
 * replaced by item type. The clock, toggle and delay pack their state into the cell's custom data
 * and rewrite it on every call, so each output call advances them. Gates read the outputs of cells
 * (i-1, j-1) and (i-1, j). Activation changes the flags or custom data that the output logic
 * reads.
 */
using UnityEngine;

public class CItem_Machine : CItemCell
{
	/// <summary>
	/// Sensor range. A negative value detects only units whose collision rect covers the cell;
	/// otherwise it is a radius added to half the unit's height.
	/// </summary>
	public float m_customValue = 0f;
	internal CTile m_tileAlternative = null;

	public CItem_Machine(CTile tile, CTile tileIcon, ushort hpMax, uint mainColor, Anchor anchor = Anchor.None)
		: base(tile, tileIcon, hpMax, mainColor, anchor)
	{
		m_categoryId = "CITEM_MACHINE";
		m_tileTextureName = "items_machines";
	}

	// 0 to 255
	public override int GetElectricityProducedByItem(int i, int j)
	{
		var cellPos = new Vector2(i + 0.5f, j + 0.5f);
		int electricity = m_electricValue;
		// Custom data keeps the state in bit 0 and a counter in the higher bits.
		int state = SWorld.Grid[i, j].GetCustomData() % 2;
		int dtFromLastSwitch = (SWorld.Grid[i, j].GetCustomData() >> 1);
		if (this == GItems.generatorSun && SWorld.Grid[i, j].m_light.Min <= 140)
		{
			electricity = 0;
		}
		else if (this == GItems.elecWaterSensor && SWorld.Grid[i, j].m_water < 0.2f)
		{
			electricity = 0;
		}
		else if (this == GItems.elecProximitySensor || this == GItems.elecDistanceSensor)
		{
			// For sensors, the whole custom data is the detection mode, cycled 0, 1, 2 by
			// activation.
			var detectType = SWorld.Grid[i, j].GetCustomData(); // 0:monster, 1:player, 2:both
			bool thereIs = false;
			for (int k = 0; k < SUnits.Units.Count; k++)
			{
				var unit = SUnits.Units[k];
				if (unit != null && unit.IsAlive())
				{
					if ((detectType != 0 && unit is CUnitPlayer) || (detectType != 1 && unit is CUnitMonster))
					{
						if (m_customValue < 0f && !SMisc.IsCellInRect(unit.RectCol, new int2(i, j)))
							continue;
						// Compares squared distances. Range 3 and unit height 2 give a threshold
						// of 16, so a unit at distance 4 is not detected.
						if (m_customValue >= 0f && (unit.PosCenter - cellPos).sqrMagnitude >= Mathf.Pow(m_customValue + unit.RectCol.height / 2f, 2f))
							continue;
						thereIs = true;
					}
				}
			}
			if (thereIs == false)
				electricity = 0;
		}
		else if (this == GItems.elecClock)
		{
			// The counter runs 1, 2, then resets at 3 with a flip, so the output holds for three
			// calls before changing.
			if (++dtFromLastSwitch == 3)
			{
				dtFromLastSwitch = 0;
				state = 1 - state;
			}
			SWorld.Grid[i, j].SetCustomData(dtFromLastSwitch * 2 + state);
			electricity = state * 255;
		}
		else if (this == GItems.elecToggle)
		{
			// The counter bits store the previous input level, so the state flips only when the
			// input goes from 0 to 1.
			var polarity = (SWorld.Grid[i - 1, j - 1].m_elecProd > 0 ? 1 : 0);
			if (dtFromLastSwitch == 0 && polarity == 1)
				state = 1 - state;
			dtFromLastSwitch = polarity;
			SWorld.Grid[i, j].SetCustomData(dtFromLastSwitch * 2 + state);
			electricity = state * 255;
		}
		else if (this == GItems.elecDelay)
		{
			// Works as a shift register. Bit 0 is output now, and the input enters at bit 2, so it
			// reaches the output on the third call after.
			int value = SWorld.Grid[i, j].GetCustomData();
			electricity = (value % 2) * 255;
			value >>= 1;
			value += (SWorld.Grid[i - 1, j - 1].m_elecProd > 0 ? 4 : 0);
			SWorld.Grid[i, j].SetCustomData(value);
		}
		else if (this == GItems.elecNOT)
		{
			electricity = SWorld.Grid[i - 1, j - 1].m_elecProd > 0 ? 0 : 255;
		}
		else if (this == GItems.elecAND)
		{
			electricity = SWorld.Grid[i - 1, j - 1].m_elecProd > 0 && SWorld.Grid[i - 1, j].m_elecProd > 0 ? 255 : 0;
		}
		else if (this == GItems.elecOR)
		{
			electricity = SWorld.Grid[i - 1, j - 1].m_elecProd > 0 || SWorld.Grid[i - 1, j].m_elecProd > 0 ? 255 : 0;
		}
		else if (this == GItems.elecXOR)
		{
			electricity = SWorld.Grid[i - 1, j - 1].m_elecProd > 0 ^ SWorld.Grid[i - 1, j].m_elecProd > 0 ? 255 : 0;
		}
		return electricity;
	}

	public override void Init()
	{
		base.Init();

        // Negative-value machines and switches get a second sprite, taken from the next tile index
        // along x in the same texture.
        if (m_electricValue < 0 || this == GItems.elecSwitch || this == GItems.elecSwitchPush)
        {
            m_tileAlternative = new CTile(m_tile.m_tileIndex.x + 1, m_tile.m_tileIndex.y, 1, m_tile.m_tileSize.x);
            m_tileAlternative.CreateSprite(m_tile.m_textureName);
        }
    }

	public override void Activate_Local(CPlayer player, int2 pos)
	{
        if (this == GItems.rocketTop)
		{
            if (!SSingleton<SGame>.Inst.CheckRocketIntegrity(pos))
                SSingletonScreen<SScreenMessages>.Inst.AddMessage(SLoc.GetText("MESSAGE_ROCKET_UNFINISHED"), SScreenMessages.MessageType.Red, Vector2.up * 300f, 1.5f);
            else
                SSingleton<SGame>.Inst.RocketActivation(player, pos);
		}
		else if (this == GItems.elecSwitch)
		{
			// A switch flips the flag on each activation; the push switch only sets it.
			var prevValue = SWorld.Grid[pos.x, pos.y].HasFlag(CCell.Flag_CustomData0);
			SWorld.Grid[pos.x, pos.y].SetFlag(CCell.Flag_CustomData0, !prevValue);
		}
		else if (this == GItems.elecSwitchPush)
		{
			SWorld.Grid[pos.x, pos.y].SetFlag(CCell.Flag_CustomData0, true);
        }		
        else if (this == GItems.elecProximitySensor || this == GItems.elecDistanceSensor)
        {
            var curValue = SWorld.Grid[pos.x, pos.y].GetCustomData();
            SWorld.Grid[pos.x, pos.y].SetCustomData((curValue + 1) % 3);
        }

        base.Activate_Local(player, pos);
	}

	/// <summary>
	/// A wire fits if its cell has a background surface or backwall, or content anchorable
	/// everywhere. For direction 0, the cell at x+1 may supply this instead. For direction 1, the
	/// cell at y+1 may supply it, or the cell may hold a platform.
	/// </summary>
	internal bool CanWireBePlacedAt(int2 p, int wireDir)
	{
		return SWorld.Grid[p.x, p.y].HasBgSurfaceOrBackwall() == true || SWorld.Grid[p.x, p.y].IsContentAnchorableByBig() == Anchorable.Everywhere
			|| (wireDir == 0 && (SWorld.Grid[p.x + 1, p.y].HasBgSurfaceOrBackwall() == true || SWorld.Grid[p.x + 1, p.y].IsContentAnchorableByBig() == Anchorable.Everywhere))
			|| (wireDir == 1 && (SWorld.Grid[p.x, p.y + 1].HasBgSurfaceOrBackwall() == true || SWorld.Grid[p.x, p.y + 1].IsContentAnchorableByBig() == Anchorable.Everywhere || SWorld.Grid[p.x, p.y].IsContentPlatform()));
	}
}
