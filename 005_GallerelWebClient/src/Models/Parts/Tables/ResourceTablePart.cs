#region Imports

using System.Web;

#endregion

namespace Gallerel.WebClient.Models.Parts.Tables
{
	/// <summary>
	/// Resource table that adds an action button and the names of the scope variables for the item
	/// count and table data.
	/// </summary>
	public class ResourceTablePart : TablePaginationCountPart
	{
		public string ActionButton = string.Empty;
		public string NumberOfItems { get; set; } = "numberOfItems";
		public string NgTableData { get; set; } = "tableData";
		public ResourceTablePart(string singular) : base(singular)
		{
		}

		public ResourceTablePart(string singular, string plural) : base(singular, plural)
		{
		}

		/// <summary>
		/// A table that is part of a card will have .table-card-responsive added class
		/// </summary>
		public bool IsInCard { get; set; }
	}
}
