/// <summary>
/// Sends the rocket cinematic step and the post-game flag from any peer that is not a client, and
/// the receiver applies both locally through SGame.
/// </summary>
public class SMessageRocketChangeStep : SMessageSingleton<SMessageRocketChangeStep>
{
	public SMessageRocketChangeStep()
	{
	}

	public override int GetBodySize()
	{
		return 2;
	}

	public override bool IsTraced()
	{
		return true;
	}

	public void Send(GVars.RocketStep step, bool postgame)
	{
		if (!SNetwork.IsClient())
		{
			Send_Start(0uL);
			m_buffer.WriteByte((byte)step);
			m_buffer.WriteBool(postgame);
			Send_End();
		}
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		// C# evaluates arguments left to right, so the step byte is read before the bool, matching
		// the write order.
		SSingleton<SGame>.Inst.ChangeCinematicRocketStep_local((GVars.RocketStep)m_buffer.ReadByte(), m_buffer.ReadBool());
	}
}
