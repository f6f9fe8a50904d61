using UnityEngine;

/// <summary>
/// Base of the screens. Inst is found among the children of "_Screens", so it works before
/// SScreen.InitScreens and while the screen's object is inactive (closed screens are).
/// </summary>
public abstract class SSingletonScreen<T> : SScreen where T : SScreen
{
	static T m_inst;

	public static T Inst
	{
		get
		{
			if (m_inst == null)
			{
				Transform screens = GameObject.Find("_Screens").transform;
				for (int i = 0; i < screens.childCount && m_inst == null; ++i)
				{
					m_inst = screens.GetChild(i).GetComponent<T>();
				}
			}
			return m_inst;
		}
	}
}
