/// <summary>
/// One instance per message class, made on first use. Abstract, so that SNetworkMessages.OnInit
/// only registers the message classes themselves.
/// </summary>
public abstract class SMessageSingleton<T> : SMessageBase where T : SMessageSingleton<T>, new()
{
	static T m_inst;

	public static T Inst { get { return m_inst ?? (m_inst = new T()); } }
}
