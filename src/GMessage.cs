/// <summary>
/// Fixed ids of the messages that set their own id, above the ids given in registration order
/// (SMessageRequestCreative_SetItem takes 100).
/// </summary>
public enum GMessage
{
	RequestCreative_SetBg = 101,
	RequestCreative_SpawnMonster = 102
}
