namespace Gallerel.Model.Log
{
	/// <summary>
	/// ENUM ChannelType
	/// </summary>
	public enum ChannelType
	{
		/// <summary>
		/// FILE
		/// </summary>
		File = 0,

		/// <summary>
		/// MSMQ
		/// </summary>
		MSMQ,

		/// <summary>
		/// ActiveMQ
		/// </summary>
		ActiveMQ
	}
}
