/// <summary>
/// Starts a monster attack on every receiver. The monster id and a position are sent, and the
/// receiver calls Attack_Local with that position as the jump target.
/// </summary>
public class SMessageMonstersAttack : SMessageSingleton<SMessageMonstersAttack>
{
	public SMessageMonstersAttack() { }

	public override int GetBodySize()
	{
		// Monster id 2 + position packed into two ushorts (4).
		return 6;
	}

	public void Send(CUnitMonster unit, UnityEngine.Vector2 targetPos)
	{
		Send_Start();
		m_buffer.WriteUShort(unit.Id);
		m_buffer.WriteVector2_asUShort2(targetPos, 1024f, false);
		Send_End();
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		CUnitMonster cUnitMonster = SUnits.GetUnit(m_buffer.ReadUShort()) as CUnitMonster;
		if (cUnitMonster != null)
		{
			UnityEngine.Vector2 jumpTarget = m_buffer.ReadVector2_FromUshort2(1024f, false);
			cUnitMonster.Attack_Local(jumpTarget);
		}
	}
}
