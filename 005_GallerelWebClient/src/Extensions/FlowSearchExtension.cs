using Humanizer;
using IBSS.Libraries.Common;
using Gallerel.Model.Api.v4;
using Gallerel.Model.Api.v4.FlowEventDetails;
using Gallerel.Model.Api.v4.FlowSearchResult;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Log;
using Gallerel.WebClient.Models;
using Gallerel.WebClient.Models.FlowSearch;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace Gallerel.WebClient.Extensions
{
	public static class FlowSearchExtension
	{
        public static MvcHtmlString ArtifactRenamingOrName(this DisplayField displayField)
        {
            var artifactRenamingOrName = "";
            if (!string.IsNullOrWhiteSpace(displayField.ArtifactRenaming))
            {
                artifactRenamingOrName = HttpUtility.HtmlEncode(displayField.ArtifactRenaming);
            }
            else if (displayField.DisplayFieldType == DisplayFieldType.EventDetail)
            {
                artifactRenamingOrName = HttpUtility.HtmlEncode(displayField.EventDetail.DisplayName);
            }
            else if (displayField.DisplayFieldType == DisplayFieldType.Repository)
            {
                artifactRenamingOrName = HttpUtility.HtmlEncode(displayField.Repository.DisplayName);
            }
            else if (displayField.DisplayFieldType == DisplayFieldType.SearchField)
            {
                artifactRenamingOrName = HttpUtility.HtmlEncode(displayField.SearchField.Name);
            }
            else if (displayField.DisplayFieldType == DisplayFieldType.EventComment)
            {
                artifactRenamingOrName = HttpUtility.HtmlEncode(displayField.EventComment.DisplayName);
            }
            else if (displayField.DisplayFieldType == DisplayFieldType.ResourceDetail)
            {
                artifactRenamingOrName = HttpUtility.HtmlEncode(displayField.ResourceDetail.DisplayName);
            }
            return new MvcHtmlString(artifactRenamingOrName);
        }

        public static MvcHtmlString GroupSummary_AverageSize(this List<FlowSearchResultGroupByEvent> flowSearchEvents)
        {
            var count = 0;
            long sum = 0;
            long min = long.MaxValue;
            long max = long.MinValue;
            foreach (var item in flowSearchEvents)
            {
                if (item.Size.HasValue)
                {
                    count++;
                    sum += item.Size.Value;
                    if (item.Size.Value < min)
                    {
                        min = item.Size.Value;
                    }
                    if (item.Size.Value > max)
                    {
                        max = item.Size.Value;
                    }
                }
            }
            string result;
            if (count > 0)
            {
                result = $"<span class=\"informational-alt-title\" data-toggle=\"popover\" data-html=\"true\" title=\"Size\" data-content=\"Value exists for {count} of {flowSearchEvents.Count()}<br />Min: {SearchResultExtension.SizeToTGMK(min, true).Replace("\"","&quot;")}<br />Max: {SearchResultExtension.SizeToTGMK(max, true).Replace("\"", "&quot;")}<br />Average: {SearchResultExtension.SizeToTGMK(sum / count, true).Replace("\"", "&quot;")}<br />Total: {SearchResultExtension.SizeToTGMK(sum, true).Replace("\"", "&quot;")}\" data-trigger=\"hover\">{SearchResultExtension.SizeToTGMK(sum / count, false)}</span>";
            }
            else
            {
                result = $"<span class=\"text-black-20\">N/A</span>";
            }
            return new MvcHtmlString(result);
        }

        public static MvcHtmlString GroupSummary_AverageProcessingTime(this List<FlowSearchResultGroupByEvent> flowSearchEvents)
        {
            var count = 0;
            long sum = 0;
            int min = int.MaxValue;
            int max = int.MinValue;
            foreach (var item in flowSearchEvents)
            {
                if (item.ProcessingTime.HasValue)
                {
                    count++;
                    sum += item.ProcessingTime.Value;
                    if (item.ProcessingTime.Value < min)
                    {
                        min = item.ProcessingTime.Value;
                    }
                    if (item.ProcessingTime.Value > max)
                    {
                        max = item.ProcessingTime.Value;
                    }
                }
            }
            string result;
            if (count > 0)
            {
                result = $"<span class=\"informational-alt-title\" data-toggle=\"popover\" data-html=\"true\" title=\"Processing Time\" data-content=\"Value exists for {count} of {flowSearchEvents.Count()}<br />Min: {SearchResultExtension.MsToSec(min, true).Replace("\"", "&quot;")}<br />Max: {SearchResultExtension.MsToSec(max, true).Replace("\"", "&quot;")}<br />Average: {SearchResultExtension.MsToSec((int)(sum / count), true).Replace("\"", "&quot;")}<br />Total: {SearchResultExtension.MsToSec((int)sum, true).Replace("\"", "&quot;")}\" data-trigger=\"hover\">{SearchResultExtension.MsToSec((int)(sum / count), false)}</span>";
            }
            else
            {
                result = $"<span class=\"text-black-20\">N/A</span>";
            }
            return new MvcHtmlString(result);
        }

        public static MvcHtmlString GroupSummary_Text(this IEnumerable<string> uniqueStrings)
        {
            var text = "<ul>";
            foreach (var item in uniqueStrings)
            {
                text += $"<li>{HttpUtility.HtmlEncode(item)}</li>";
            }
            text += "</ul>";
            return new MvcHtmlString(text);
        }

        public static MvcHtmlString GroupSummary_RepositoryItems(this IEnumerable<IRepositoryItem> uniqueRepositoryItems)
        {
            var text = "<ul>";
            foreach (var item in uniqueRepositoryItems)
            {
                text += $"<li>{HttpUtility.HtmlEncode(item.ArtifactRenamingOrName())}</li>";
            }
            text += "</ul>";
            return new MvcHtmlString(text);
        }

        public static MvcHtmlString GroupSummary_SearchFieldValues(this List<SearchFieldValue> uniqueSearchFieldValues)
        {
            var text = "<ul>";
            foreach (var item in uniqueSearchFieldValues)
            {
                text += $"<li>{HttpUtility.HtmlEncode(item.Value)}</li>";
            }
            text += "</ul>";
            return new MvcHtmlString(text);
        }

        public static List<SearchFieldValue> GroupSummary_UniqueSearchFieldValues(this List<FlowSearchResultGroupByEvent> flowSearchEvents, int searchFieldId, out bool isSubset)
        {
            isSubset = false;
            var activeSearchFieldValues = new List<SearchFieldValue>();
            foreach (var flowSearchEvent in flowSearchEvents)
            {
                var searchFieldValuesCount = flowSearchEvent.SearchFieldValuesCount.SingleOrDefault(sfv => sfv.SearchFieldId == searchFieldId);
                if (searchFieldValuesCount != null)
                {
                    if (searchFieldValuesCount.TotalNumberOfValues > 0)
                    {
                        var activeSearchFieldValuesForCurrentEvent = flowSearchEvent.SearchFieldValues.Where(sfv => sfv.SearchFieldId == searchFieldId);
                        if (searchFieldValuesCount.TotalNumberOfValues != activeSearchFieldValuesForCurrentEvent.Count())
                        {
                            isSubset = true;
                        }
                        activeSearchFieldValues.AddRange(activeSearchFieldValuesForCurrentEvent);
                    }
                }
            }
            var uniqueSearchFieldValues = activeSearchFieldValues.Distinct(new SearchFieldValueComparer()).ToList();
            return uniqueSearchFieldValues;
        }

        public static MvcHtmlString GroupSummary_PrintSearchFieldValues(this List<SearchFieldValue> uniqueSearchFieldValues, int totalNumberOfValues, int maxStringLength, string valueDivider, bool isSubset)
        {
            if (totalNumberOfValues == 1)
            {
                return new MvcHtmlString($"<span>{HttpUtility.HtmlEncode(uniqueSearchFieldValues.First().Value)}</span>");
            }
            else if (totalNumberOfValues > 1)
            {
                var values = uniqueSearchFieldValues.Select(sfv => sfv.Value).OrderByDescending(value => value).ToArray();
                var result = HttpUtility.HtmlEncode(values[0]);
                for (int i = 1; i < values.Count(); i++)
                {
                    if (((result.Length + valueDivider.Length + values[i].Length) <= maxStringLength) || maxStringLength == -1)
                    {
                        result += HttpUtility.HtmlEncode(valueDivider) + HttpUtility.HtmlEncode(values[i]);
                    }
                    else
                    {
                        if (isSubset)
                        {
                            result += $"{HttpUtility.HtmlEncode(valueDivider)}<sub><i class=\"fa fa-ellipsis-h\"></i></sub> <sup class=\"values-count\">{totalNumberOfValues} <i class=\"fa fa-exclamation-triangle text-warning\"></i></sup>";
                        }
                        else
                        {
                            result += $"{HttpUtility.HtmlEncode(valueDivider)}<sub><i class=\"fa fa-ellipsis-h\"></i></sub> <sup class=\"values-count\">{totalNumberOfValues}</sup>";
                        }
                        break;
                    }
                }
                return new MvcHtmlString($"<span>{result}</span>");
            }
            else
            {
                return new MvcHtmlString($"<span class=\"text-black-20\">N/A</span>");
            }
        }

        public static int GetLastPage(this FlowSearchResultViewModel viewModel)
        {
            return Math.Max(1, (int)(Math.Ceiling(viewModel.NumberOfSearchResults.TotalNumberOfItemsAvailable / (float)viewModel.NumberOfSearchResults.NumberOfItems)));
        }

        public static bool PageNumberTooLarge(this FlowSearchResultViewModel viewModel)
        {
            var page = viewModel.NumberOfSearchResults.Page;
            var pageMax = GetLastPage(viewModel);
            return page > pageMax;
        }

        public static MvcHtmlString SearchResultsCount(this FlowSearchResultViewModel viewModel)
        {
            var messageType = viewModel.IsSearchResultGroupBy ? "group" : "event";
            messageType += (viewModel.NumberOfSearchResults.TotalNumberOfItemsAvailable == 1 ? "" : "s");
            string result;

            if (viewModel.NumberOfSearchResults.TotalNumberOfItemsAvailable > 0)
            {
                var extraEventText = string.Empty;
                if (viewModel.IsSearchResultGroupBy)
                {
                    extraEventText = $", <span class=\"informational-alt-title\" title=\"Events are not necessary unique, if group by is selected for a field that have more than one occurrences in an event the same event will appear in each group.\">showing {viewModel.EventsCount} events of total {viewModel.TotalEventsCount}</span>";
                }
                result = $"<p class=\"description\">{viewModel.NumberOfSearchResults.TotalNumberOfItemsAvailable} {messageType} found. Showing {viewModel.Count} of {viewModel.NumberOfSearchResults.TotalNumberOfItemsAvailable} {messageType}, on page {viewModel.NumberOfSearchResults.Page} of {viewModel.GetLastPage()}{extraEventText}</p>";
            }
            else
            {
                result = "<p class=\"description\">0 " + messageType + " found</p>";
            }
            
            return new MvcHtmlString(result);
        }

        public static MvcHtmlString PrintSearchFieldValues(this FlowSearchResultEvent result, SearchField searchField, int maxStringLength = 10, string valueDivider = " | ", bool includeSpan = true, List<FlowSearchGroupByWithValue> groupByValues = null)
        {
            if (result.SearchFieldValues != null && result.SearchFieldValuesCount != null)
            {
                var searchFieldValueCountForCurrentSearchField = result.SearchFieldValuesCount.SingleOrDefault(sfv => sfv.SearchFieldId == searchField.SearchFieldId);
                if (searchFieldValueCountForCurrentSearchField != null)
                {
                    var totalNumberOfExistingValuesForCurrentSearchField = searchFieldValueCountForCurrentSearchField.TotalNumberOfValues;
                    var existingValuesForCurrentSearchField = result.SearchFieldValues.Where(sfv => sfv.SearchFieldId == searchField.SearchFieldId).ToList();
                    return PrintSearchFieldValues(searchField, existingValuesForCurrentSearchField, totalNumberOfExistingValuesForCurrentSearchField, maxStringLength, valueDivider, includeSpan);
                }
            }
            if (includeSpan)
            {
                return new MvcHtmlString($"<span class=\"text-black-20\">N/A</span>");
            }
            else
            {
                return new MvcHtmlString("N/A");
            }
        }

        public static MvcHtmlString PrintSearchFieldValueNgRepeat(this FlowEventDetailsSearchField result, string variableName)
        {
            var links = new List<SearchFieldLink>();
            if (result.SearchFieldLinks != null)
            {
                foreach (var s in result.SearchFieldLinks)
                {
                    links.Add(new SearchFieldLink
                    {
                        SearchFieldLinkId = s.SearchFieldLinkId,
                        SearchFieldId = s.SearchFieldId,
                        Name = s.Name,
                        Description = s.Description,
                        WebSite = s.WebSite
                    });
                }
            }
            if (links.Count > 0)
            {
                var linkAngularAttribute = CreateLinkForNgRepeat(links, variableName);
                return new MvcHtmlString($"<span{linkAngularAttribute}>{variableName}</span>");
            }
            else
            {
                return new MvcHtmlString($"{{{{{variableName}}}}}");
            }
        }

        public static MvcHtmlString PrintEventComments(this FlowSearchResultEvent result, EventComment eventComment, int maxStringLength = 10, string valueDivider = " | ", bool includeSpan = true, List<FlowSearchGroupByWithValue> groupByValues = null)
		{
			if (result.Comments != null && result.Comments.Count > 0)
			{
				return PrintEventComments(result.Comments, eventComment, maxStringLength, valueDivider, includeSpan);
			}
			if (includeSpan)
			{
				return new MvcHtmlString($"<span class=\"text-black-20\">N/A</span>");
			}
			else
			{
				return new MvcHtmlString("N/A");
			}
		}

		private static MvcHtmlString PrintEventComments(List<Comment> comments, EventComment eventComment, int maxStringLength, string valueDivider, bool includeSpan)
		{
			if (comments.Count == 1 || (comments.Count > 0 && eventComment.Name == "TextLatest"))
			{
				return new MvcHtmlString($"{HttpUtility.HtmlEncode(GetEventCommentValue(comments.First(), eventComment))}");
			}
			else if (comments.Count > 1)
			{
				var result = HttpUtility.HtmlEncode(GetEventCommentValue(comments.First(), eventComment));
				for (int i = 1; i < comments.Count; i++)
				{
					var value = GetEventCommentValue(comments[i], eventComment);
					if (((result.Length + valueDivider.Length + value.Length) <= maxStringLength) || maxStringLength == -1)
					{
						result += HttpUtility.HtmlEncode(valueDivider) + HttpUtility.HtmlEncode(value);
					}
					else
					{
						if (includeSpan)
						{
							result = $"<span title=\"The Event contains {comments.Count} comments, view details to see them all\">{result}{HttpUtility.HtmlEncode(valueDivider)}<sub><i class=\"fa fa-ellipsis-h\"></i></sub> <sup class=\"values-count\">{comments.Count}</sup></span>";
						}
						else
						{
							result = $"The Event contains {comments.Count} comments, view details to see them all {result}{HttpUtility.HtmlEncode(valueDivider)}";
						}
						break;
					}
				}
				return new MvcHtmlString($"{result}");
			}
			else
			{
				if (includeSpan)
				{
					return new MvcHtmlString($"<span class=\"text-black-20\">N/A</span>");
				}
				else
				{
					return new MvcHtmlString("N/A");
				}
			}
		}

		private static string GetEventCommentValue(Comment comment, EventComment eventComment)
		{
			if (eventComment.Name == "Created")
			{
				return $"{comment.Created}";
			}
			else if (eventComment.Name == "CreatedBy")
			{
				return $"{comment.CreatedBy ?? ""}";
			}
			else if (eventComment.Name == "Text")
			{
				return $"{comment.Text ?? ""}";
			}
			else if (eventComment.Name == "TextLatest")
			{
				return $"{comment.Text ?? ""}";
			}
			return $"N/A";
		}

		private class CreateLink_Json
		{
			public CreateLink_Json(SearchFieldLink sfl)
			{
				this.name = sfl.Name;
				this.description = sfl.Description;
				this.link = sfl.WebSite;
			}

			public string name;
			public string description;
			public string link;
			public string ToJson()
			{
                return Newtonsoft.Json.JsonConvert.SerializeObject(this, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml });
			}
		}

		private static string CreateLinkForNgRepeat(List<SearchFieldLink> searchFieldLinks, string variableName)
		{
			var result = "";
			if (searchFieldLinks != null && searchFieldLinks.Count > 0)
			{
				var searchFieldLins = String.Join("", searchFieldLinks.Select(s => new CreateLink_Json(s).ToJson()).Aggregate((current, next) => current + "," + next));
				result = $" ibss-search-field-link='{{\"links\":[{searchFieldLins}],\"value\":null}}' ibss-search-field-link-value=\"{variableName}\"";
			}
			return result;
        }

        public static string JsonSafe(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return "";
            }
            return text.Replace("\\", @"\\").Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ").Replace("'", "\\'").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        public static MvcHtmlString PrintSearchFieldValueNgRepeat_FindRelated(this FlowEventDetailsSearchField result, string variableName)
        {
            return new MvcHtmlString($"{{multi:true,checked:false,value:{variableName},searchFieldId:{result.SearchFieldId}}}");
        }

        public static MvcHtmlString PrintFirstSearchFieldValue_FindRelated(this FlowEventDetailsSearchField result)
        {
            return new MvcHtmlString($"{{multi:false,checked:false,value:'{(Base64Encode(result.SearchFieldValues.First().Value) ?? "null")}',searchFieldId:{result.SearchFieldId}}}");
        }

        public static MvcHtmlString PrintFirstSearchFieldValue(this FlowEventDetailsSearchField result)
        {
            var links = new List<SearchFieldLink>();
            if (result.SearchFieldLinks != null)
            {
                foreach (var s in result.SearchFieldLinks)
                {
                    links.Add(new SearchFieldLink
                    {
                        SearchFieldLinkId = s.SearchFieldLinkId,
                        SearchFieldId = s.SearchFieldId,
                        Name = s.Name,
                        Description = s.Description,
                        WebSite = s.WebSite
                    });
                }
            }
            var link = CreateLinkForValue(links, result.SearchFieldValues.First().Value);
            return new MvcHtmlString($"<span{link}>{HttpUtility.HtmlEncode(result.SearchFieldValues.First().Value)}</span>");
        }

        private static string Base64Encode(string plainText)
        {
            if (plainText == null)
            {
                return null;
            }
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        private static MvcHtmlString PrintSearchFieldValues(SearchField searchField, IEnumerable<SearchFieldValue> activeSearchFieldValues, int totalNumberOfValues, int maxStringLength, string valueDivider, bool includeSpan)
        {
            if (totalNumberOfValues == 1)
            {
                if (includeSpan)
                {
                    var link = CreateLinkForValue(searchField.SearchFieldLinks, activeSearchFieldValues.First().Value);
                    return new MvcHtmlString($"<span{link}>{HttpUtility.HtmlEncode(activeSearchFieldValues.First().Value)}</span>");
                }
                return new MvcHtmlString($"{HttpUtility.HtmlEncode(activeSearchFieldValues.First().Value ?? "")}");
            }
            else if (totalNumberOfValues > 1)
            {
                var values = activeSearchFieldValues.Select(sfv => sfv.Value).ToList();
                var result = HttpUtility.HtmlEncode(values.First());
                var link = CreateLinkForValue(searchField.SearchFieldLinks, values.First());
                var spanResult = $"<span{link}>{HttpUtility.HtmlEncode(values.First())}</span>";
                for (int i = 1; i < values.Count; i++)
                {
                    if (((result.Length + valueDivider.Length + values[i].Length) <= maxStringLength) || maxStringLength == -1)
                    {
                        result += HttpUtility.HtmlEncode(valueDivider) + HttpUtility.HtmlEncode(values[i]);
                        var newLink = CreateLinkForValue(searchField.SearchFieldLinks, values[i]);
                        spanResult += $"{HttpUtility.HtmlEncode(valueDivider)}<span{newLink}>{HttpUtility.HtmlEncode(values[i])}</span>";
                    }
                    else
                    {
                        if (includeSpan)
                        {
                            result = $"<span title=\"The Search Field contains {totalNumberOfValues} unique values, view details to see them all\">{result}{HttpUtility.HtmlEncode(valueDivider)}<sub><i class=\"fa fa-ellipsis-h\"></i></sub> <sup class=\"values-count\">{totalNumberOfValues}</sup></span>";
                            spanResult = $"<span title=\"The Search Field contains {totalNumberOfValues} unique values, view details to see them all\">{spanResult}{HttpUtility.HtmlEncode(valueDivider)}<sub><i class=\"fa fa-ellipsis-h\"></i></sub> <sup class=\"values-count\">{totalNumberOfValues}</sup></span>";
                        }
                        else
                        {
                            result = $"The Search Field contains {totalNumberOfValues} unique values, view details to see them all {result}{HttpUtility.HtmlEncode(valueDivider)}";
                            spanResult = $"The Search Field contains {totalNumberOfValues} unique values, view details to see them all {spanResult}{HttpUtility.HtmlEncode(valueDivider)}";
                        }
                        break;
                    }
                }
                if (includeSpan)
                {
                    return new MvcHtmlString($"{spanResult}");
                }
                return new MvcHtmlString($"{result}");
            }
            else
            {
                if (includeSpan)
                {
                    return new MvcHtmlString($"<span class=\"text-black-20\">N/A</span>");
                }
                return new MvcHtmlString("N/A");
            }
        }

        private static string CreateLinkForValue(List<SearchFieldLink> searchFieldLinks, string value)
        {
            var result = "";
            if (searchFieldLinks != null && searchFieldLinks.Count > 0)
            {
                var searchFieldLins = String.Join("", searchFieldLinks.Select(s => new CreateLink_Json(s).ToJson()).Aggregate((current, next) => current + "," + next));
                result = $" ibss-search-field-link='{{\"links\":[{searchFieldLins}],\"value_b64\":\"{Base64Encode(value)}\"}}'";
            }
            return result;
        }

		public static MvcHtmlString MessageTypeWithUrl(this FlowSearchResultEvent logEvent)
		{
			if (logEvent.MessageType == null)
			{
				return new MvcHtmlString(HttpUtility.HtmlEncode(logEvent.OriginalMessageTypeName));
			}
			return logEvent.MessageType.ArtifactRenamingOrNameWithUrl();
		}

		public static MvcHtmlString EndPointWithUrl(this FlowSearchResultEvent logEvent)
		{
			if (logEvent.EndPoint == null)
			{
				return new MvcHtmlString(HttpUtility.HtmlEncode(logEvent.EndpointName));
			}
			return logEvent.EndPoint.ArtifactRenamingOrNameWithUrl();
		}


		public static MvcHtmlString IntegrationsWithUrl(this FlowSearchResultEvent result)
		{
			return LinkedNameList(result.Integrations);
		}

		public static MvcHtmlString ServicesWithUrl(this FlowSearchResultEvent result)
		{
			return LinkedNameList(result.Services);
		}

		public static MvcHtmlString ContractsWithUrl(this FlowSearchResultEvent result)
		{
			return LinkedNameList(result.Contracts);
		}

		public static MvcHtmlString SystemsWithUrl(this FlowSearchResultEvent result)
		{
			return LinkedNameList(result.Systems);
		}

		public static string MessageTypeText(this FlowSearchResultEvent logEvent)
		{
			if (logEvent.MessageType == null)
			{
				return HttpUtility.HtmlEncode(logEvent.OriginalMessageTypeName);
			}
			return logEvent.MessageType.ArtifactRenamingOrName().ToString();
		}

		public static string EndPointText(this FlowSearchResultEvent logEvent)
		{
			if (logEvent.EndPoint == null)
			{
				return HttpUtility.HtmlEncode(logEvent.EndpointName);
			}
			return logEvent.EndPoint.ArtifactRenamingOrName().ToString();
		}

		public static string IntegrationsText(this FlowSearchResultEvent result)
		{
			return LinkedNameTextList(result.Integrations);
		}

		public static string ServicesText(this FlowSearchResultEvent result)
		{
			return LinkedNameTextList(result.Services);
		}

		public static string ContractsText(this FlowSearchResultEvent result)
		{
			return LinkedNameTextList(result.Contracts);
		}

		public static string SystemsText(this FlowSearchResultEvent result)
		{
			return LinkedNameTextList(result.Systems);
		}

		private static string LinkedNameTextList(IEnumerable<IRepositoryItem> items)
		{
			var text = new StringBuilder();
			if (items != null)
			{
				var first = true;
				foreach (var item in items)
				{
					if (first == false)
					{
						text.Append(", ");
					}
					else
					{
						first = false;
					}
					text.Append(item.ArtifactRenamingOrName());
				}
			}
			return text.ToString();
		}

		private static MvcHtmlString LinkedNameList(IEnumerable<IRepositoryItem> items)
		{
			var text = new StringBuilder();
			if (items != null)
			{
				var first = true;
				foreach (var item in items)
				{
					if(first == false)
                    {
						text.Append("<br />");
                    }
					else
                    {
						first = false;
                    }
					text.Append(item.ArtifactRenamingOrNameWithUrl());
                }
			}
			return new MvcHtmlString(text.ToString());
		}
	}
}
