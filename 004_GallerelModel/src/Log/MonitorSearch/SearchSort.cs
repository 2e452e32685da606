namespace Gallerel.Model.Log.MonitorSearch
{
	/// <summary>
	/// SearchSort
	/// </summary>
	public enum SearchSort
	{
		/// <summary>
		/// ASC
		/// </summary>
		ASC = 0,

		/// <summary>
		/// DESC
		/// </summary>
		DESC = 1
	}
}
