using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

using Gallerel.Model.Log;

namespace Gallerel.Model.Config {
	/// <summary>
	/// Data class used for the search.
	/// Defines the search parameters and builds the filter parts of the search query.
	/// </summary>
	[Serializable]
	public class SearchData {
		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SearchData"/> class.
		/// </summary>
		public SearchData() {
			this.Integrations = new List<Integration>();
			this.Services = new List<Service>();
			this.TransportContracts = new List<TransportContract>();
			this.MessageTypes = new List<MessageType>();
			this.EndPoints = new List<EndPoint>();
			this.Systems = new List<System>();
			this.LogAgents = new List<LogAgent>();

			this.SearchFields = new List<SearchFieldConfiguration>();
			this.GroupingFields = new List<SearchFieldConfiguration>();

			this.Directions = new List<Direction>();

			this.SearchFieldsToDisplay = new List<SearchField>();

			this.NumberOfItems = -1;
			this.Page = -1;
			this.NumberOfItemsOffset = 0;
		}

		#endregion

		#region properties

		/// <summary>
		/// Gets or sets the maximum result rows.
		/// </summary>
		/// <value>The maximum result rows.</value>
		public int MaxResultRows {
			get;
			set;
		}

		/// <summary>
		/// The number of rows that we should retrieve from the TrackedMessage / Profiling database
		/// Should return number of rows if value > 0 Should not return any rows if value = 0 Should
		/// return all rows found if value < 0
		/// </summary>
		/// <value>The number of items.</value>
		public long NumberOfItems {
			get;
			set;
		}

		/// <summary>
		/// Number of records to skip in the result before starting to add records.
		/// </summary>
		/// <value>The number of items offset.</value>
		public long NumberOfItemsOffset {
			get;
			set;
		}

		/// <summary>
		/// The number of the first row in the result that we should retrieve from the TrackedMessage /
		/// Profiling database.
		/// </summary>
		/// <value>The number of items start.</value>
		public long NumberOfItemsStart {
			get {
				return this.NumberOfItemsTotalToCollect * (this.Page - 1);
			}
		}

		/// <summary>
		/// Gets or sets the number of items total to collect.
		/// </summary>
		/// <value>The number of items total to collect.</value>
		public long NumberOfItemsTotalToCollect {
			get;
			set;
		}

		/// <summary>
		/// The number of the page we are currently searching for.
		/// </summary>
		/// <value>The page.</value>
		public long Page {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the page total.
		/// </summary>
		/// <value>The page total.</value>
		public long PageTotal {
			get;
			set;
		}

		public TimeInterval TimeInterval {
			get;
			set;
		}

		/// <summary>
		/// If the FromDate and ToDate should be used to search You can search for data between to dates
		/// or on timeinterval
		/// </summary>
		/// <value><c>true</c> if [search by date]; otherwise, <c>false</c>.</value>
		public bool SearchByDate {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets from date.
		/// </summary>
		/// <value>From date.</value>
		public DateTime FromDate {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets to date.
		/// </summary>
		/// <value>To date.</value>
		public DateTime ToDate {
			get;
			set;
		}

		/// <summary>
		/// The MessageType we are searching for.
		/// </summary>
		/// <value>The message types.</value>
		public List<MessageType> MessageTypes {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the integrations.
		/// </summary>
		/// <value>The integrations.</value>
		public List<Model.Config.Integration> Integrations {
			get;
			set;
		}

		public string LogText {
			get;
			set;
		}

		/// <summary>
		/// The Log Directions we are searching for.
		/// </summary>
		/// <value>The directions.</value>
		public List<Direction> Directions {
			get;
			set;
		}

		/// <summary>
		/// The Systems we are searching for.
		/// </summary>
		/// <value>The systems.</value>
		public List<Model.Config.System> Systems {
			get;
			set;
		}
		
		/// <summary>
		/// The Processes (Service / BizTalk Orchestration) we are searching for.
		/// </summary>
		/// <value>The processes.</value>
		public List<Service> Services
		{
			get;
			set;
		}

		/// <summary>
		/// The TransportContracts we are searching for.
		/// </summary>
		/// <value>The transport contracts.</value>
		public List<TransportContract> TransportContracts {
			get;
			set;
		}

		/// <summary>
		/// The EndPoints we are searching for.
		/// </summary>
		/// <value>The end points.</value>
		public List<EndPoint> EndPoints {
			get;
			set;
		}
						
		/// <summary>
		/// Gets or sets the log agents.
		/// </summary>
		/// <value>The log agents.</value>
		public List<LogAgent> LogAgents {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the search fields to display.
		/// </summary>
		/// <value>The search fields.</value>
		public IList<SearchField> SearchFieldsToDisplay {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the search fields to search.
		/// </summary>
		/// <value>The search fields.</value>
		public IList<SearchFieldConfiguration> SearchFields {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the search fields on which grouping fields will be grouping by.
		/// </summary>
		/// <value>The search fields.</value>
		public IList<SearchFieldConfiguration> GroupingFields {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a special BizTalk field that will constrain to the specific tracked message leg
		/// in a multileg orchestration.
		/// </summary>
		/// <value>The sequence no.</value>
		public int? SequenceNo {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the processing state.
		/// </summary>
		/// <value>The processing state.</value>
		public ProcessingState? ProcessingState {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the log status code id.
		/// </summary>
		/// <value>The log status code id.</value>
		public long? LogStatusCodeId {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the log status code operator.
		/// </summary>
		/// <value>The log status code operator.</value>
		public string LogStatusCodeOperator {
			get;
			set;
		}

		#endregion

		#region virtual paths

		/// <summary>
		/// Gets or sets the to date text.
		/// </summary>
		/// <value>To date text.</value>
		public string ToDateText {
			get {
				return this.ToDate.ToString("yyyy-MM-dd HH:mm:ss");
			}
			set {
				this.ToDate = DateTime.Parse(value);
			}
		}

		/// <summary>
		/// Gets or sets from date text.
		/// </summary>
		/// <value>From date text.</value>
		public string FromDateText {
			get {
				return this.FromDate.ToString("yyyy-MM-dd HH:mm:ss");
			}
			set {
				this.FromDate = DateTime.Parse(value);
			}
		}

		/// <summary>
		/// Gets the grouping join part.
		/// </summary>
		/// <value>The grouping join part.</value>
		public string GroupingJoinPart(string serverName, string databaseName) {
			// Ensure only those fields not being filtered on are added in the JOIN
			var groupFields = this.GroupingFields.Except(this.SearchFields, new SearchFieldConfigurationComparer()).ToList();

			return this.FieldsFilterJoinPart(groupFields);
		}

		/// <summary>
		/// Gets the grouping where part.
		/// </summary>
		/// <returns>System.String.</returns>
		public string GroupingWherePart() {
			// Ensure only those fields not being filtered on are added in the WHERE
			var groupFields = this.GroupingFields.Except(this.SearchFields, new SearchFieldConfigurationComparer()).ToList();

			return this.FieldsFilterWhereUDFVSearchFieldId(groupFields);
		}

		/// <summary>
		/// Gets the grouping by part.
		/// </summary>
		/// <value>The grouping by part.</value>
		public string GroupingByPart {
			get {
				string groupingByPart = "";

				foreach (SearchFieldConfiguration selectedGroupItem in this.GroupingFields) {
					if (selectedGroupItem.SearchField != null) {
						if (string.Compare(selectedGroupItem.SearchField.SearchFieldDataType.Name, "Integer") == 0) {
							groupingByPart += string.Format(" MAX(CONVERT(INT, UDFV{0}.[Value])) DESC ", selectedGroupItem.SearchField.SearchFieldId);
						}
						else if (string.Compare(selectedGroupItem.SearchField.SearchFieldDataType.Name, "Long Integer") == 0) {
							groupingByPart += string.Format(" MAX(CONVERT(BIGINT, UDFV{0}.[Value])) DESC ", selectedGroupItem.SearchField.SearchFieldId);
						}
						else if (string.Compare(selectedGroupItem.SearchField.SearchFieldDataType.Name, "Real number with 2 decimals") == 0) {
							groupingByPart += string.Format(" MAX(CONVERT(NUMERIC(18,2), UDFV{0}.[Value])) DESC ", selectedGroupItem.SearchField.SearchFieldId);
						}
						else {
							groupingByPart += string.Format(" MAX(UDFV{0}.[Value]) DESC  ", selectedGroupItem.SearchField.SearchFieldId);
						}
					}
				}

				return groupingByPart;
			}
		}

		/// <summary>
		/// Gets the filter join part.
		/// </summary>
		/// <value>The filter join part.</value>
		public string FilterJoinPart {
			get {
				return this.FieldsFilterJoinPart(this.SearchFields);
			}
		}

		/// <summary>
		/// Gets or sets the filter where part result.
		/// </summary>
		/// <value>The filter where part result.</value>
		public string FilterWherePartResult {
			get;
			set;
		}

		/// <summary>
		/// Gets the filter where part.
		/// </summary>
		/// <value>The filter where part.</value>
		public string FilterWherePart {
			get {
				return this.FieldsFilterWherePart(this.SearchFields);
			}
		}

		#endregion

		/// <summary>
		/// Gets the join part for the given search fields.
		/// </summary>
		/// <value>The join part.</value>
		protected virtual string FieldsFilterJoinPart(IList<SearchFieldConfiguration> searchFields) {
			if (searchFields == null || searchFields.Count == 0) {
				return string.Empty;
			}
			// Ensure that SearchFieldId is unique
			List<SearchFieldConfiguration> distinctSearchFields = searchFields.Distinct(new SearchFieldConfigurationComparer()).ToList();

			string joinPart = string.Empty;

			// Add tables for each field to filter on
			foreach (SearchFieldConfiguration item in distinctSearchFields) {
				joinPart += string.Format("LEFT JOIN @optimizedServerDatabaseName.[dbo].[SearchFieldValues] UDFV{0} WITH (NOLOCK) ON E.[EventId] = UDFV{0}.[EventId] ", item.SearchField.SearchFieldId);
			}
			
			return joinPart;
		}

		/// <summary>
		/// Gets the where part that binds each joined table to its search field.
		/// </summary>
		/// <value>The where part.</value>
		private string FieldsFilterWhereUDFVSearchFieldId(IList<SearchFieldConfiguration> searchFields) {
			if (searchFields == null || searchFields.Count == 0) {
				return string.Empty;
			}
			// Ensure that SearchFieldId is unique
			List<SearchFieldConfiguration> distinctSearchFields = searchFields.Distinct(new SearchFieldConfigurationComparer()).ToList();

			string wherePart = string.Empty;

			// Add WHERE statements to retrieve data from the correct columns
			foreach (SearchFieldConfiguration item in distinctSearchFields) {
				wherePart += string.Format(" AND UDFV{0}.[SearchFieldId]={0} ", item.SearchField.SearchFieldId);
			}

			return wherePart;
		}

		/// <summary>
		/// Returns the filter select part as a string
		/// </summary>
		/// <value>The filter select part.</value>
		protected virtual string FieldsFilterWherePart(IList<SearchFieldConfiguration> searchFields) {
			string filter = this.FieldsFilterWhereUDFVSearchFieldId(searchFields);

			// Find all UDF's for this event that are not restricted, restricted fields are added below this block.
			IList<SearchFieldConfiguration> queryFields = searchFields.Where(u => u.IsRestriction == false).Select(v => v).ToList();
			if (queryFields.Count > 0) {
				filter += " AND (";
			}

			filter += this.itemFilter(queryFields);
			if (queryFields.Count > 0) {
				filter += ")";
			}

			// Find all UDF's for this event that are restricted.
			IList<SearchFieldConfiguration> restrictionFields = searchFields.Where(u => u.IsRestriction == true).Select(v => v).ToList();
			if (restrictionFields.Count > 0 && restrictionFields.Count <= searchFields.Count) {
				filter += " AND (";
			}

			filter += this.itemFilter(restrictionFields);
			if (restrictionFields.Count > 0 && restrictionFields.Count <= searchFields.Count) {
				filter += ")";
			}

			return filter;
		}


		/// <summary>
		/// Handles the filter logic
		/// </summary>
		/// <param name="searchFields"></param>
		/// <returns>System.String.</returns>
		/// <exception cref="ArithmeticException">
		/// A search value does not match the data type of its search field.
		/// </exception>
		private string itemFilter(IList<SearchFieldConfiguration> searchFields) {
			if (searchFields == null) {
				return string.Empty;
			}

			int fieldGroupCounter = 0;
			string itemFilter = string.Empty;

			var searchFieldGroups = searchFields.GroupBy(field => field.SearchField.SearchFieldId.Value);

			foreach (IGrouping<int, SearchFieldConfiguration> searchFieldGroup in searchFieldGroups) {

				string internalFilters = string.Empty;

				int count = 0;
				foreach (SearchFieldConfiguration item in searchFieldGroup) {
					if (item.Operator.IndexOf("{FIELD}") > -1) {
						// If the Operator includes "{FIELD}", we must replace "{FIELD}" (from string index 1 to first "}")
						if (!item.Operator.StartsWith(" ")) {
							internalFilters += " ";
						}

						// 0=SearchValue, 1=field value with null replacement
						internalFilters += string.Format(item.Operator.Replace("FIELD", "1"), this.MakeStringSafeForTSql(item.SearchValue), UdfvValueNullReplace(item));
					}
					else if (item.Operator.IndexOf("{0}") > -1) {
						int searchFieldId = item.SearchField.SearchFieldId.Value;
						var safeForTSql = MakeStringSafeForTSql(item.SearchValue);
						var searchValue = string.Format(item.Operator, safeForTSql);

						internalFilters += string.Format(" UDFV{0}.[Value]{1}", searchFieldId, searchValue);
					}
					else {
						if (item.SearchField != null && item.SearchField.SearchFieldDataType != null) {
							// We explicitly specifies what date type we use, because
							// 1. "Integer" can't compare ">100"
							// 2. "Real number" can't compare ">100.1"
							if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Integer") == 0) {
								internalFilters += string.Format(" CONVERT(INT, {0}){1}{2}",
										UdfvValueNullReplace(item),
										item.Operator,
										item.SearchValue);
							}
							else if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Long Integer") == 0) {
								internalFilters += string.Format(" CONVERT(BIGINT, {0}){1}{2}",
										UdfvValueNullReplace(item),
										item.Operator,
										item.SearchValue);
							}
							else if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Real number with 2 decimals") == 0) {
								internalFilters += string.Format(" CONVERT(NUMERIC(18,2), {0}){1}{2}",
										UdfvValueNullReplace(item),
										item.Operator,
										item.SearchValue);
							}
							else {
								internalFilters += string.Format(" UDFV{0}.[Value]{1}'{2}'",
										item.SearchField.SearchFieldId,
										item.Operator,
										this.MakeStringSafeForTSql(item.SearchValue));
							}
						}
						else {
							internalFilters += string.Format(" UDFV{0}.[Value]{1}'{2}'",
								item.SearchField.SearchFieldId,
								item.Operator,
								this.MakeStringSafeForTSql(item.SearchValue));
						}
					}

					if (count != searchFieldGroup.Count() - 1) {
						internalFilters += string.Format("{0}", item.GroupOperator);
					}

					count++;
				}

				itemFilter += internalFilters;

				if (fieldGroupCounter != searchFieldGroups.Count() - 1) {
					itemFilter += string.Format("{0}{1}", searchFieldGroup.Last().GroupOperator, " ");
				}
				fieldGroupCounter++;
			}
			return itemFilter;
		}

		private string MakeStringSafeForTSql(string searchValue) {
			if (searchValue == null) {
				return null;
			}
			return searchValue.Replace("'", "''");
		}

		private string UdfvValueNullReplace(SearchFieldConfiguration item) {
			string nullReplacement = "0";

			// Fetch "1" after the symbol, example: >= returns -1 = returns 1 <= returns 1 <> returns 0
			long langOffsetOperator = 0;
			if (item.Operator.IndexOf(">=") > -1)
				langOffsetOperator = -1;
			else if (item.Operator.IndexOf("<=") > -1)
				langOffsetOperator = 1;
			else if (item.Operator.IndexOf("<>") > -1)
				langOffsetOperator = 0;
			else if (item.Operator.IndexOf("=") > -1)
				langOffsetOperator = 1;
			else if (item.Operator.IndexOf(">") > -1)
				langOffsetOperator = -1;
			else if (item.Operator.IndexOf("<") > -1)
				langOffsetOperator = 1;

			// Auto cast is done in type-match order (int, long long int (64 bits), float (32bits), double
			// (64bits)) //
			// https://msdn.microsoft.com/en-us/library/y5b434w4.aspx
			int convertIntValue;
			long convertLongValue;
			float convertFloatValue;
			if ((string.Compare(item.SearchField.SearchFieldDataType.Name, "Integer") == 0) && int.TryParse(item.SearchValue, out convertIntValue)) {
				nullReplacement = (convertIntValue + langOffsetOperator).ToString();
			}
			else if ((string.Compare(item.SearchField.SearchFieldDataType.Name, "Long Integer") == 0) && long.TryParse(item.SearchValue, out convertLongValue)) {
				nullReplacement = (convertLongValue + langOffsetOperator).ToString();
			}
			else if ((string.Compare(item.SearchField.SearchFieldDataType.Name, "Real number with 2 decimals") == 0) && float.TryParse(item.SearchValue, NumberStyles.Float, CultureInfo.InvariantCulture, out convertFloatValue)) {
				nullReplacement = (convertFloatValue + langOffsetOperator).ToString(CultureInfo.InvariantCulture);
			}

			return string.Format("ISNULL(UDFV{0}.[Value], {1})", item.SearchField.SearchFieldId.Value, nullReplacement);
		}

		public string OrderBy { get; set; }

		#region null checking

		/// <summary>
		/// Returns true if not all required parameters are set.
		/// </summary>
		/// <returns><c>true</c> if this instance is incomplete; otherwise, <c>false</c>.</returns>
		public bool IsIncomplete() {
			// Any integration is ok.
			if (this.Integrations != null && this.Integrations.Count > 0) {
				return false;
			}

			// Any service is ok.
			if (this.Services != null && this.Services.Count > 0) {
				return false;
			}

			// Any endpoint is ok.
			if (this.EndPoints != null && this.EndPoints.Count > 0) {
				return false;
			}

			// Any MsgType is ok.
			if (this.MessageTypes != null && this.MessageTypes.Count > 0) {
				return false;
			}

			// Any system is ok.
			if (this.Systems != null && this.Systems.Count > 0) {
				return false;
			}

			// Any LogAgent is ok.
			if (this.LogAgents != null && this.LogAgents.Count > 0) {
				return false;
			}

			return true;
		}

		#endregion

	} // end of class.
} // end of namespace
