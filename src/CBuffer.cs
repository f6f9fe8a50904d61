using System;
using System.Buffers.Binary;
using UnityEngine;

/// <summary>
/// A flat byte array with a cursor: every write puts fixed-width data at m_pos and moves it on,
/// every read does the same. Numbers are little-endian. The quantized forms map [0,max] onto a
/// ushort and [-max,max] onto a short.
/// </summary>
public class CBuffer
{
	/// <summary>
	/// 1 MiB, the same on every peer: a received packet is read into it whole.
	/// </summary>
	public byte[] m_data = new byte[1048576];
	public int m_pos;

	public void WriteByte(byte v) { m_data[m_pos++] = v; }
	public byte ReadByte() { return m_data[m_pos++]; }
	public void WriteBool(bool v) { m_data[m_pos++] = (byte)(v ? 1 : 0); }
	public bool ReadBool() { return m_data[m_pos++] != 0; }
	public void WriteShort(short v) { BinaryPrimitives.WriteInt16LittleEndian(Next(2), v); }
	public short ReadShort() { return BinaryPrimitives.ReadInt16LittleEndian(Next(2)); }
	public void WriteUShort(ushort v) { BinaryPrimitives.WriteUInt16LittleEndian(Next(2), v); }
	public ushort ReadUShort() { return BinaryPrimitives.ReadUInt16LittleEndian(Next(2)); }
	public void WriteInt(int v) { BinaryPrimitives.WriteInt32LittleEndian(Next(4), v); }
	public int ReadInt() { return BinaryPrimitives.ReadInt32LittleEndian(Next(4)); }
	public void WriteUInt(uint v) { BinaryPrimitives.WriteUInt32LittleEndian(Next(4), v); }
	public uint ReadUInt() { return BinaryPrimitives.ReadUInt32LittleEndian(Next(4)); }
	public void WriteULong(ulong v) { BinaryPrimitives.WriteUInt64LittleEndian(Next(8), v); }
	public ulong ReadULong() { return BinaryPrimitives.ReadUInt64LittleEndian(Next(8)); }
	public void WriteFloat(float v) { BinaryPrimitives.WriteSingleLittleEndian(Next(4), v); }
	public float ReadFloat() { return BinaryPrimitives.ReadSingleLittleEndian(Next(4)); }
	public void WriteVector2(Vector2 v) { WriteFloat(v.x); WriteFloat(v.y); }
	public Vector2 ReadVector2() { return new Vector2(ReadFloat(), ReadFloat()); }
	public void WriteUShort2(ushort2 v) { WriteUShort(v.x); WriteUShort(v.y); }
	public ushort2 ReadUShort2() { return new ushort2(ReadUShort(), ReadUShort()); }

	/// <summary>
	/// An int length, then the bytes.
	/// </summary>
	public void WriteByteArray(byte[] v)
	{
		WriteInt(v.Length);
		v.CopyTo(Next(v.Length));
	}

	public byte[] ReadByteArray()
	{
		return Next(ReadInt()).ToArray();
	}

	public void WriteVector2_asUShort2(Vector2 v, float max, bool roundUp = false) { WriteFloat_asUShort(v.x, max, roundUp); WriteFloat_asUShort(v.y, max, roundUp); }
	public Vector2 ReadVector2_FromUshort2(float max, bool roundUp = false) { return new Vector2(ReadFloat_fromUShort(max), ReadFloat_fromUShort(max)); }
	public void WriteVector2_asShort2(Vector2 v, float max) { WriteFloat_asShort(v.x, max); WriteFloat_asShort(v.y, max); }
	public Vector2 ReadVector2_FromShort2(float max) { return new Vector2(ReadFloat_fromShort(max), ReadFloat_fromShort(max)); }
	public void WriteFloat_asShort(float v, float max) { WriteShort((short)Math.Round(Math.Clamp(v / max, -1f, 1f) * short.MaxValue)); }
	public float ReadFloat_fromShort(float max) { return ReadShort() * max / short.MaxValue; }

	/// <summary>
	/// roundUp rounds up instead of to the nearest step, so that a value above 0 (the HP of a
	/// living unit) never arrives as 0. The wire format is the same either way, so the reader's
	/// flag changes nothing.
	/// </summary>
	public void WriteFloat_asUShort(float v, float max = 1f, bool roundUp = false)
	{
		double q = Math.Clamp(v / max, 0f, 1f) * ushort.MaxValue;
		WriteUShort((ushort)(roundUp ? Math.Ceiling(q) : Math.Round(q)));
	}

	public float ReadFloat_fromUShort(float max = 1f, bool roundUp = false) { return ReadUShort() * max / ushort.MaxValue; }

	/// <summary>
	/// The next size bytes, with the cursor moved past them.
	/// </summary>
	Span<byte> Next(int size)
	{
		m_pos += size;
		return new Span<byte>(m_data, m_pos - size, size);
	}
}
