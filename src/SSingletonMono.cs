using UnityEngine;

/// <summary>
/// Base of the singletons that are scene components (SMain, SAudio). Inst is looked up in the scene
/// on first use, since subclasses declare their own Awake.
/// </summary>
public class SSingletonMono<T> : MonoBehaviour where T : MonoBehaviour
{
	static T m_inst;

	public static T Inst
	{
		get
		{
			if (m_inst == null)
			{
				T[] found = FindObjectsOfType<T>();
				m_inst = found.Length > 0 ? found[0] : null;
			}
			return m_inst;
		}
	}
}
