/// <summary>
/// Propagates a monster's new target together with its night-spawn flag and current hp. Receivers
/// apply all three to their copy of the monster.
/// </summary>
public class SMessageMonsterChangeTarget : SMessageSingleton<SMessageMonsterChangeTarget>
{
	public SMessageMonsterChangeTarget() { }

	public override int GetBodySize()
	{
		// Monster id 2 + target id 2 + flag 1 + packed hp 2.
		return 7;
	}

	internal void Send(CUnitMonster monster, CUnit target)
	{
		Send_Start();
		m_buffer.WriteUShort(monster.Id);
		// When there is no target, ushort.MaxValue stands in the target field.
		m_buffer.WriteUShort((target != null) ? target.Id : ushort.MaxValue);
		m_buffer.WriteBool(monster.IsNightSpawn());
		// Hp is packed into two bytes with 20000 as the range bound.
		m_buffer.WriteFloat_asUShort(monster.GetHp(), 20000f, true);
		Send_End();
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		CUnitMonster cUnitMonster = SUnits.GetUnit(m_buffer.ReadUShort()) as CUnitMonster;
		if (cUnitMonster != null)
		{
			CUnit target = SUnits.GetUnit(m_buffer.ReadUShort());
			cUnitMonster.SetTargetFromNetwork(target);
			cUnitMonster.SetNightSpawn(m_buffer.ReadBool());
			cUnitMonster.SetHp(m_buffer.ReadFloat_fromUShort(20000f, false));
		}
	}
}
