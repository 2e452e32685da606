using System;

namespace Gallerel.Model.Config.Permissions
{
	/// <summary>
	/// ENUM for Permission ObjecTypes
	/// </summary>
	public enum PermissionObjectTypes
	{
		/// <summary>
		/// No object type
		/// </summary>
		None = 0,

		/// <summary>
		/// Permission
		/// </summary>
		Permission = 1,

		/// <summary>
		/// Administration (e.g. seeing when end points were first and last used)
		/// </summary>
		Administration = 10,

		/// <summary>
		/// LogView Menu
		/// </summary>
		LogViews = 100,

		/// <summary>
		/// LogView GLOBAL overrides for all LogViews
		/// </summary>
		[PermissionGlobal(new[] { PermissionObjectTypes.LogView })]
		[PermissionChildren(new[] { PermissionObjectTypes.LogView_ViewBody, PermissionObjectTypes.LogView_ViewContext, PermissionObjectTypes.LogView_Resend, PermissionObjectTypes.LogView_ViewTransformedBody })]
		LogView_Permissions_Global = 110000,

		/// <summary>
		/// Can use LogView?
		/// </summary>
		[PermissionCanHaveGlobal(new[] { PermissionObjectTypes.LogView_Permissions_Global })]
		[PermissionChildren(new[] { PermissionObjectTypes.LogView_ViewBody, PermissionObjectTypes.LogView_ViewContext, PermissionObjectTypes.LogView_Resend, PermissionObjectTypes.LogView_ViewTransformedBody })]
		[PermissionHasObjectId]
		LogView = 110,

		/// <summary>
		/// Can preview error log message?
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.LogViews })]
		LogView_ViewBody = 1100,

		/// <summary>
		/// Can preview error log message context?
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.LogViews })]
		LogView_ViewContext = 1101,

		/// <summary>
		/// Can resend error log message, To have this objectTypeId you must have the previous objectId.
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.LogViews })]
		[PermissionChildren(new[] { PermissionObjectTypes.LogView_Repair })]
		LogView_Resend = 1102,

		/// <summary>
		/// Can Repair Log-Messages
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.LogViews })]
		LogView_Repair = 1103,

		/// <summary>
		/// Can view transformed error log message?
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.LogViews })]
		LogView_ViewTransformedBody = 1104,

		/// <summary>
		/// Show the links of a log view's events to other views and items.
		/// </summary>
		ShowLogViewLinks = 1105,

		/// <summary>
		/// MonitorView MENU
		/// </summary>
		MonitorViews = 200,

		/// <summary>
		/// MonitorView GLOBAL overrides for all MonitorViews
		/// </summary>
		[PermissionGlobal(new[] { PermissionObjectTypes.MonitorView })]
		[PermissionChildren(new[] { PermissionObjectTypes.MonitorView_ExecuteActions, PermissionObjectTypes.MonitorView_ViewHistoricalEvents, PermissionObjectTypes.MonitorView_ViewRepository,
			PermissionObjectTypes.MonitorView_ViewArticles, PermissionObjectTypes.MonitorView_ViewMetrics })]
		MonitorView_Permissions_Global = 210000,

		/// <summary>
		/// Can Use MonitorView?
		/// </summary>
		[PermissionCanHaveGlobal(new[] { PermissionObjectTypes.MonitorView_Permissions_Global })]
		[PermissionChildren(new[] { PermissionObjectTypes.MonitorView_ExecuteActions, PermissionObjectTypes.MonitorView_ViewHistoricalEvents, PermissionObjectTypes.MonitorView_ViewRepository,
			PermissionObjectTypes.MonitorView_ViewArticles, PermissionObjectTypes.MonitorView_ViewMetrics })]
		[PermissionHasObjectId]
		MonitorView = 210,

		/// <summary>
		/// Can execute Actions
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.MonitorView })]
		MonitorView_ExecuteActions = 2100,

		/// <summary>
		/// Can view history.
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.MonitorView })]
		MonitorView_ViewHistoricalEvents = 2101,

		/// <summary>
		/// Can open Configuration GUI.
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.MonitorView })]
		MonitorView_ViewRepository = 2102,

		/// <summary>
		/// Can View Articles
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.MonitorView })]
		MonitorView_ViewArticles = 2103,

		/// <summary>
		/// Can View Metrics
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.MonitorView })]
		MonitorView_ViewMetrics = 2104,

		/// <summary>
		/// Repository MENU item
		/// </summary>
		Repository = 300,

		/// <summary>
		/// Integration MENU item
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository })]
		Repository_Integrations = 310,

		/// <summary>
		/// Integration GLOBAL overrides for all Integration
		/// </summary>
		[PermissionGlobal(new[] { PermissionObjectTypes.Repository_Integration })]
		[PermissionChildren(new[] { PermissionObjectTypes.Repository_Integration_Create, PermissionObjectTypes.Repository_Integration_Modify })]
		Repository_Integration_Permissions_Global = 320000,

		/// <summary>
		/// Integration
		/// </summary>
		[PermissionCanHaveGlobal(new[] { PermissionObjectTypes.Repository_Integration_Permissions_Global })]
		[PermissionChildren(new[] { PermissionObjectTypes.Repository_Integration_Modify })]
		[PermissionHasObjectId]
		Repository_Integration = 320,

		/// <summary>
		/// Can create a new entity
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository_Integrations })]
		Repository_Integration_Create = 3200,

		/// <summary>
		/// Can modify existing entity.
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository_Integrations })]
		Repository_Integration_Modify = 3201,

		/// <summary>
		/// System MENU item
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository })]
		Repository_Systems = 330,

		/// <summary>
		/// System GLOBAL overrides for all System
		/// </summary>
		[PermissionGlobal(new[] { PermissionObjectTypes.Repository_System })]
		[PermissionChildren(new[] { PermissionObjectTypes.Repository_System_Create, PermissionObjectTypes.Repository_System_Modify })]
		Repository_System_Permissions_Global = 340000,

		/// <summary>
		/// System
		/// </summary>
		[PermissionCanHaveGlobal(new[] { PermissionObjectTypes.Repository_System_Permissions_Global })]
		[PermissionChildren(new[] { PermissionObjectTypes.Repository_System_Modify })]
		[PermissionHasObjectId]
		Repository_System = 340,

		/// <summary>
		/// Can create a new entity
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository_Systems })]
		Repository_System_Create = 3400,

		/// <summary>
		/// Can modify existing entity.
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository_Systems })]
		Repository_System_Modify = 3401,

		/// <summary>
		/// Service MENU item
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository })]
		Repository_Services = 350,

		/// <summary>
		/// Service GLOBAL overrides for all Service
		/// </summary>
		[PermissionGlobal(new[] { PermissionObjectTypes.Repository_Service })]
		[PermissionChildren(new[] { PermissionObjectTypes.Repository_Service_Create, PermissionObjectTypes.Repository_Service_Modify })]
		Repository_Service_Permissions_Global = 360000,

		/// <summary>
		/// Service
		/// </summary>
		[PermissionCanHaveGlobal(new[] { PermissionObjectTypes.Repository_Service_Permissions_Global })]
		[PermissionChildren(new[] { PermissionObjectTypes.Repository_Service_Modify })]
		[PermissionHasObjectId]
		Repository_Service = 360,

		/// <summary>
		/// Can create a new entity
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository_Services })]
		Repository_Service_Create = 3600,

		/// <summary>
		/// Can modify existing entity.
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository_Services })]
		Repository_Service_Modify = 3601,

		/// <summary>
		/// Contract MENU item
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository })]
		Repository_Contracts = 370,

		/// <summary>
		/// Contract GLOBAL overrides for all Contract
		/// </summary>
		[PermissionGlobal(new[] { PermissionObjectTypes.Repository_Contract })]
		[PermissionChildren(new[] { PermissionObjectTypes.Repository_Contract_Create, PermissionObjectTypes.Repository_Contract_Modify })]
		Repository_Contract_Permissions_Global = 380000,

		/// <summary>
		/// Contract
		/// </summary>
		[PermissionCanHaveGlobal(new[] { PermissionObjectTypes.Repository_Contract_Permissions_Global })]
		[PermissionChildren(new[] { PermissionObjectTypes.Repository_Contract_Modify })]
		[PermissionHasObjectId]
		Repository_Contract = 380,

		/// <summary>
		/// Can create a new entity
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository_Contracts })]
		Repository_Contract_Create = 3800,

		/// <summary>
		/// Can modify existing entity.
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository_Contracts })]
		Repository_Contract_Modify = 3801,

		/// <summary>
		/// Message Types MENU item
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository })]
		Repository_MessageTypes = 390,

		/// <summary>
		/// Message Type GLOBAL overrides for all Message Type
		/// </summary>
		[PermissionGlobal(new[] { PermissionObjectTypes.Repository_MessageType })]
		[PermissionChildren(new[] { PermissionObjectTypes.Repository_MessageType_Create, PermissionObjectTypes.Repository_MessageType_Modify })]
		Repository_MessageType_Permissions_Global = 400000,

		/// <summary>
		/// Message Type
		/// </summary>
		[PermissionCanHaveGlobal(new[] { PermissionObjectTypes.Repository_MessageType_Permissions_Global })]
		[PermissionChildren(new[] { PermissionObjectTypes.Repository_MessageType_Modify })]
		[PermissionHasObjectId]
		Repository_MessageType = 400,

		/// <summary>
		/// Can create a new entity
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository_MessageTypes })]
		Repository_MessageType_Create = 4000,

		/// <summary>
		/// Can modify existing entity.
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository_MessageTypes })]
		Repository_MessageType_Modify = 4001,

		/// <summary>
		/// EndPoints MENU item
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository })]
		Repository_EndPoints = 410,

		/// <summary>
		/// EndPoint GLOBAL overrides for all EndPoints
		/// </summary>
		[PermissionGlobal(new[] { PermissionObjectTypes.Repository_EndPoint })]
		[PermissionChildren(new[] { PermissionObjectTypes.Repository_EndPoint_Create, PermissionObjectTypes.Repository_EndPoint_Modify })]
		Repository_EndPoint_Permissions_Global = 420000,

		/// <summary>
		/// Repository EndPoint
		/// </summary>
		[PermissionCanHaveGlobal(new[] { PermissionObjectTypes.Repository_EndPoint_Permissions_Global })]
		[PermissionChildren(new[] { PermissionObjectTypes.Repository_EndPoint_Modify })]
		[PermissionHasObjectId]
		Repository_EndPoint = 420,

		/// <summary>
		/// Can create a new entity
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository_EndPoints })]
		Repository_EndPoint_Create = 4200,

		/// <summary>
		/// Can modify existing entity.
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository_EndPoints })]
		Repository_EndPoint_Modify = 4201,

		/// <summary>
		/// CustomFields MENU item
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository })]
		Repository_CustomFields = 430,

		/// <summary>
		/// CustomField GLOBAL overrides for all CustomFields
		/// </summary>
		[PermissionGlobal(new[] { PermissionObjectTypes.Repository_CustomField })]
		[PermissionChildren(new[] { PermissionObjectTypes.Repository_CustomField_Create, PermissionObjectTypes.Repository_CustomField_Modify })]
		Repository_CustomField_Permissions_Global = 440000,

		/// <summary>
		/// Repository CustomField
		/// </summary>
		[PermissionCanHaveGlobal(new[] { PermissionObjectTypes.Repository_CustomField_Permissions_Global })]
		[PermissionChildren(new[] { PermissionObjectTypes.Repository_CustomField_Modify })]
		[PermissionHasObjectId]
		Repository_CustomField = 440,

		/// <summary>
		/// Can create a new entity
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository_CustomFields })]
		Repository_CustomField_Create = 4400,

		/// <summary>
		/// Can modify existing entity.
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository_CustomFields })]
		Repository_CustomField_Modify = 4401,

		/// <summary>
		/// CustomMetaDatas MENU item
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository })]
		Repository_CustomMetaDatas = 450,

		/// <summary>
		/// CustomMetaData GLOBAL overrides for all CustomMetaDatas
		/// </summary>
		[PermissionGlobal(new[] { PermissionObjectTypes.Repository_CustomMetaData })]
		[PermissionChildren(new[] { PermissionObjectTypes.Repository_CustomMetaData_Create, PermissionObjectTypes.Repository_CustomMetaData_Modify })]
		Repository_CustomMetaData_Permissions_Global = 460000,

		/// <summary>
		/// Repository CustomMetaData
		/// </summary>
		[PermissionCanHaveGlobal(new[] { PermissionObjectTypes.Repository_CustomMetaData_Permissions_Global })]
		[PermissionChildren(new[] { PermissionObjectTypes.Repository_CustomMetaData_Modify })]
		[PermissionHasObjectId]
		Repository_CustomMetaData = 460,

		/// <summary>
		/// Can create a new entity
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository_CustomMetaDatas })]
		Repository_CustomMetaData_Create = 4600,

		/// <summary>
		/// Can modify existing entity.
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository_CustomMetaDatas })]
		Repository_CustomMetaData_Modify = 4601,

		/// <summary>
		/// Article MENU item
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository })]
		Repository_Articles = 470,

		/// <summary>
		/// Article GLOBAL overrides for all Article
		/// </summary>
		[PermissionGlobal(new[] { PermissionObjectTypes.Repository_Article })]
		[PermissionChildren(new[] { PermissionObjectTypes.Repository_Article_Create, PermissionObjectTypes.Repository_Article_Modify })]
		Repository_Article_Permissions_Global = 480000,

		/// <summary>
		/// Article
		/// </summary>
		[PermissionCanHaveGlobal(new[] { PermissionObjectTypes.Repository_Article_Permissions_Global })]
		[PermissionChildren(new[] { PermissionObjectTypes.Repository_Article_Modify })]
		[PermissionHasObjectId]
		Repository_Article = 480,

		/// <summary>
		/// Can create a new entity
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository_Articles })]
		Repository_Article_Create = 4800,

		/// <summary>
		/// Can modify existing entity.
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository_Articles })]
		Repository_Article_Modify = 4801,

		/// <summary>
		/// BPM MENU item
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository })]
		BPM = 490,

		/// <summary>
		/// Policy MENU item
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository })]
		Policy = 500,

		/// <summary>
		/// Event handler MENU item
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository })]
		EventHandler = 510,

		/// <summary>
		/// Log agent MENU item
		/// </summary>
		[PermissionMasterAccess(new[] { PermissionObjectTypes.Repository })]
		LogAgent = 520
	}
}
