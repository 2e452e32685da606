/*
 * Razor helper extensions that turn view state, mostly dynamic ViewBag values set by controllers,
 * into HTML fragments, CSS class names and AngularJS attribute or literal strings. Navigation
 * helpers compare the current controller or action name with candidate names. Permission helpers
 * read ViewBag.UserPermissions, ViewBag.ActiveParts and ViewBag.UseContracts, and the ordered menu
 * lists, landscape buttons and item action menus are built on top of IsPartActive and IsPermitted.
 * Filter inputs and item menus are assembled with StringBuilder and carry Angular bindings whose
 * indexes must line up with client-side arrays. Bundle helpers look up registered
 * System.Web.Optimization bundles by virtual path, and the article helpers render stored HTML or
 * Markdown, rewriting script tags and on-event attributes in HTML.
 */
using Humanizer;
using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Api.v4.FlowSearch;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Permissions;
using IBSS.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using Microsoft.Web.Administration;
using Newtonsoft.Json;
using Gallerel.WebClient.Helpers;
using Gallerel.WebClient.Models;
using Gallerel.WebClient.Processes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Optimization;
using ISystem = Gallerel.Model.Config.System;

namespace Gallerel.WebClient.Extensions
{
	// Extensions
	public static class HtmlExtensions
	{
		/// <summary>
		/// Writes a JavaScript literal for the view's active tab: a single-quoted string with
		/// "-tab" appended, or the bare word null when ViewBag.ActiveTab is unset. For example,
		/// ActiveTab "logs" gives 'logs-tab', including the quotes, so the result can sit directly
		/// in script.
		/// </summary>
		public static MvcHtmlString ActiveTab(this HtmlHelper helper)
        {
			if (helper.ViewBag.ActiveTab != null)
			{
				return new MvcHtmlString(string.Format("'{0}-tab'", helper.ViewBag.ActiveTab));
			}
			else
			{
				return new MvcHtmlString("null");
			}
		}

        /// <summary>
        /// Returns the class name when the flag is set and an empty string otherwise, so it can be
        /// inlined into a class attribute without adding a stray token.
        /// </summary>
        public static string IfTrueAddClass(this HtmlHelper helper, bool boolean, string cssClass)
        {
            return boolean ? cssClass : string.Empty;
        }

        /// <summary>
        /// Returns the class only when the sidebar is not toggled and controller_action matches one
        /// of the candidates under Strings.Compare with true. It returns on the first match. A
        /// toggled sidebar, or an empty values list, always gives an empty string.
        /// </summary>
        public static string NavIfTrueAddClass(this HtmlHelper helper, string cssClass, bool sidebarToggled, string controller_action, params string[] values)
        {
            if (!sidebarToggled)
            {
                foreach (var value in values)
                {
                    if (Strings.Compare(controller_action, value, true))
                    {
                        return cssClass;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Same candidate matching as the sidebar-aware overload, without the sidebar condition.
        /// </summary>
        public static string NavIfTrueAddClass(this HtmlHelper helper, string cssClass, string controller_action, params string[] values)
        {
            foreach (var value in values)
            {
                if (Strings.Compare(controller_action, value, true))
                {
                    return cssClass;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the class when the ViewBag value matches either of the two given names under
        /// Strings.Compare; otherwise returns an empty string.
        /// </summary>
        public static string NavIfTrueAddClass(this HtmlHelper helper, string viewBag, string l, string s, string cssClass)
        {
            if (Strings.Compare(viewBag, l, true) || Strings.Compare(viewBag, s, true))
            {
                return cssClass;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Boolean form of the two-name check. The cssClass argument is accepted but does not
        /// affect the result.
        /// </summary>
        public static bool NavIfTrueAdd(this HtmlHelper helper, string viewBag, string l, string s, string cssClass)
        {
            return Strings.Compare(viewBag, l, true) || Strings.Compare(viewBag, s, true);
        }

        /// <summary>
        /// True as soon as the action matches any menu name; an empty list gives false.
        /// </summary>
        public static bool MenuActive(this HtmlHelper helper, string action, params string[] menuNames)
        {
            for ( int i = 0; i < menuNames.Length; ++i)
            {
                if (Strings.Compare(action, menuNames[i], true))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Joins the classes with single spaces. null entries become empty strings under
        /// string.Join, so they leave an extra space instead of throwing.
        /// </summary>
        public static string ConcatCssClasses(this HtmlHelper helper, params string[] classes)
        {
            return string.Join(" ", classes);
        }

        /// <summary>
        /// Exposes the file version to views; the internal overload is shared with
        /// ProductInformation.
        /// </summary>
        public static string AssemblyVersion(this HtmlHelper helper)
		{
            return AssemblyVersion();
        }

        internal static string AssemblyVersion()
        {
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            return $"{fileVersionInfo.FileMajorPart}.{fileVersionInfo.FileMinorPart}.{fileVersionInfo.FileBuildPart}.{fileVersionInfo.FilePrivatePart}";
        }

		/// <summary>
		/// Returns the text "true" or "false", not a bool, so the value can be dropped into script.
		/// The check lowercases FileVersionInfo.ToString(), which lists several version-resource
		/// fields, and searches it for "preview".
		/// </summary>
		public static string AssemblyIsPreview()
		{
			var fileVersionInfo = FileVersionInfo.GetVersionInfo(GetExecutingAssembly());

			if (fileVersionInfo.ToString().ToLower().Contains("preview"))
			{
				return "true";
			}
			else
			{
				return "false";
			}
		}

		private static string GetExecutingAssembly()
		{
			return Assembly.GetExecutingAssembly().Location;
		}

		/// <summary>
		/// The banner is shown only for a preview build whose assembly file was last written six
		/// months or more before now. A release build, or a preview written more recently, returns
		/// false. The age comes from the file's timestamp on disk.
		/// </summary>
		public static bool DisplayPreviewBanner()
		{
			if(AssemblyIsPreview().Contains("false"))
			{
				return false;
			}
            if (System.IO.File.GetLastWriteTime(GetExecutingAssembly()).AddMonths(6) <= DateTime.Now)
            {
				return true;
            }

			return false;
		}

		/// <summary>
		/// Blank or whitespace HTML becomes an empty string. Otherwise every "~/" is replaced by
		/// baseUrl, e.g. src='~/img/a.png' with baseUrl "/app/" becomes src='/app/img/a.png'. The
		/// result is returned as raw markup.
		/// </summary>
		public static MvcHtmlString ToMvcHtmlString(this HtmlHelper helper, string html, string baseUrl)
        {
			if(string.IsNullOrWhiteSpace(html))
            {
				return MvcHtmlString.Empty;
            }
			else
			{
				return new MvcHtmlString(html.Replace("~/", baseUrl));
			}
			
		}

		/// <summary>
		/// For a non-blank colour, emits a 4px absolutely positioned bar across the top of the
		/// containing element. A blank colour yields empty markup, so no bar appears.
		/// </summary>
		public static MvcHtmlString AddEnvironmentColor(this HtmlHelper helper, string environmentColor)
        {
			var result = string.Empty;

			if (!string.IsNullOrWhiteSpace(environmentColor))
            {
				result = $"<div style=\"position:absolute;height:4px;background-color:{environmentColor};top:0;left:0;right:0;\"></div>";
            }
			
			return new MvcHtmlString(result);
		}

		/// <summary>
		/// Seeds a new filter from a search field. It uses the field's operator with the lowest
		/// DisplayOrder, an And connector, an empty value and order 1. The placeholder is
		/// ArtifactRenaming unless that is blank, in which case Name is used. SearchFieldId must
		/// have a value and MathematicalOperators must not be empty; First and .Value throw
		/// otherwise.
		/// </summary>
		public static MvcHtmlString CreateFilterInput(this HtmlHelper helper, int filterCount, SearchField searchField)
		{
			return CreateFilterInput(filterCount, new FlowSearchFilter() { Id = searchField.SearchFieldId.Value, Operator = FlowSearchLogicalOperator.And, Value = string.Empty, Type = FilterType.SearchField, Order = 1, MathematicalOperatorId = searchField.MathematicalOperators.OrderBy(mo => mo.DisplayOrder).First().MathematicalOperatorId }, string.IsNullOrWhiteSpace(searchField.ArtifactRenaming) ? searchField.Name : searchField.ArtifactRenaming, searchField.Description);
		}

		/// <summary>
		/// Builds one Bootstrap column holding an operator dropdown, a text input and a description
		/// line for filter number filterCount. ng-init pushes the filter object onto
		/// searchParameters.filters, while ng-model binds to filters[filterCount]. The count must
		/// therefore equal the index the push lands on, i.e. the inputs must be rendered in order
		/// starting at the array's current length.
		/// </summary>
		private static MvcHtmlString CreateFilterInput(int filterCount, FlowSearchFilter filter, string placeholder, string description)
		{
			// The placeholder is encoded once here because it is reused in the placeholder, title
			// and select title attributes.
			placeholder = HttpUtility.HtmlEncode(placeholder);

			// Single requires exactly one operator with this id in the full list; none or
			// duplicates throw. The operator's data type drives both the dropdown contents and the
			// validation markup.
			var searchFieldDataTypeId = CommonApiHelper.GetMathematicalOperators().Single(mo => mo.MathematicalOperatorId == filter.MathematicalOperatorId).SearchFieldDataTypeId;
			var knownSearchFieldDataType = (KnownSearchFieldDataTypes)searchFieldDataTypeId;

			// Form control name later referenced by searchForm.{name}.$error in the feedback
			// block, so the two must stay identical.
			var filterModel = $"filterValue{filterCount}";

			var sb = new StringBuilder();

			sb.Append("<div class=\"col-lg-3 col-md-6 col-sm-12 col-xs-12 widget search-fields-position\">");
			// Doubled braces in the interpolated string emit literal braces, so the ng-init
			// contains a JavaScript object literal. Enum values are written as ints, and Value
			// starts as an empty string to match the new input.
			sb.Append($"<div class=\"form-group\" ng-init=\"searchParameters.filters.push({{Id:{filter.Id},Operator:{(int)filter.Operator},Value:'',Type:{(int)filter.Type},Order:{filter.Order},MathematicalOperatorId:{filter.MathematicalOperatorId}}})\">");
			sb.Append("<div class=\"input-group\">");
			sb.Append("<div class=\"input-group-btn\">");
			sb.Append($"<select class=\"form-control select-group-btn\" ng-model=\"searchParameters.filters[{filterCount}].MathematicalOperatorId\" title=\"Operator for {placeholder}\">");

			// Only operators of the same data type as the selected one are offered, so switching
			// operator in the dropdown cannot change the field's type.
			foreach (var mo in CommonApiHelper.GetMathematicalOperators().Where(mo => mo.SearchFieldDataTypeId == searchFieldDataTypeId))
			{
				sb.Append($"<option value=\"{mo.MathematicalOperatorId}\">{mo.DisplayName}</option>");
			}

			sb.Append("</select>");
			sb.Append("</div>");

			// Add correct embedded validation rule(s)

			if (knownSearchFieldDataType == KnownSearchFieldDataTypes.Integer)
			{
				// im-numeric carries a quoted string literal for Angular to evaluate, selecting
				// the integer rule. The LongInteger and two-decimal branches differ only in that
				// token.
				sb.Append($"<input type=\"text\" class=\"form-control\" placeholder=\"{placeholder}\" title=\"{placeholder}\" ng-model=\"searchParameters.filters[{filterCount}].Value\" name=\"{filterModel}\" im-numeric=\"'int'\">");
			}
			else if (knownSearchFieldDataType == KnownSearchFieldDataTypes.LongInteger)
			{
				sb.Append($"<input type=\"text\" class=\"form-control\" placeholder=\"{placeholder}\" title=\"{placeholder}\" ng-model=\"searchParameters.filters[{filterCount}].Value\" name=\"{filterModel}\" im-numeric=\"'bigint'\">");
			}
			else if (knownSearchFieldDataType == KnownSearchFieldDataTypes.RealNumberWith2Decimals)
			{
				sb.Append($"<input type=\"text\" class=\"form-control\" placeholder=\"{placeholder}\" title=\"{placeholder}\" ng-model=\"searchParameters.filters[{filterCount}].Value\" name=\"{filterModel}\" im-numeric=\"'realnumberwith2'\">");
			}
			else
			{
				// Every other data type, Double included, gets a plain input with no numeric
				// directive.
				sb.Append($"<input type=\"text\" class=\"form-control\" placeholder=\"{placeholder}\" title=\"{placeholder}\" ng-model=\"searchParameters.filters[{filterCount}].Value\" name=\"{filterModel}\">");
			}

			// Create Description
			sb.Append($"<div class=\"small text-black-50\" style=\"overflow:hidden; height:22px\">Description: {AddNaIfIsNullOrWhiteSpace(description)}</div>");

			// The feedback container is shown by Angular only while the named control reports an
			// imNumeric error. Each numeric type has its own message, and Double has no message
			// text inside the container.
			if (knownSearchFieldDataType == KnownSearchFieldDataTypes.Integer || knownSearchFieldDataType == KnownSearchFieldDataTypes.LongInteger || knownSearchFieldDataType == KnownSearchFieldDataTypes.RealNumberWith2Decimals || knownSearchFieldDataType == KnownSearchFieldDataTypes.Double)
			{
				sb.Append($"<div class=\"invalid-feedback\" ng-show=\"searchForm.{filterModel}.$error.imNumeric\">");
				if (knownSearchFieldDataType == KnownSearchFieldDataTypes.Integer)
				{
					sb.Append("<span>Search value should be a Integer</span>");
				}
				else if (knownSearchFieldDataType == KnownSearchFieldDataTypes.LongInteger)
				{
					sb.Append("<span>Search value should be a Long Integer</span>");
				}
				else if (knownSearchFieldDataType == KnownSearchFieldDataTypes.RealNumberWith2Decimals)
				{
					sb.Append("<span>Search value should be a number with max 2 decimals</span>");
				}

				sb.Append("</div>");
			}
            
            // Closes the input-group; the next two closes end the form-group and the outer column
            // opened at the start.
            sb.Append("</div>");

			sb.Append("</div>");
			sb.Append("</div>");

			return new MvcHtmlString(sb.ToString());
		}

		/// <summary>
		/// Maps a log status to a Bootstrap background class. Any value not listed yields an empty
		/// string rather than throwing.
		/// </summary>
		public static MvcHtmlString LogStatusCodeTypeBackgroundClass(this HtmlHelper helper, LogStatusCodeType logStatusCodeType)
		{
			var backgroundClass = "";
			switch (logStatusCodeType)
			{
				case LogStatusCodeType.None:
					backgroundClass = "bg-white";
					break;
				case LogStatusCodeType.Information:
					backgroundClass = "bg-info";
					break;
				case LogStatusCodeType.Success:
					backgroundClass = "bg-success";
					break;
				case LogStatusCodeType.Warning:
					backgroundClass = "bg-warning";
					break;
				case LogStatusCodeType.Error:
					backgroundClass = "bg-danger";
					break;
			}

			return new MvcHtmlString(backgroundClass);
		}

		/// <summary>
		/// printInfo is the inverse of showBranding. In the header, branding shows the logo image
		/// and the display name, and no branding gives empty markup. In the footer, branding shows
		/// a "Powered by" link with the version, and no branding shows only the version block.
		/// </summary>
		public static MvcHtmlString ProductInformation(this HtmlHelper helper, bool showBranding, string displayName, string logo, bool isHeader)
        {
			var printInfo = !showBranding;

			var productInformation = string.Empty;

			if (isHeader)
            {
				if (!printInfo)
                {
					productInformation = "<div class=\"navbar-brand p-0 mr-0 rotate\"><img src=\"" + logo + "\" alt=\"" + displayName + "\"/></div> <span class=\"navbar-brand navbar-brand-logo d-none d-md-inline\">" + displayName + "</span>";
                }
            }
            else
            {
				var version = AssemblyVersion();
				productInformation = !printInfo ? "<div>Powered by <a href=\"https://gallerel.com/\" target=\"_blank\" title=\"Visit the home of nodes at gallerel.com\">GALLEREL</a> <div title=\"Version\">" + version + "</div></div>" : "<div title=\"Version\">" + version + "</div>";
            }
			
			return new MvcHtmlString(productInformation);
		}

        /// <summary>
        /// Emits the full checked attribute or nothing, for hand-written checkbox markup.
        /// </summary>
        public static string CheckedAttr(this HtmlHelper helper, bool b)
        {
			return b ? "checked=\"checked\"" : string.Empty;
		}

		/// <summary>
		/// Lowercase text form of a bool for use as a JavaScript or attribute literal;
		/// bool.ToString would give "True"/"False".
		/// </summary>
		public static string IfPrintTrueOrFalse(this HtmlHelper helper, bool boolean)
        {
			return boolean ? "true" : "false";
        }

		/// <summary>
		/// Takes ViewBag.Id only when it holds an int; a missing or non-int value, e.g. a string
		/// id, is written as null.
		/// </summary>
		public static MvcHtmlString JsonIdOrNull(this HtmlHelper helper)
		{
			int? nullable = null;

			if (helper.ViewBag.Id is int id)
			{
				nullable = id;
			}

			return JsonIdOrNull(helper, nullable);
		}

		/// <summary>
		/// Writes the number as a bare JavaScript literal or the word null, with no quotes.
		/// </summary>
		public static MvcHtmlString JsonIdOrNull(this HtmlHelper helper, int? value)
		{
			return new MvcHtmlString(value.HasValue ? value.Value.ToString() : "null");
		}

		/// <summary>
		/// The argument must be a boxed bool; the unboxing cast throws for null or any other type.
		/// </summary>
		public static MvcHtmlString JsonTrueFalse(this HtmlHelper helper, object boolean)
		{
			return (bool)boolean ? new MvcHtmlString("true") : new MvcHtmlString("false");
		}

		/// <summary>
		/// Prepares text for a single-quoted JavaScript string inside markup. Backslashes are
		/// doubled first, so the backslashes added later for apostrophes are not doubled again.
		/// CRLF is replaced before lone CR and LF so a Windows line break becomes one space, not
		/// two. For example, it's becomes it\'s, and a double quote becomes &amp;quot;. Blank input
		/// returns an empty string.
		/// </summary>
		public static string JsonSafe(this HtmlHelper helper, string text)
		{
			return string.IsNullOrWhiteSpace(text) ? "" : text.Replace("\\", "\\\\").Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ").Replace("'", "\\'").Replace("\"", "&quot;");
		}

        /// <summary>
        /// HTML-encodes text and marks it as already encoded so Razor does not encode it a second
        /// time.
        /// </summary>
        public static MvcHtmlString AngularSafe(this HtmlHelper helper, string text)
		{
			return new MvcHtmlString(HttpUtility.HtmlEncode(text));
		}

		/// <summary>
		/// Non-administrators see the encoded name as plain text; administrators get an anchor
		/// whose text is encoded the same way.
		/// </summary>
		public static MvcHtmlString AddLinkIfAdmin(this HtmlHelper helper, string url, string name, bool currentUserIsAdministrator)
		{
			if (!currentUserIsAdministrator)
			{
				return new MvcHtmlString(HttpUtility.HtmlEncode(name));
			}
			else
			{
				return AddLink(url, name);
			}
		}

		/// <summary>
		/// Wraps the shared formatter so views get markup that Razor will not re-encode.
		/// </summary>
		public static MvcHtmlString AddNaIfIsNullOrWhiteSpace(this HtmlHelper helper, string value)
        {
		    return new MvcHtmlString(AddNaIfIsNullOrWhiteSpace(value));
		}
	
		/// <summary>
		/// Blank values render a greyed N/A span; other values are HTML-encoded. The private form
		/// is also used inside the filter description line.
		/// </summary>
		private static string AddNaIfIsNullOrWhiteSpace(string value)
        {
		    return string.IsNullOrWhiteSpace(value) ?  "<span class=\"text-black-20\">N/A</span>" : HttpUtility.HtmlEncode(value);
		}

		/// <summary>
		/// Same ordering and part checks as the permitted variant, but it skips the user-permission
		/// test.
		/// </summary>
		public static List<RepositoryTypes> OrderedActiveParts(this HtmlHelper helper)
		{
			return OrderedPermittedAndActiveParts(helper, true);
		}

		/// <summary>
		/// Ordered Permitted And Active Parts.
		/// </summary>
		/// <returns></returns>
		public static List<RepositoryTypes> OrderedPermittedAndActiveParts(this HtmlHelper helper)
		{
			return OrderedPermittedAndActiveParts(helper, false);
		}

		/// <summary>
		/// Walks ViewBag.RepositoryOrder in the enumeration order of its Order entries and keeps
		/// each repository type whose product part is active and, unless ignoreIsPermitted, which
		/// the user may view. Contracts additionally require ViewBag.UseContracts. Types other than
		/// the six handled are dropped. ViewBag.RepositoryOrder must hold a RepositoryTypesOrder,
		/// or the cast fails.
		/// </summary>
		private static List<RepositoryTypes> OrderedPermittedAndActiveParts(HtmlHelper helper, bool ignoreIsPermitted)
        {
			var repTypes = new List<RepositoryTypes>();

			var menuOrder = (Gallerel.Model.Config.RepositoryParameters.RepositoryTypesOrder)helper.ViewBag.RepositoryOrder;

			foreach (var kvp in menuOrder.Order)
			{
				var type = kvp.Value;

				if (type == RepositoryTypes.Integration)
				{
					if (helper.IsPartActive(IntegrationManagerLight.Integration) && (ignoreIsPermitted || helper.IsPermitted(PermissionObjectTypes.Repository_Integrations)))
					{
						repTypes.Add(type);
					}
				}
				else if (type == RepositoryTypes.System)
				{
					if (helper.IsPartActive(IntegrationManagerLight.Connectivity) && (ignoreIsPermitted || helper.IsPermitted(PermissionObjectTypes.Repository_Systems)))
					{
						repTypes.Add(type);
					}
				}
				else if (type == RepositoryTypes.Service)
				{
					if (helper.IsPartActive(IntegrationManagerLight.Connectivity) && (ignoreIsPermitted || helper.IsPermitted(PermissionObjectTypes.Repository_Services)))
					{
						repTypes.Add(type);
					}
				}
				else if (type == RepositoryTypes.Contract)
				{
					if (helper.ViewBag.UseContracts && helper.IsPartActive(IntegrationManagerLight.Connectivity) && (ignoreIsPermitted || helper.IsPermitted(PermissionObjectTypes.Repository_Contracts)))
					{
						repTypes.Add(type);
					}
				}
				else if (type == RepositoryTypes.MessageType)
				{
					if (helper.IsPartActive(IntegrationManagerLight.Messaging) && (ignoreIsPermitted || helper.IsPermitted(PermissionObjectTypes.Repository_MessageTypes)))
					{
						repTypes.Add(type);
					}
				}
				else if (type == RepositoryTypes.EndPoint)
				{
					if (helper.IsPartActive(IntegrationManagerLight.Messaging) && (ignoreIsPermitted || helper.IsPermitted(PermissionObjectTypes.Repository_EndPoints)))
					{
						repTypes.Add(type);
					}
				}
			}

			return repTypes;
		}

        /// <summary>
        /// With no ActiveParts in the ViewBag, or with Undefined, every part counts as active.
        /// Otherwise the part's flag must be set. For example, ActiveParts = Integration |
        /// Messaging makes Connectivity inactive.
        /// </summary>
        public static bool IsPartActive(this HtmlHelper helper, IntegrationManagerLight part)
        {
			var activeParts = IntegrationManagerLight.Undefined;
			 
			if (helper.ViewBag.ActiveParts != null)
			{
				activeParts = (IntegrationManagerLight)helper.ViewBag.ActiveParts;
			}

			return (activeParts == IntegrationManagerLight.Undefined || activeParts.HasFlag(part));
        }

		/// <summary>
		/// Is Administrator
		/// </summary>
		/// <returns></returns>
		public static bool IsAdministrator(this HtmlHelper helper)
		{
			return helper.ViewBag.currentUserIsAdministrator;
		}

		/// <summary>
		/// Derives the create and modify permission types arithmetically: create is the object type
		/// times ten and modify is one more. For example, object type 5 checks 50 for create and 51
		/// for modify. The Angular expressions are stored alongside the results for the
		/// NgShow/NgDisabled helpers below.
		/// </summary>
		public static PermittedCreateOrModify IsPermittedCreateOrModify(this HtmlHelper helper, PermissionObjectTypes objectType, string ngShowCreate, string ngShowModify)
		{
			var userPermissions = (List<Permission>)helper.ViewBag.UserPermissions;

			var permittedCreateOrModify = new PermittedCreateOrModify();

            var permissionObjectTypeCreate = (PermissionObjectTypes)((int)objectType * 10);
            var permissionObjectTypeModify = permissionObjectTypeCreate + 1;

            permittedCreateOrModify.NgShowCreate = ngShowCreate;
            permittedCreateOrModify.IsPermittedCreate = Permission.IsPermitted(userPermissions, permissionObjectTypeCreate);
            permittedCreateOrModify.NgShowModify = ngShowModify;
            permittedCreateOrModify.IsPermittedModify = Permission.IsPermitted(userPermissions, permissionObjectTypeModify);

            return permittedCreateOrModify;
		}

		/// <summary>
		/// ViewBag.UserPermissions must hold a List&lt;Permission&gt;; the actual check is
		/// delegated to Permission.IsPermitted.
		/// </summary>
		public static bool IsPermitted(this HtmlHelper helper, PermissionObjectTypes objectType)
		{
			var userPermissions = (List<Permission>)helper.ViewBag.UserPermissions;
			return Permission.IsPermitted(userPermissions, objectType);
		}

		/// <summary>
		/// Is support Mermaid, flow visualisation
		/// </summary>
		/// <param name="helper"></param>
		/// <returns></returns>
		public static bool IsSupportingMermaid(this HtmlHelper helper)
        {
			if(helper.ViewBag.SupportMermaid is bool support)
            {
				return support;
            }
			else
			{
				return true;
			}

        }

		/// <summary>
		/// Should Mermaid Auto Start flow visualisation
		/// </summary>
		/// <param name="helper"></param>
		/// <returns></returns>
		public static string MermaidAutoStart(this HtmlHelper helper)
		{
			var result = helper.ViewBag.MermaidAutoStart is bool && helper.ViewBag.MermaidAutoStart == false;

			return result ? "false" : "true";
		}

		/// <summary>
		/// Uses the ViewBag theme when set and falls back to "neutral".
		/// </summary>
		public static string MermaidTheme(this HtmlHelper helper)
        {
			if(helper.ViewBag.MermaidTheme != null)
            {
				return helper.ViewBag.MermaidTheme;
            }
			else
			{
				return "neutral";
			}
        }

		/// <summary>
		/// Without a permission model no disabling markup is emitted, so the control stays enabled.
		/// </summary>
		public static MvcHtmlString InputNgDisabledSelect2(this HtmlHelper helper, PermittedCreateOrModify permittedCreateOrModify)
		{
			if(permittedCreateOrModify == null)
            {
				return MvcHtmlString.Empty;
            }

			return permittedCreateOrModify.NgDisabledSelect2;
		}

        /// <summary>
        /// Without a permission model only the caller's Angular condition is applied. Otherwise the
        /// model builds the attribute with that condition.
        /// </summary>
        public static MvcHtmlString InputNgDisabledSelect2(this HtmlHelper helper, PermittedCreateOrModify permittedCreateOrModify, string angularParameter)
        {
			if (permittedCreateOrModify == null)
            {
				return new MvcHtmlString($"ng-disabled=\"{angularParameter}\"");
            }

			return permittedCreateOrModify.NgDisabledSelect2Parameter(angularParameter);
		}

		/// <summary>
		/// Mirrors the Select2 overload: a null model emits nothing.
		/// </summary>
		public static MvcHtmlString InputNgDisabled(this HtmlHelper helper, PermittedCreateOrModify permittedCreateOrModify)
		{
            if (permittedCreateOrModify != null)
            {
				return permittedCreateOrModify.NgDisabled;
            }

            return MvcHtmlString.Empty;
		}

        /// <summary>
        /// A null model means not read-only. With a model, the form is read-only only when neither
        /// IsPermitted nor IsPermittedModify is true.
        /// </summary>
        public static bool ReadOnly(this HtmlHelper helper, PermittedCreateOrModify permittedCreateOrModify)
        {
            if (permittedCreateOrModify != null)
            {
                if (permittedCreateOrModify.IsPermitted)
                {
                    return false;
                }

                if (permittedCreateOrModify.IsPermittedModify)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Null model falls back to a plain ng-disabled with the given expression, the same rule as
        /// the Select2 variant.
        /// </summary>
        public static MvcHtmlString InputNgDisabled(this HtmlHelper helper, PermittedCreateOrModify permittedCreateOrModify, string angularParameter)
        {
            if (permittedCreateOrModify != null)
            {
                return permittedCreateOrModify.NgDisabledParameter(angularParameter);
            }

            return new MvcHtmlString($"ng-disabled=\"{angularParameter}\"");
        }

        /// <summary>
        /// Null model emits nothing, so the element is never hidden by permissions.
        /// </summary>
        public static MvcHtmlString InputNgHide(this HtmlHelper helper, PermittedCreateOrModify permittedCreateOrModify)
        {
            if (permittedCreateOrModify != null)
            {
                return permittedCreateOrModify.NgHide;
            }

            return MvcHtmlString.Empty;
        }

        /// <summary>
        /// Null model emits nothing, so the element is always rendered.
        /// </summary>
        public static MvcHtmlString InputNgIf(this HtmlHelper helper, PermittedCreateOrModify permittedCreateOrModify)
		{
			if (permittedCreateOrModify != null)
			{
				return permittedCreateOrModify.NgIf;
			}

			return MvcHtmlString.Empty;
        }

        /// <summary>
        /// Emits the ng-class attribute with the caller's expression only when the flag is set.
        /// </summary>
        public static MvcHtmlString IfTrueAddNgClass(this HtmlHelper helper, bool boolean, string angularParameter)
        {
			return boolean ? new MvcHtmlString($"ng-class=\"{angularParameter}\"") : MvcHtmlString.Empty;
        }

		/// <summary>
		/// Non-administrators get empty markup; administrators get a small right-floated button
		/// opening the URL in a new tab.
		/// </summary>
		public static MvcHtmlString AddExternalLinkIfAdmin(this HtmlHelper helper, string url)
		{
			if (!helper.ViewBag.currentUserIsAdministrator)
			{
				return new MvcHtmlString("");
			}
			else
			{
				return AddExternalLinkButton(url);
			}
		}

		/// <summary>
		/// The landscape spans integrations, services, systems and optionally contracts, so it
		/// requires both the Integration and Connectivity parts and view permission on each of
		/// those repositories. Contracts count only when ViewBag.UseContracts is on.
		/// </summary>
		public static bool IsPermittedViewLandscape(this HtmlHelper helper)
        {
			return (IsPartActive(helper, IntegrationManagerLight.Integration) && helper.IsPermitted(PermissionObjectTypes.Repository_Integrations) &&
					IsPartActive(helper, IntegrationManagerLight.Connectivity) && helper.IsPermitted(PermissionObjectTypes.Repository_Services) &&
					helper.IsPermitted(PermissionObjectTypes.Repository_Systems) &&
					(!helper.ViewBag.UseContracts || helper.IsPermitted(PermissionObjectTypes.Repository_Contracts)));
		}

		/// <summary>
		/// Returns (url, markup) pairs for each integration in ViewBag.Integrations that references
		/// the given item. Each entry is a six-item tuple: Item1 id, Item2 name, Item3 service ids,
		/// Item4 system ids, Item5 message type id and Item6 endpoint id. The what argument picks
		/// which slot to match. A what value not listed applies no filter and keeps every
		/// integration.
		/// </summary>
		private static List<(string, string)> GenerateShowIntegrationLandscapeButton(HtmlHelper helper, string controller, int id, string what)
		{
			var items = new List<(string, string)>();

			var count = 0;
			if (IsPermittedViewLandscape(helper))
            {
				// Nothing is produced when the user cannot see the landscape. Callers check that
				// ViewBag.Integrations is non-null before calling.
				foreach (var item in helper.ViewBag.Integrations)
				{
					var integration = ((Tuple<int, string, List<int>, List<int>, int, int>)item);

					if (what == "service")
					{
						if (!integration.Item3.Any(s => s == id))
                        {
							continue;
                        }
					}

					if (what == "system")
					{
						if (!integration.Item4.Any(s => s == id))
						{
							continue;
						}
					}

					if (what == "messagetype")
					{
						if (integration.Item5 != id)
						{
							continue;
						}
					}

					if (what == "endpoint")
					{
						if (integration.Item6 != id)
						{
							continue;
						}
					}

					// The search query string tells the landscape page which item to highlight,
					// e.g. search=system:7. The integration name is encoded because it is placed
					// into markup.
					items.Add(($"{controller}/IntegrationLandscape/{integration.Item1}?search={what}:{id}", $"<i class=\"far fa-fw fa-map\"></i> {HttpUtility.HtmlEncode(integration.Item2)} <sup><i class=\"far fa-external-link\"></i></sup>"));
					count += 1;
				}
			}

			// With two or more matches, the entries are wrapped in a submenu: an opening pair and
			// a closing pair with empty URLs carry raw markup. For example, three matches give
			// five entries. The consumer writes empty-URL entries verbatim instead of as links.
			if (count > 1)
			{
				items.Insert(0, (string.Empty, $"<a class='dropdown-item dropdown-item-link dropdown-toggle dropdown-toggle-submenu' data-toggle='dropdown'><i class=\"far fa-fw fa-map\"></i> Show Landscape <i class='fas fa-xs fa-chevron-right'></i></a><div class='dropdown-menu dropdown-submenu'>"));
				items.Add((string.Empty, $"</div>"));
			}

			return items;
		}

		/// <summary>
		/// Builds the action control for a repository item panel. The item's runtime type must
		/// equal one of six types exactly; a subclass matches none and yields empty output. For
		/// each type the product part and view permission decide whether any control appears, and
		/// the modify permission decides whether the main link is Edit or View. Services, systems,
		/// message types and endpoints may add landscape entries; integrations add a direct
		/// landscape link.
		/// </summary>
		public static MvcHtmlString AddIRepositoryItemLinkIfAccess(this HtmlHelper helper, string controller, RepositoryBaseItemPanelViewModel viewModel)
		{
			string location = null;
			int? id = null;
			var wrap = false;

			var repositoryItem = viewModel.RepositoryItem;

			var items = new List<(string, string)>();

			if (repositoryItem.GetType() == typeof(Integration))
			{
				if (helper.IsPartActive(IntegrationManagerLight.Integration) && helper.IsPermitted(PermissionObjectTypes.Repository_Integrations))
				{
					location = "Integration";
					id = ((Integration)repositoryItem).IntegrationId;
					wrap = helper.IsPermitted(PermissionObjectTypes.Repository_Integration_Modify);

					if (helper.IsPermittedViewLandscape())
					{
						items.Add(($"{controller}/IntegrationLandscape/{id}", $"<i class=\"far fa-fw fa-map\"></i> Integration Landscape <sup><i class=\"far fa-external-link\"></i></sup>"));
					}
				}
			}
			else if (repositoryItem.GetType() == typeof(ISystem))
			{
				if (helper.IsPartActive(IntegrationManagerLight.Connectivity) && helper.IsPermitted(PermissionObjectTypes.Repository_Systems))
				{
					location = "System";
					wrap = helper.IsPermitted(PermissionObjectTypes.Repository_System_Modify);
					id = ((ISystem)repositoryItem).SystemId;

					if (helper.ViewBag.Integrations != null && id != null)
					{
						items.AddRange(GenerateShowIntegrationLandscapeButton(helper, controller, id.Value, "system"));
					}
				}
			}
			else if (repositoryItem.GetType() == typeof(Service))
			{
				if (helper.IsPartActive(IntegrationManagerLight.Connectivity) && helper.IsPermitted(PermissionObjectTypes.Repository_Services))
				{
					location = "Service";
					wrap = helper.IsPermitted(PermissionObjectTypes.Repository_Service_Modify);
					id = ((Service)repositoryItem).ServiceId;

					if (helper.ViewBag.Integrations != null && id != null)
					{
						items.AddRange(GenerateShowIntegrationLandscapeButton(helper, controller, id.Value, "service")); 
					}
				}
			}
			else if (repositoryItem.GetType() == typeof(Contract))
			{
				if (helper.ViewBag.UseContracts && helper.IsPartActive(IntegrationManagerLight.Connectivity) && helper.IsPermitted(PermissionObjectTypes.Repository_Contracts))
				{
					location = "Contract";
					id = ((Contract)repositoryItem).ContractId;
					wrap = helper.IsPermitted(PermissionObjectTypes.Repository_Contract_Modify);
				}
			}
			else if (repositoryItem.GetType() == typeof(MessageType))
			{
				if (helper.IsPartActive(IntegrationManagerLight.Messaging) && helper.IsPermitted(PermissionObjectTypes.Repository_MessageTypes))
				{
					location = "MessageType";
					wrap = helper.IsPermitted(PermissionObjectTypes.Repository_MessageType_Modify);
					id = ((MessageType)repositoryItem).MessageTypeId;

					if (helper.ViewBag.Integrations != null && id != null)
					{
						items.AddRange(GenerateShowIntegrationLandscapeButton(helper, controller, id.Value, "messagetype"));
					}
				}
			}
			else if (repositoryItem.GetType() == typeof(Gallerel.Model.Config.EndPoint))
			{
				if (helper.IsPartActive(IntegrationManagerLight.Messaging) && helper.IsPermitted(PermissionObjectTypes.Repository_EndPoints))
				{
					location = "EndPoint";
					wrap = helper.IsPermitted(PermissionObjectTypes.Repository_EndPoint_Modify);
					id = ((Gallerel.Model.Config.EndPoint)repositoryItem).EndPointId;

					if (helper.ViewBag.Integrations != null && id != null)
					{
						items.AddRange(GenerateShowIntegrationLandscapeButton(helper, controller, id.Value, "endpoint"));
					}
				}
			}

			// A null location means no branch passed its checks, so nothing is rendered.
			if (location != null)
			{
				var name = "<i class=\"far fa-fw fa-pen-to-square\"></i> Edit <sup><i class=\"far fa-external-link\"></i></sup>";
				var url = $"{controller}/{location}/{id}/edit";

				if (!wrap)
				{
					name = "<i class=\"far fa-fw fa-telescope\"></i> View <sup><i class=\"far fa-external-link\"></i></sup>";
					url = $"{controller}/{location}/{id}";
				}

				// When the panel is already wrapped, the Edit/View entry is left out and only
				// landscape entries remain, which can leave the group empty.
				if (!viewModel.IsWrapped)
				{
					items.Insert(0, (url, name));
				}

				// Insert at position zero on an empty builder behaves like Append here.
				var sb = new StringBuilder();

				sb.Insert(0, $"<div class=\"float-right btn-group btn-group-sm\">");

				// Item count, including submenu wrapper entries, picks the layout: more than one
				// entry becomes an "Action" dropdown, and a single entry becomes a standalone
				// button. For example, a system with two matching integrations, not wrapped, has
				// five entries and becomes a dropdown.
				if (items.Count > 1)
				{
					sb.Append($"<button class=\"btn btn-primary dropdown-toggle\" data-toggle=\"dropdown\">Action</button><div class=\"dropdown-menu dropdown-menu-right\">");
				}

				foreach (var item in items)
                {
					var itemUrl = item.Item1;
					var itemName = item.Item2;

					// Empty URLs mark raw markup produced by
					// GenerateShowIntegrationLandscapeButton, such as submenu open and close tags,
					// and are written as is.
					if(string.IsNullOrEmpty(itemUrl))
                    {
						sb.Append(itemName);
                    }
					else
					{
						sb.Append(items.Count > 1 ? $"<a class='dropdown-item' href=\"{itemUrl}\" target=\"_blank\">{itemName}</a>" : $"<a class='btn btn-sm btn-primary' href=\"{itemUrl}\" target=\"_blank\">{itemName}</a>");
					}
				}

				if (items.Count > 1)
				{
					sb.Append($"</div>");
				}

				sb.Append("</div>");

				return new MvcHtmlString(sb.ToString());
			}
            else
            {
				return MvcHtmlString.Empty;
            }
		}

		/// <summary>
		/// The public link helpers forward to private builders. Names are HTML-encoded, and URLs
		/// are written as given.
		/// </summary>
		public static MvcHtmlString AddLink(this HtmlHelper helper, string url, string name)
		{
			return AddLink(url, name);
		}

		public static MvcHtmlString AddExternalLink(this HtmlHelper helper, string url, string name)
		{
			return AddExternalLink(url, name);
		}

		/// <summary>
		/// Appends the id as an extra path segment, e.g. url "/Repository/Service" with id "12"
		/// gives "/Repository/Service/12".
		/// </summary>
		public static MvcHtmlString AddExternalLinkJsonId(this HtmlHelper helper, string url, string id, string name)
		{
			return AddExternalLink($"{url}/{id}", name);
		}

		public static MvcHtmlString AddLinkJsonId(this HtmlHelper helper, string url, string id, string name)
		{
			return AddLink($"{url}/{id}", name);
		}

		private static MvcHtmlString AddExternalLink(string url, string name)
		{
			return new MvcHtmlString($"<a href='{url}' target='_blank'>{HttpUtility.HtmlEncode(name)} <sup><i class='far fa-external-link'></i></sup></a>");
		}

        private static MvcHtmlString AddExternalLinkButton(string url)
        {
            return new MvcHtmlString($"<a class='btn btn-xxs btn-light float-right' href='{url}' target='_blank'><i class='far fa-external-link'></i></a>");
        }

        private static MvcHtmlString AddLink(string url, string name)
		{
			return new MvcHtmlString($"<a href=\"{url}\">{HttpUtility.HtmlEncode(name)}</a>");
		}

        /// <summary>
        /// Casting an int to the enum does not validate it. In print mode the enum member name is
        /// written as text; otherwise the icon markup is produced. Any exception is swallowed and
        /// yields empty markup.
        /// </summary>
        public static MvcHtmlString AddDirectionIcon(this HtmlHelper helper, int directionId, bool isPrintMode = false)
        {
            try
            {
                var direction = (Direction)directionId;
                return isPrintMode ? new MvcHtmlString(Enum.GetName(typeof(Direction), directionId)) : AddDirectionIcon(helper, direction);
            }
            catch
            {
                return MvcHtmlString.Empty;
            }
        }

		public static MvcHtmlString AddDirectionIcon(this HtmlHelper helper, Direction direction)
		{
            return new MvcHtmlString(GetDirectionIcon(direction));
		}

		/// <summary>
		/// The icon is rendered client-side: Angular binds the HTML returned by
		/// directionHelper.getIcon for the numeric direction value.
		/// </summary>
		internal static string GetDirectionIcon(Direction direction)
		{
			return $"<div class=\"d-inline\" ng-bind-html=\"directionHelper.getIcon({(int)direction},null,null,true)\"></div>";
		}

		/// <summary>
		/// Create a head preload link tag for an asset url
		/// </summary>
		/// <param name="htmlHelper">Html Helper</param>
		/// <param name="bundleUrl">Bundle URL</param>
		/// <returns>Head preload link tag for given asset url. Pass the result into the razor template.</returns>
		public static IHtmlString PreloadAsset(this HtmlHelper htmlHelper, IHtmlString bundleUrl)
		{
			return new HtmlString($"<link rel=\"preload\" href=\"{bundleUrl}\" as=\"{GetAssetPreloadType(bundleUrl.ToString())}\" />");
		}

		/// <summary>
		/// Gets asset preload type
		/// </summary>
		/// <param name="assetFileName">Asset name</param>
		/// <returns>Preload type of asset</returns>
		private static string GetAssetPreloadType(string assetFileName)
		{
			if (assetFileName.Contains("?"))
			{
				assetFileName = assetFileName.Substring(0, assetFileName.IndexOf('?'));
			}

			var fileExtension = assetFileName.Substring(assetFileName.IndexOf('.'));
			switch (fileExtension)
			{
				case ".min.css":
					return "style";
				case ".css":
					return "style";
				case ".min.js":
					return "script";
				case ".js":
					return "script";
				default:
					throw new Exception($"Can't find asset type of \"{fileExtension}\" for {assetFileName} !");
			}
		}

		/// <summary>
		/// Get media attribute for all.
		/// </summary>
		/// <param name="htmlHelper">Html Helper</param>
		/// <param name="bundleVirtualPath">Bundle Virtual Path</param>
		/// <returns></returns>
		public static IHtmlString MediaAttributeAll(this HtmlHelper htmlHelper, string bundleVirtualPath)
		{
			return MediaAttribute(htmlHelper, bundleVirtualPath, "all");
		}

		/// <summary>
		/// Get media attribute for screen.
		/// </summary>
		/// <param name="htmlHelper">Html Helper</param>
		/// <param name="bundleVirtualPath">Bundle Virtual Path</param>
		/// <returns></returns>
		public static IHtmlString MediaAttributeScreen(this HtmlHelper htmlHelper, string bundleVirtualPath)
		{
			return MediaAttribute(htmlHelper, bundleVirtualPath, "screen");
		}

		/// <summary>
		/// Get media attribute for print.
		/// </summary>
		/// <param name="htmlHelper">Html Helper</param>
		/// <param name="bundleVirtualPath">Bundle Virtual Path</param>
		/// <returns></returns>
		public static IHtmlString MediaAttributePrint(this HtmlHelper htmlHelper, string bundleVirtualPath)
		{
			return MediaAttribute(htmlHelper, bundleVirtualPath, "print");
		}

		/// <summary>
		/// Get media attribute for a given media type(all, screen, print.).
		/// </summary>
		/// <param name="htmlHelper">Html Helper</param>
		/// <param name="bundleVirtualPath">Bundle Virtual Path</param>
		/// <param name="mediaType">Media Type(all, screen, print)</param>
		/// <returns></returns>
		private static IHtmlString MediaAttribute(this HtmlHelper htmlHelper, string bundleVirtualPath, string mediaType = "all")
		{
			var media = GetMediaAttributeType(mediaType);

			var bundleUrl = GetBundleUrl(htmlHelper.ViewContext.HttpContext, bundleVirtualPath);

			return new HtmlString($"<link rel=\"stylesheet\" type=\"text/css\" href=\"{bundleUrl}\" media=\"{media}\">");
		}

		/// <summary>
		/// Get media type attribute for given media type.
		/// </summary>
		/// <param name="mediaType">Media Type(all, screen, print)</param>
		/// <returns>Media type attribute for given media type(all, screen, print).</returns>
		private static string GetMediaAttributeType(string mediaType)
		{
			switch (mediaType)
			{
				case "all":
					return "all";
				case "screen":
					return "screen";
				case "print":
					return "print";
				default:
					return "all";
			}
		}

		/// <summary>
		/// Gets virtual path for the given bundle name.
		/// </summary>
		/// <param name="httpContext">The Http Context.</param>
		/// <param name="bundleVirtualPath">Bundle Virtual Path</param>
		/// <returns>Virtual path for the given bundle name.</returns>
		private static IHtmlString GetBundleUrl(HttpContextBase httpContext, string bundleVirtualPath)
		{
			var context = new BundleContext(httpContext, BundleTable.Bundles, bundleVirtualPath);

			var bundle = BundleTable.Bundles.Single(b => (b.Path == bundleVirtualPath));
			return Styles.Url(bundleVirtualPath);
		}

		/// <summary>
		/// Inline Scripts Minified Bundle
		/// </summary>
		/// <param name="htmlHelper">Html Helper</param>
		/// <param name="bundleVirtualPath">Bundle Virtual Path</param>
		/// <returns></returns>
		public static IHtmlString InlineScripts(this HtmlHelper htmlHelper, string bundleVirtualPath)
		{
			return InlineBundle(htmlHelper, bundleVirtualPath, "script");
		}

		/// <summary>
		/// Inline Styles minified Bundle
		/// </summary>
		/// <param name="htmlHelper">Html Helper</param>
		/// <param name="bundleVirtualPath">Bundle Virtual Path</param>
		/// <returns></returns>
		public static IHtmlString InlineStyles(this HtmlHelper htmlHelper, string bundleVirtualPath)
		{
			return InlineBundle(htmlHelper, bundleVirtualPath, "style");
		}

		/// <summary>
		/// Inlines Html Bundle.
		/// </summary>
		/// <param name="htmlHelper">Html Helper</param>
		/// <param name="bundleVirtualPath">Bundle Virtual Path</param>
		/// <param name="htmlTagName">Html Tag Name</param>
		/// <returns>Inline html bundle.</returns>
		private static IHtmlString InlineBundle(this HtmlHelper htmlHelper, string bundleVirtualPath, string htmlTagName)
		{
			var content = LoadBundleContent(htmlHelper.ViewContext.HttpContext, bundleVirtualPath);
			return new HtmlString("<" + htmlTagName + ">" + content + "</" + htmlTagName + ">");
		}

		/// <summary>
		/// Load bundle content.
		/// Idea from here: http://stackoverflow.com/questions/11050813/load-css-bundle-as-string-and-minify-it
		/// </summary>
		/// <param name="httpContext"></param>
		/// <param name="bundleVirtualPath"></param>
		/// <returns></returns>
		private static string LoadBundleContent(HttpContextBase httpContext, string bundleVirtualPath)
		{
			var bundleContext = new BundleContext(httpContext, BundleTable.Bundles, bundleVirtualPath);
			var bundle = BundleTable.Bundles.Single(b => (b.Path == bundleVirtualPath));

			return bundle.GenerateBundleResponse(bundleContext).Content;
		}

		/// <summary>
		/// Outside the Admin controller the add URL is the controller's URL followed by the item
		/// name and "add", e.g. .../Repository/Service/add. For Admin, the item name is used as the
		/// action with the area route value cleared.
		/// </summary>
		public static string GetUrl(this HtmlHelper helper, UrlHelper urlHelper, string controller, string repoItem)
		{
			// if in adminMode then dont set area in url, else do.
			if (!helper.InAdminModeNavigation(controller))
			{
				return urlHelper.Action("", controller) + "/" + repoItem + "/add";
			}
			else
			{
				return urlHelper.Action(repoItem, controller, new { area = "" });
			}
		}

		/// <summary>
		/// Same rule as GetUrl, ending in "edit" for non-admin controllers.
		/// </summary>
		public static string GetEditUrl(this HtmlHelper helper, UrlHelper urlHelper, string controller, string repoItem)
		{
			// if in adminMode then dont set area in url, else do.
			if (!helper.InAdminModeNavigation(controller))
			{
				return urlHelper.Action("", controller) + "/" + repoItem + "/edit";
			}
			else
			{
				return urlHelper.Action(repoItem, controller, new { area = "" });
			}
		}

		/// <summary>
		/// In admin mode navigation.
		/// </summary>
		/// <param name="helper"></param>
		/// <param name="controller"></param>
		/// <returns></returns>
		public static bool InAdminModeNavigation(this HtmlHelper helper, string controller)
		{
			return Strings.Compare(controller, "Admin", true);
		}

		/// <summary>
		/// Row checkboxes serve resend and repair, so they are hidden in print mode and when the
		/// log view grants neither permission.
		/// </summary>
		public static bool IsCheckboxVisible(this HtmlHelper helper, LogView logView, bool isPrintMode)
		{
			return !isPrintMode && (logView.IsPermitted(PermissionObjectTypes.LogView_Resend) || logView.IsPermitted(PermissionObjectTypes.LogView_Repair));
		}

		/// <summary>
		/// Render Article Content
		/// </summary>
		/// <param name="article"></param>
		/// <returns></returns>
		public static MvcHtmlString ArticleContent(this Article article)
		{
			if (article.Content != null && article.ContentType == ArticleContentType.Html)
			{
				return new MvcHtmlString(NeutraliseArticleHtml(article.Content));
			}
			else if (article.Content != null && article.ContentType == ArticleContentType.Markdown)
			{
				return new MvcHtmlString(MarkdownConverter.Convert(article.Content, false));
			}
			else
			{
				return new MvcHtmlString("N/A");
			}
		}

		/// <summary>
		/// The first pattern turns any opening or closing script tag start, in any case, into
		/// escaped text, e.g. &lt;script becomes &amp;lt;script. The second renames on-event
		/// attributes by prefixing data-: an "on" name followed by an equals sign, inside a tag and
		/// directly after whitespace, a slash or a quote. For example, onclick="go()" becomes
		/// data-onclick="go()".
		/// </summary>
		internal static string NeutraliseArticleHtml(string html)
		{
			html = Regex.Replace(html, @"<(/?script)", "&lt;$1", RegexOptions.IgnoreCase);
			return Regex.Replace(html, @"(?<=<[^>]*[\s/""'])on\w+\s*=", "data-$0", RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Returns saved Statuses for Resources
		/// </summary>
		/// <param name="helper"></param>
		/// <returns></returns>
		public static string ResourceStatusCodeJson(this HtmlHelper helper, List<Resource> resources)
		{
			var json = string.Empty;

			try
			{
				json = JsonConvert.SerializeObject(resources.Select(r => new
				{
					ResourceId = r.ResourceId.HasValue ? r.ResourceId.Value : 0,
					StatusCode = (int)r.StatusCode,
					ExpectedStatusCode = (int)r.ExpectedStatusCode,
					ExpectedOkStatusCode = r.ExpectedOkStatusCode.HasValue ? (int)r.ExpectedOkStatusCode.Value : (int)MonitorStatusCode.OK,
					ExpectedWarningStatusCode = r.ExpectedWarningStatusCode.HasValue ? (int)r.ExpectedWarningStatusCode.Value : (int)MonitorStatusCode.WARNING,
					ExpectedErrorStatusCode = r.ExpectedErrorStatusCode.HasValue ? (int)r.ExpectedErrorStatusCode.Value : (int)MonitorStatusCode.ERROR,
					ExpectedUnavailableStatusCode = r.ExpectedUnavailableStatusCode.HasValue ? (int)r.ExpectedUnavailableStatusCode.Value : (int)MonitorStatusCode.UNAVAILABLE,
					r.UsingExpectedState
				}));
			}
			catch
			{
			}

			return json;
		}

		/// <summary>
		/// Builds an optional edit button plus a view link, or plain text when viewing is not
		/// allowed, for a row in an Angular table. angularId and angularName are inserted as given,
		/// so they can be Angular expressions. Monitor views and monitor view lists use
		/// administrator rights for editing and their own permission for viewing. Other items edit
		/// with the given permission and view with it, or with a derived view permission, or as an
		/// administrator in the Admin location.
		/// </summary>
		public static string NameViewEditUrl(this HtmlHelper helper, UrlHelper url, PermissionObjectTypes permission, string itemName, string angularId, string angularName, string angularTooltip = null, bool alignMiddle = true, bool button = false, bool noWrap = false, string location = null)
		{
			
			var isMonitorStatus = (permission == PermissionObjectTypes.MonitorViews || permission == PermissionObjectTypes.MonitorView);

			// Without an explicit location, monitor views go to the Log or Monitor controller and
			// everything else to the current route's controller.
			if (location == null)
			{
				if (permission == PermissionObjectTypes.MonitorViews)
				{
					location = "Log";
				}
				else if (permission == PermissionObjectTypes.MonitorView)
				{
					location = "Monitor";
				}
				else
				{
					location = helper.ViewContext.RouteData.Values["Controller"].ToString();
				}
			}

			var tableCss = (permission == PermissionObjectTypes.MonitorView) ? "table-monitor-status-link" : "";
			// string.Equals here is an exact, case-sensitive match on "Admin".
			var inAdminMode = string.Equals(location, "Admin"); // Are in Admin-section of Gallerel.WebUI.
			// Normal repository items edit at the Repository URL, item name, id and "Edit", e.g.
			// .../Repository/Service/{{row.Id}}/Edit. Monitor items and admin items edit at the
			// Admin action named by itemName followed by the id.
			var url2Edit = (!isMonitorStatus && !inAdminMode) ? url.Action("", "Repository") + "/" + itemName + "/" + angularId + "/Edit" : 
														          url.Action(itemName, "Admin") + "/" + angularId ;

			bool toEdit; // Edit permited
			bool toView; // View permitted

			if (isMonitorStatus)
			{
				toEdit = helper.IsAdministrator();
				toView = helper.IsPermitted(permission);
			}
			else
			{
				toEdit = helper.IsPermitted(permission);
				// The view permission is derived by integer arithmetic: divide by ten, then
				// subtract ten. For example, permission 1231 checks 113.
				toView = toEdit ||
						 helper.IsPermitted((PermissionObjectTypes)((((int)permission) / 10) - 10)) ||
						 (inAdminMode && helper.IsAdministrator());
			}

			var alignClass = alignMiddle ? "align-middle" : "align-baseline";

			var s = string.Empty;

			// The edit button is omitted in the Admin location. For monitor views it is shown only
			// when the client-side LogViewId is not zero.
			if (toEdit && !inAdminMode) // Do add edit-text. Not whit admin-permission.
			{
				var attribute = isMonitorStatus ? "ng-show='messageView.LogViewId!=0'" : "";
				s += $"<a {attribute} class='btn btn-xxxs btn-light mr-1 {alignClass}' title='Edit' href='{url2Edit}'><i class='far fa-pen-to-square'></i></a>";
			}

			if (permission == PermissionObjectTypes.MonitorViews)
			{
				// Prefixes a crown that Angular shows only for the entry whose LogViewId is zero.
				angularName = "<span ng-show=\"messageView.LogViewId==0\"><i class=\"far fa-fw fa-crown\"></i></span> " + angularName;
			}

			// Resources link to the Monitor controller's ResourceHistoryDetails page. This runs
			// after the edit URL is built, so the edit URL still uses the original item name, and
			// it overrides any location the caller passed.
			if (itemName == "Resource")
			{
				location = "Monitor";
				itemName = "ResourceHistoryDetails";
			}

			var tooltipAttribute = string.Empty;

			if (angularTooltip != null)
			{
				tooltipAttribute = $"title='{angularTooltip}'";
			}

			// Truncation is appended to the same class string used for both the link and the plain
			// span.
			if(noWrap)
            {
				tableCss += " text-truncate";
            }

			if (toView)
			{
				var icon = string.Empty;

				if (button)
				{
					icon = $"<i class='far fa-fw fa-eye'></i>";
					tableCss += " btn btn-light btn-xxxs";
				}

				// The view link targets the item name as the action on the resolved location,
				// followed by the Angular id.
				s += $"<a class='{tableCss} {alignClass}' {tooltipAttribute} href='{url.Action(itemName, location)}/{angularId}'>{icon} {angularName}</a>";
			}
			else
			{
				s += $"<span class='{tableCss} {alignClass}' {tooltipAttribute}>{angularName}</span>";
			}

			return s;
		}

		/// <summary>
		/// Doubled braces in the interpolated string produce literal braces, so quadruple braces
		/// emit Angular's {{ }}. For example, what "item" gives title="{{item.Created}}". The
		/// badges switch to flex layout while the table is sorted by Created or Changed.
		/// </summary>
		public static MvcHtmlString CreatedChanged(this HtmlHelper helper, string what, string ngTable = "tableParams")
		{
			return new MvcHtmlString($"<div class=\"changed-created-container\" ng-class=\"{{'d-flex':{ngTable}.isSortBy('Created') || {ngTable}.isSortBy('Changed')}}\"><span class=\"badge badge-secondary\" title=\"{{{{{what}.Created}}}}\"><i class=\"far fa-calendar-plus\"></i> {{{{nCommon.formatDurationHumanized({what}.Created)}}}}</span><span class=\"badge badge-secondary\" title=\"{{{{{what}.Changed}}}}\"><i class=\"far fa-calendar-pen\"></i> {{{{nCommon.formatDurationHumanized({what}.Changed)}}}}</span></div>");
		}

		/// <summary>
		/// Server-side formatted dates fill the tooltips, and the ISO form is passed to the client
		/// formatter. Once Angular runs, the "..." span is hidden and the humanized duration is
		/// shown in its place.
		/// </summary>
		public static MvcHtmlString CreatedChanged(this HtmlHelper helper, IRepositoryItem repositoryItem)
		{
			return new MvcHtmlString($"<div class=\"repository-item-other changed-created-container\"><span class=\"badge badge-secondary\" title=\"{repositoryItem.Created.LogDateTime()}\"><i class=\"far fa-calendar-plus\"></i> <span ng-show=\"false\">...</span><span ng-show=\"true\" ng-bind=\"nCommon.formatDurationHumanized('{repositoryItem.Created.LogDateTimeISO()}')\"></span></span><span class=\"badge badge-secondary\" title=\"{repositoryItem.Changed.LogDateTime()}\"><i class=\"far fa-calendar-pen\"></i> <span ng-show=\"false\">...</span><span ng-show=\"true\" ng-bind=\"nCommon.formatDurationHumanized('{repositoryItem.Changed.LogDateTimeISO()}')\"></span></span></div>");
		}

		/// <summary>
		/// ORs one flag per repository or monitor permission the user holds and returns the
		/// combined value as an int. For example, service and system permissions alone give
		/// Services | Systems.
		/// </summary>
		public static int PermittedCustomMetaDataRepositoryTypes(this HtmlHelper helper)
		{
			var repositoryTypes = CustomMetaDataRepositoryTypes.None;

			if (helper.IsPermitted(PermissionObjectTypes.Repository_Integrations))
			{
				repositoryTypes = repositoryTypes | CustomMetaDataRepositoryTypes.Integrations;
			}

			if (helper.IsPermitted(PermissionObjectTypes.Repository_Services))
			{
				repositoryTypes = repositoryTypes | CustomMetaDataRepositoryTypes.Services;
			}

			if (helper.IsPermitted(PermissionObjectTypes.Repository_MessageTypes))
			{
				repositoryTypes = repositoryTypes | CustomMetaDataRepositoryTypes.MessageTypes;
			}

			if (helper.IsPermitted(PermissionObjectTypes.Repository_EndPoints))
			{
				repositoryTypes = repositoryTypes | CustomMetaDataRepositoryTypes.EndPoints;
			}

			if (helper.IsPermitted(PermissionObjectTypes.Repository_Systems))
			{
				repositoryTypes = repositoryTypes | CustomMetaDataRepositoryTypes.Systems;
			}

			if (helper.IsPermitted(PermissionObjectTypes.MonitorView))
			{
				repositoryTypes = repositoryTypes | CustomMetaDataRepositoryTypes.Resource;
			}

			if (helper.IsPermitted(PermissionObjectTypes.MonitorViews))
			{
				repositoryTypes = repositoryTypes | CustomMetaDataRepositoryTypes.Monitor;
			}

			return (int)repositoryTypes;
		}

        /// <summary>
        /// True if the user holds any listed permission. Contracts are skipped while
        /// ViewBag.UseContracts is off, and an empty list gives false.
        /// </summary>
        public static bool IsPermittedAny(this HtmlHelper helper, params PermissionObjectTypes[] permissions)
        {
			return permissions.Any(p =>
			{
				if (p == PermissionObjectTypes.Repository_Contracts && !helper.ViewBag.UseContracts)
				{
					return false;
				}

				return helper.IsPermitted(p);
			});
        }
	}
}
