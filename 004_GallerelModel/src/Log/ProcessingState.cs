namespace Gallerel.Model.Log
{
	/// <summary>
	/// EventState for LogItems
	/// </summary>
	public enum ProcessingState
	{
		/// <summary>
		/// Reindexing
		/// </summary>
		Reindexing = -1,

		/// <summary>
		/// Unprocessed
		/// </summary>
		Unprocessed = 0,

		/// <summary>
		/// Processed
		/// </summary>
		Processed = 1,

		/// <summary>
		/// CompletedWithWarnings
		/// </summary>
		CompletedWithWarnings = 2,

		/// <summary>
		/// Failed
		/// </summary>
		Failed = 3,

		/// <summary>
		/// Counted
		/// </summary>
		Counted = 4,

		/// <summary>
		/// Ignored
		/// </summary>
		Ignored = 5,
	}
}
