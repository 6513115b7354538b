namespace Elvatix
{
	/// <summary>
	/// Result of reading a card device; Unknown is the default value (0).
	/// </summary>
	public enum VipDeviceStatus
	{
		Unknown,
		NoConnect,	//连接失败
		NoCard,
		EmptyCard,
		BadCard,
		Success
	}
}
