/// <summary>
/// Replicates damage dealt to a unit. Send writes the unit id, the amount, the attacker id and a
/// display flag, and each receiver applies them through Damage_Local on its own copy of the unit.
/// Send does nothing outside multiplayer.
/// </summary>
public class SMessageDoDamage : SMessageSingleton<SMessageDoDamage>
{
	public SMessageDoDamage() { }

	public override int GetBodySize()
	{
		// Unit id 2 + damage 4 + attacker id 2 + flag 1 = 9 bytes, in the order Send writes them.
		return 9;
	}

	public void Send(CUnit unit, float damage, CUnit attacker, bool showDamage)
	{
		if (!SNetwork.IsMulti())
		{
			return;
		}
		Send_Start();
		m_buffer.WriteUShort(unit.Id);
		m_buffer.WriteFloat(damage);
		// When there is no attacker, ushort.MaxValue stands in the attacker field.
		m_buffer.WriteUShort((attacker != null) ? attacker.Id : ushort.MaxValue);
		m_buffer.WriteBool(showDamage);
		Send_End();
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		ushort iID = m_buffer.ReadUShort();
		CUnit unit = SUnits.GetUnit(iID);
		if (unit != null)
		{
			float damage = m_buffer.ReadFloat();
			CUnit attacker = SUnits.GetUnit(m_buffer.ReadUShort());
			bool isShowDamage = m_buffer.ReadBool();
			unit.Damage_Local(damage, attacker, isShowDamage);
		}
		else
		{
			UnityEngine.Debug.LogWarning("Unit " + iID + " not found");
		}
	}
}
