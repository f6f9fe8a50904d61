using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The state of one item for one player: use and activation times, toggles, shield, detector and
/// homing gun data, weapon heat, and named values.
/// </summary>
public class CItemVars
{
	public float TimeActivation { get; set; } = float.MinValue;
	public float TimeLastUse { get; set; } = float.MinValue;
	public bool IsPassiveItemOn { get; set; }
	public bool IsJetpackActive { get; set; }
	public bool IsInRocketTop { get; set; }
	public float ShieldValue { get; set; }
	public float ShieldLastHitTime { get; set; } = float.MinValue;
	public float ShieldLastHitAngle { get; set; }
	public List<Vector2> ItemsDetectedPos { get; set; }
	public ushort ZF0TargetId { get; set; }
	public float ZF0TargetLastTimeHit { get; set; } = float.MinValue;
	public int ZF0TargetNbHit { get; set; }
	public float Heating { get; set; }

	Dictionary<string, float> m_vars = new Dictionary<string, float>();

	public float GetVar(string key, float def)
	{
		float v;
		return m_vars.TryGetValue(key, out v) ? v : def;
	}
	public void SetVar(string key, float v)
	{
		m_vars[key] = v;
	}
}
