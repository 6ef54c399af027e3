namespace MideRel.ServerComms.GameServerComms
{
	public enum ResponseStatusType
	{
		Pending,
		Ok,
		Fail,
		Timeout
	}
}
