/*
 * Static helpers shared by the whole game: maths, colours, directions, bits, debug drawing,
 * world/GUI coordinates, scene objects, and the name-based serialization of CParams and GVars
 * used by saves, lobby data and the join message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

public static class SMisc
{
	/// <summary>
	/// The four directions in turning order (right, up, left, down): dir ± 1 modulo 4 turns by 90°.
	/// </summary>
	public static readonly int2[] Dirs0to3 = { new int2(1, 0), new int2(0, 1), new int2(-1, 0), new int2(0, -1) };
	/// <summary>
	/// The eight neighbours in turning order, starting on the right.
	/// </summary>
	public static readonly int2[] Dirs0to7 = { new int2(1, 0), new int2(1, 1), new int2(0, 1), new int2(-1, 1), new int2(-1, 0), new int2(-1, -1), new int2(0, -1), new int2(1, -1) };

	public static void Assert(bool condition, string message = null)
	{
		if (!condition)
		{
			Debug.LogError("Assert failed" + (message != null ? ": " + message : string.Empty));
		}
	}

	/// <summary>
	/// 0xRRGGBB to an opaque colour.
	/// </summary>
	public static Color GetColor(uint rgb)
	{
		return new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f, 1f);
	}

	public static float Round(float value, int decimals)
	{
		return (float)Math.Round(value, decimals);
	}

	/// <summary>
	/// Positive modulo: Modulo(-1, 4) is 3.
	/// </summary>
	public static int Modulo(int a, int n) { return ((a % n) + n) % n; }
	public static float Modulo(float a, float n) { return ((a % n) + n) % n; }

	public static Vector2 GetVector(float angleRad, float length = 1f)
	{
		return new Vector2(Mathf.Cos(angleRad) * length, Mathf.Sin(angleRad) * length);
	}

	public static Vector2 Clamp(Vector2 v, Vector2 min, Vector2 max)
	{
		return new Vector2(Mathf.Clamp(v.x, min.x, max.x), Mathf.Clamp(v.y, min.y, max.y));
	}

	public static float GetAngleMinusPiToPi(float angleRad)
	{
		return Modulo(angleRad + Mathf.PI, 2f * Mathf.PI) - Mathf.PI;
	}

	/// <summary>
	/// The same answer for a cell every time, about half of the cells true.
	/// </summary>
	public static bool GetRandomBool(int i, int j)
	{
		return (((i * 73856093) ^ (j * 19349663)) & 0x100) != 0;
	}

	public static T GetRandomInList<T>(params T[] list)
	{
		return list[UnityEngine.Random.Range(0, list.Length)];
	}

	/// <summary>
	/// The slice of nbTotal items to visit in a step of dt ending at time, so that every item is
	/// visited once every period seconds. start is in [0, nbTotal); the slice may wrap past the end.
	/// </summary>
	public static void GetIterators(int nbTotal, double time, double dt, float period, out int start, out int count)
	{
		long end = (long)(time / period * nbTotal);
		long begin = (long)((time - dt) / period * nbTotal);
		start = (int)(((begin % nbTotal) + nbTotal) % nbTotal);
		count = (int)Math.Min(nbTotal, Math.Max(0, end - begin));
	}

	public static bool GetBit(byte[] data, int bitIndex)
	{
		return (data[bitIndex >> 3] & (1 << (bitIndex & 7))) != 0;
	}

	public static void SetBit(byte[] data, int bitIndex, bool value)
	{
		if (value)
		{
			data[bitIndex >> 3] |= (byte)(1 << (bitIndex & 7));
		}
		else
		{
			data[bitIndex >> 3] &= (byte)~(1 << (bitIndex & 7));
		}
	}

	/// <summary>
	/// One int key for a pair of coordinates.
	/// </summary>
	public static int ConvertCoords(int x, int y) { return x * 10000 + y; }

	public static bool IsCellInRect(Rect r, int2 cell)
	{
		return r.Overlaps(new Rect(cell.x, cell.y, 1f, 1f));
	}

	/// <summary>
	/// World units to GUI pixels, through the world camera and the GUI scale.
	/// </summary>
	public static float WorldToGuiDist(float dist)
	{
		return dist * Screen.height / (2f * G.m_cameraWorld.orthographicSize) / SOutgame.GuiToScreen;
	}

	public static Vector2 WorldToGuiPoint(Vector2 pos)
	{
		Vector2 cam = G.m_cameraWorld.transform.position;
		return new Vector2(WorldToGuiDist(pos.x - cam.x), WorldToGuiDist(pos.y - cam.y)) + SOutgame.ScreenGuiSize / 2f;
	}

	public static Vector2 GuiToWorldPoint(Vector2 guiPos)
	{
		Vector2 cam = G.m_cameraWorld.transform.position;
		return cam + (guiPos - SOutgame.ScreenGuiSize / 2f) / WorldToGuiDist(1f);
	}

	public static Transform CreateGameObject(string name, Transform parent)
	{
		Transform tr = new GameObject(name).transform;
		tr.parent = parent;
		return tr;
	}

	public static void PlaySound(CSound sound, Vector3 pos, float volume = 1f)
	{
		if (sound != null)
		{
			sound.Play(pos, volume);
		}
	}

	public static void DrawRect(Rect r, Color c, float duration = 0f)
	{
		Debug.DrawLine(new Vector2(r.x, r.y), new Vector2(r.xMax, r.y), c, duration);
		Debug.DrawLine(new Vector2(r.xMax, r.y), new Vector2(r.xMax, r.yMax), c, duration);
		Debug.DrawLine(new Vector2(r.xMax, r.yMax), new Vector2(r.x, r.yMax), c, duration);
		Debug.DrawLine(new Vector2(r.x, r.yMax), new Vector2(r.x, r.y), c, duration);
	}

	public static void DrawArrow(Vector2 from, Vector2 to, Color c, float duration = 0f, float z = 0f, float headSize = 0.2f)
	{
		Vector2 back = (from - to).normalized * headSize;
		Debug.DrawLine(new Vector3(from.x, from.y, z), new Vector3(to.x, to.y, z), c, duration);
		Debug.DrawLine(to, to + new Vector2(back.x - back.y, back.y + back.x) * 0.7f, c, duration);
		Debug.DrawLine(to, to + new Vector2(back.x + back.y, back.y - back.x) * 0.7f, c, duration);
	}

	public static void DrawCell(Vector2 pos, Color c, float duration)
	{
		DrawRect(new Rect(pos, Vector2.one * 0.8f), c, duration);
	}

	/// <summary>
	/// Shows the reach of a turret or sensor placed on cell: an arc of radius range around center
	/// between the two angles (mirrored when reversed), or the cells in range when onCells.
	/// </summary>
	public static void DisplayRangeLine(int2 cell, Vector2 center, float range, float angleMinDeg, float angleMaxDeg, bool onCells, bool reversed)
	{
		if (onCells)
		{
			DrawCell(cell, Color.white, 0f);
			return;
		}
		float a0 = (reversed ? 180f - angleMaxDeg : angleMinDeg) * Mathf.Deg2Rad;
		float a1 = (reversed ? 180f - angleMinDeg : angleMaxDeg) * Mathf.Deg2Rad;
		Vector2 last = center + GetVector(a0, range);
		for (int i = 1; i <= 32; i++)
		{
			Vector2 p = center + GetVector(a0 + (a1 - a0) * i / 32f, range);
			Debug.DrawLine(last, p, Color.white);
			last = p;
		}
	}

	/// <summary>
	/// "." to "..." changing three times a second.
	/// </summary>
	public static string GetWaitString()
	{
		return "...".Substring(0, 1 + (int)(SMain.TimeFrame * 3f) % 3);
	}

	public static string Md5Sum(string str)
	{
		byte[] hash = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(str));
		return BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
	}

	/// <summary>
	/// The world picture is a development aid: nothing is written.
	/// </summary>
	public static void ExportWorldToPNG()
	{
	}

	//----------------------
	// Serialization by field name: a count, then for each field its name and its value as a
	// length-prefixed block, so fields unknown to the reader are skipped.

	/// <summary>
	/// Writes the public fields (static ones included) of obj that differ from defaults, or all of
	/// them when defaults is null.
	/// </summary>
	public static void Serialize_Dynamic<T>(BinaryWriter w, T obj, T defaults)
	{
		List<FieldInfo> fields = new List<FieldInfo>(typeof(T).GetFields());
		fields.RemoveAll(f => f.IsLiteral || (defaults != null && Equals(f.GetValue(obj), f.GetValue(defaults))));
		w.Write(fields.Count);
		foreach (FieldInfo f in fields)
		{
			w.Write(f.Name);
			byte[] value = Serialize_Auto(f.GetValue(obj));
			w.Write(value.Length);
			w.Write(value);
		}
	}

	public static byte[] Serialize_Dynamic<T>(T obj, T defaults)
	{
		MemoryStream ms = new MemoryStream();
		Serialize_Dynamic(new BinaryWriter(ms), obj, defaults);
		return ms.ToArray();
	}

	/// <summary>
	/// Sets the fields of obj found in the block; false if the block is corrupted.
	/// </summary>
	public static bool Deserialize_Dynamic<T>(MemoryStream ms, BinaryReader r, T obj)
	{
		try
		{
			int nb = r.ReadInt32();
			for (int i = 0; i < nb; i++)
			{
				FieldInfo f = typeof(T).GetField(r.ReadString());
				byte[] value = r.ReadBytes(r.ReadInt32());
				if (f != null)
				{
					f.SetValue(obj, ReadValue(new BinaryReader(new MemoryStream(value)), f.FieldType));
				}
			}
			return true;
		}
		catch (Exception e)
		{
			Debug.LogError("Deserialize_Dynamic<" + typeof(T).Name + "> failed: " + e.Message);
			return false;
		}
	}

	public static bool Deserialize_Dynamic<T>(byte[] data, T obj)
	{
		MemoryStream ms = new MemoryStream(data);
		return Deserialize_Dynamic(ms, new BinaryReader(ms), obj);
	}

	public static byte[] Serialize_Auto<T>(T o)
	{
		MemoryStream ms = new MemoryStream();
		BinaryWriter w = new BinaryWriter(ms);
		switch ((object)o)
		{
			case bool v: w.Write(v); break;
			case Enum v: w.Write(Convert.ToInt32(v)); break;
			case int v: w.Write(v); break;
			case uint v: w.Write(v); break;
			case ushort v: w.Write(v); break;
			case ulong v: w.Write(v); break;
			case float v: w.Write(v); break;
			case double v: w.Write(v); break;
			case string v: w.Write(v); break;
			case int2 v: w.Write(v.x); w.Write(v.y); break;
			case Vector2 v: w.Write(v.x); w.Write(v.y); break;
			case List<string> v:
				w.Write(v.Count);
				v.ForEach(w.Write);
				break;
			default: throw new NotSupportedException("Serialize_Auto: " + typeof(T));
		}
		return ms.ToArray();
	}

	public static T Deserialize_Auto<T>(byte[] data)
	{
		return (T)ReadValue(new BinaryReader(new MemoryStream(data)), typeof(T));
	}

	static object ReadValue(BinaryReader r, Type t)
	{
		if (t == typeof(bool)) return r.ReadBoolean();
		if (t.IsEnum) return Enum.ToObject(t, r.ReadInt32());
		if (t == typeof(int)) return r.ReadInt32();
		if (t == typeof(uint)) return r.ReadUInt32();
		if (t == typeof(ushort)) return r.ReadUInt16();
		if (t == typeof(ulong)) return r.ReadUInt64();
		if (t == typeof(float)) return r.ReadSingle();
		if (t == typeof(double)) return r.ReadDouble();
		if (t == typeof(string)) return r.ReadString();
		if (t == typeof(int2)) return new int2(r.ReadInt32(), r.ReadInt32());
		if (t == typeof(Vector2)) return new Vector2(r.ReadSingle(), r.ReadSingle());
		if (t == typeof(List<string>))
		{
			List<string> list = new List<string>();
			for (int n = r.ReadInt32(); n > 0; n--)
			{
				list.Add(r.ReadString());
			}
			return list;
		}
		throw new NotSupportedException("Deserialize: " + t);
	}
}
