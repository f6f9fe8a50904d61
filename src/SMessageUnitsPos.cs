/// <summary>
/// Broadcasts position, velocity, facing and hp for many non-player units in one message, at most
/// once every 0.1 s. Players are left to SMessagePlayerPos, and idle monsters are sent only on a
/// spread-out subset of frames. Receivers read fixed-size records until bufferEndPos and apply each
/// one to the matching unit.
/// </summary>
public class SMessageUnitsPos : SMessageSingleton<SMessageUnitsPos>
{
	public SMessageUnitsPos() { }

	public override int GetBodySize()
	{
		// -1 means there is no fixed size; the length is 14 bytes times the number of units
		// written.
		return -1;
	}

	public void Send(bool sendEvenIfNetworkControled = false)
	{
		if (!SNetwork.IsMulti() || !(SMain.TimeFrame > m_lastTimeSent + 0.1))
		{
			return;
		}
		Send_Start();
		for (int i = 0; i < SUnits.Units.Count; i++)
		{
			CUnit cUnit = SUnits.Units[i];
			CUnitMonster cUnitMonster = cUnit as CUnitMonster;
			if (cUnit is CUnitPlayer)
			{
				continue;
			}
			if (cUnit.IsNetworkControlled() && !sendEvenIfNetworkControled)
			{
				continue;
			}
			// Monsters that cannot move and either have no target or are dead are never sent.
			if (!cUnit.CanMove() && cUnitMonster != null && (cUnitMonster.Target == null || !cUnitMonster.IsAlive()))
			{
				continue;
			}
			// Monsters that cannot move, or that are dead with sqrMagnitude speed of 0.1 or less,
			// are sent only when frameCount % 31 equals (int)(GetRand()*30). For example, a rand
			// of 0.5 gives 15, so those monsters go out on frames 15, 46, 77 and so on.
			if (cUnitMonster != null && (!cUnitMonster.CanMove() || (!cUnitMonster.IsAlive() && !(cUnitMonster.GetSpeed().sqrMagnitude > 0.1f))) && UnityEngine.Time.frameCount % 31 != (int)(cUnitMonster.GetRand() * 30f))
			{
				continue;
			}
			// Each record is id 2 + position 4 + velocity 4 + angle 2 + hp 2 = 14 bytes.
			m_buffer.WriteUShort(cUnit.Id);
			m_buffer.WriteVector2_asUShort2(cUnit.Pos, 1024f, true);
			m_buffer.WriteVector2_asShort2(cUnit.GetSpeed(), 100f);
			m_buffer.WriteFloat_asShort(UnityEngine.Mathf.Atan2(cUnit.GetLookingDirection().y, cUnit.GetLookingDirection().x), 3.5f);
			m_buffer.WriteFloat_asUShort(cUnit.GetHp(), 20000f, true);
		}
		Send_End();
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		while (m_buffer.m_pos < bufferEndPos)
		{
			// All fields are read before the unit lookup, so a missing unit does not misalign the
			// records that follow.
			ushort iID = m_buffer.ReadUShort();
			UnityEngine.Vector2 pos = m_buffer.ReadVector2_FromUshort2(1024f, true);
			UnityEngine.Vector2 speed = m_buffer.ReadVector2_FromShort2(100f);
			float lookingAngle = m_buffer.ReadFloat_fromShort(3.5f);
			float hp = m_buffer.ReadFloat_fromUShort(20000f, false);
			CUnit unit = SUnits.GetUnit(iID);
			if (unit != null)
			{
				unit.UpdateNetworkPos(pos, speed, lookingAngle);
				unit.SetHp(hp);
			}
			else
			{
				UnityEngine.Debug.LogWarning("- Unit not found: SMessageUnitsPos received from " + steamIdRemote + " with id=" + iID + " pos=" + pos + " speed=" + speed);
			}
		}
	}
}
