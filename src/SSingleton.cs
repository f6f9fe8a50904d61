/*
 * Base of the plain (non-MonoBehaviour) singletons. The instance is made on first use of Inst, so
 * systems that are never initialised still work. SMain calls InitBase once and UpdateBase and
 * UpdateSimuBase each frame; subclasses override the matching On* hooks.
 */
public class SSingleton<T> where T : SSingleton<T>, new()
{
	static T m_inst;

	/// <summary>
	/// Created lazily with new T() on first access.
	/// </summary>
	public static T Inst
	{
		get
		{
			if (m_inst == null)
			{
				m_inst = new T();
			}
			return m_inst;
		}
	}

	public void InitBase() { OnInit(); }
	public void UpdateBase() { OnUpdate(); }
	public void UpdateSimuBase() { OnUpdateSimu(); }

	protected virtual void OnInit() {}
	protected virtual void OnUpdate() {}
	protected virtual void OnUpdateSimu() {}
}
