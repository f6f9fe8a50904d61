using UnityEngine;

/// <summary>
/// Base of every network message: its id, its body size (fixed, or -1 for a size written before
/// the body), and the writing of its bytes into the buffers of SNetworkMessages.
/// A message is written as [byte id][int body size, only when variable][body].
/// </summary>
public abstract class SMessageBase
{
	/// <summary>
	/// 0 until SNetworkMessages.OnInit hands out an id; a constructor may set it in advance.
	/// </summary>
	protected int m_messageId;
	protected CBuffer m_buffer;
	protected float m_lastTimeSent;
	/// <summary>
	/// 0 sends to every other player in the lobby.
	/// </summary>
	ulong m_steamIdTarget;
	/// <summary>
	/// Where the message being sent starts in the staging buffer.
	/// </summary>
	int m_posStart;

	public int MessageId { get { return m_messageId; } set { m_messageId = value; } }

	/// <summary>
	/// -1 means a variable size, written as an int before the body.
	/// </summary>
	public abstract int GetBodySize();

	public virtual bool IsTraced()
	{
		return false;
	}

	/// <summary>
	/// Such a message is skipped when it arrives while we are in no lobby.
	/// </summary>
	public virtual bool IsMessageOnlyInLobby()
	{
		return true;
	}

	protected abstract void OnReceived(ulong steamIdRemote, uint bufferEndPos);

	/// <summary>
	/// bufferEndPos is the end of the body in buffer.m_data.
	/// </summary>
	internal void OnReceivedBase(ulong steamIdRemote, CBuffer buffer, uint bufferEndPos)
	{
		m_buffer = buffer;
		OnReceived(steamIdRemote, bufferEndPos);
	}

	/// <summary>
	/// Writes the header into the staging buffer, after what is already there, so that a message
	/// sent while another one is being written leaves it whole. 0 broadcasts.
	/// </summary>
	protected void Send_Start(ulong steamIdTarget = 0)
	{
		m_steamIdTarget = steamIdTarget;
		m_buffer = SSingleton<SNetworkMessages>.Inst.GetBuffer(0);
		m_posStart = m_buffer.m_pos;
		m_buffer.WriteByte((byte)m_messageId);
		if (GetBodySize() < 0)
		{
			m_buffer.m_pos += 4;
		}
	}

	/// <summary>
	/// Closes the message and copies it to the buffer of its target, or of every other player in
	/// the lobby now, then rewinds the staging buffer. The flag is not used.
	/// </summary>
	protected void Send_End(bool flag = true)
	{
		int bodySize = GetBodySize();
		if (bodySize < 0)
		{
			bodySize = m_buffer.m_pos - m_posStart - 5;
			m_buffer.m_pos = m_posStart + 1;
			m_buffer.WriteInt(bodySize);
			m_buffer.m_pos += bodySize;
		}
		else
		{
			// The receiver always skips the declared size, so the body is padded with zeros (or cut) to it.
			int bodyEnd = m_posStart + 1 + bodySize;
			if (m_buffer.m_pos < bodyEnd)
			{
				System.Array.Clear(m_buffer.m_data, m_buffer.m_pos, bodyEnd - m_buffer.m_pos);
			}
			m_buffer.m_pos = bodyEnd;
		}
		int size = m_buffer.m_pos - m_posStart;
		if (m_steamIdTarget != 0)
		{
			CopyTo(m_steamIdTarget, size);
		}
		else
		{
			for (int i = 0; i < SNetwork.Players.Count; i++)
			{
				if (SNetwork.Players[i].m_isInLobby && !SNetwork.Players[i].IsMe())
				{
					CopyTo(SNetwork.Players[i].m_steamId, size);
				}
			}
		}
		m_buffer.m_pos = m_posStart;
		m_lastTimeSent = SMain.TimeFrame;
		SSingleton<SDebug>.Inst.UpdateNetworkStats(this, size);
		if (IsTraced())
		{
			Debug.Log("\t\t●→ " + Time.realtimeSinceStartup + " " + ToString() + "(" + m_messageId + ") to " + m_steamIdTarget + " (size=" + size + " frame=" + Time.frameCount + ")");
		}
	}

	void CopyTo(ulong steamIdTarget, int size)
	{
		CBuffer buffer = SSingleton<SNetworkMessages>.Inst.GetBuffer(steamIdTarget);
		System.Array.Copy(m_buffer.m_data, m_posStart, buffer.m_data, buffer.m_pos, size);
		buffer.m_pos += size;
	}
}
