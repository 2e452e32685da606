using System;
using System.Security.Cryptography;

namespace Gallerel.Model.Config.Types
{
	/// <summary>
	/// ConfigItemTypes
	/// </summary>
	public enum ConfigItemTypes
	{
		/// <summary>
		/// Unkown
		/// </summary>
		[Obsolete]
		Unkown,

		/// <summary>
		/// Unkown
		/// </summary>
		Unknown = Unkown,

#pragma warning disable CS0618 // Type or member is obsolete
		/// <summary>
		/// ActiveDirectoryGroup
		/// </summary>
		[ImplementsIsDeleted]
		ActiveDirectoryGroup,

		/// <summary>
		/// Alarm
		/// </summary>
		[ImplementsIsDeleted]
		Alarm,

		/// <summary>
		/// Application
		/// </summary>
		[ImplementsIsDeleted]
		Application,

		/// <summary>
		/// Article
		/// </summary>
		[ImplementsIsDeleted]
		Article,

		/// <summary>
		/// ArticleTag
		/// </summary>
		[ImplementsIsDeleted]
		ArticleTag,

		/// <summary>
		/// Category
		/// </summary>
		[ImplementsIsDeleted]
		Category,

		/// <summary>
		/// Contract
		/// </summary>
		[ImplementsIsDeleted]
		Contract,

		/// <summary>
		/// CustomField
		/// </summary>
		[ImplementsIsDeleted]
		CustomField,

		/// <summary>
		/// CustomFieldType
		/// </summary>
		[ImplementsIsDeleted]
		CustomFieldType,

		/// <summary>
		/// CustomMetaData
		/// </summary>
		[ImplementsIsDeleted]
		CustomMetaData,

		/// <summary>
		/// CustomValue
		/// </summary>
		[ImplementsIsDeleted]
		CustomValue,

		/// <summary>
		/// DisplayFieldConfiguration
		/// </summary>
		[ImplementsIsDeleted]
		DisplayFieldConfiguration,

		/// <summary>
		/// DisplayField
		/// </summary>
		[ImplementsIsDeleted]
		DisplayField,

		/// <summary>
		/// EndPoint
		/// </summary>
		[ImplementsIsDeleted]
		EndPoint,

		/// <summary>
		/// EndPointType
		/// </summary>
		EndPointType,

		/// <summary>
		/// EventDetail
		/// </summary>
		[ImplementsIsDeleted]
		EventDetail,

		/// <summary>
		/// EventComment
		/// </summary>
		[ImplementsIsDeleted]
		EventComment,

		/// <summary>
		/// ExternalInstance
		/// </summary>
		[ImplementsIsDeleted]
		ExternalInstance,

		/// <summary>
		/// Integration
		/// </summary>
		[ImplementsIsDeleted]
		Integration,

		/// <summary>
		/// LogAgent
		/// </summary>
		[ImplementsIsDeleted]
		LogAgent,

		/// <summary>
		/// LogDatabase
		/// </summary>
		LogDatabase,

		/// <summary>
		/// LogStatusCode
		/// </summary>
		[ImplementsIsDeleted]
		LogStatusCode,

		/// <summary>
		/// LogView
		/// </summary>
		[ImplementsIsDeleted]
		LogView,

		/// <summary>
		/// MessageType
		/// </summary>
		[ImplementsIsDeleted]
		MessageType,

		/// <summary>
		/// MonitorView
		/// </summary>
		[ImplementsIsDeleted]
		MonitorView,

		/// <summary>
		/// Port
		/// </summary>
		[ImplementsIsDeleted]
		Port,

		/// <summary>
		/// RepositoryParameter
		/// </summary>
		RepositoryParameter,

		/// <summary>
		/// Resource
		/// </summary>
		[ImplementsIsDeleted]
		Resource,

		/// <summary>
		/// Role
		/// </summary>
		[ImplementsIsDeleted]
		Role,

		/// <summary>
		/// SearchFieldDataType
		/// </summary>
		SearchFieldDataType,

		/// <summary>
		/// SearchFieldExpressionType
		/// </summary>
		[ImplementsIsDeleted]
		SearchFieldExpressionType,

		/// <summary>
		/// SearchFieldLink
		/// </summary>
		[ImplementsIsDeleted]
		SearchFieldLink,

		/// <summary>
		/// SearchField
		/// </summary>
		[ImplementsIsDeleted]
		SearchField,

		/// <summary>
		/// Service
		/// </summary>
		[ImplementsIsDeleted]
		Service,

		/// <summary>
		/// MonitorAgentConfigurationBackup
		/// </summary>
		MonitorAgentConfigurationBackup,

		/// <summary>
		/// MonitorAgent
		/// </summary>
		[ImplementsIsDeleted]
		MonitorAgent,

		/// <summary>
		/// Stylesheet
		/// </summary>
		[ImplementsIsDeleted]
		Stylesheet,

		/// <summary>
		/// SystemParameter
		/// </summary>
		SystemParameter,

		/// <summary>
		/// System
		/// </summary>
		[ImplementsIsDeleted]
		System,

		/// <summary>
		/// TimeIntervalConfiguration
		/// </summary>
		[ImplementsIsDeleted]
		TimeIntervalConfiguration,

		/// <summary>
		/// TimeInterval
		/// </summary>
		[ImplementsIsDeleted]
		TimeInterval,

		/// <summary>
		/// User
		/// </summary>
		[ImplementsIsDeleted]
		User,

		/// <summary>
		/// ResourceDetail
		/// </summary>
		[ImplementsIsDeleted]
		ResourceDetail,

		/// <summary>
		/// ResourceDynamicValue
		/// </summary>
		[ImplementsIsDeleted]
		ResourceDynamicValue,

		/// <summary>
		/// MessageEncoding
		/// </summary>
		[ImplementsIsDeleted]
		MessageEncoding,

		/// <summary>
		/// Metric
		/// </summary>
		Metric,

		/// <summary>
		/// MathematicalOperator
		/// </summary>
		MathematicalOperator,

		/// <summary>
		/// LogicalOperator
		/// </summary>
		LogicalOperator,

		/// <summary>
		/// LogPoint
		/// </summary>
		LogPoint,

		/// <summary>
		/// Permission
		/// </summary>
		Permission,

		/// <summary>
		/// AutoHealing
		/// </summary>
		[ImplementsIsDeleted]
		AutoHealing,

		/// <summary>
		/// TransportContract
		/// </summary>
		TransportContract,

		/// <summary>
		/// IntegrationLandscape
		/// </summary>
		[ImplementsIsDeleted]
		IntegrationLandscape,

		/// <summary>
		/// Filter
		/// </summary>
		Filter,

		/// <summary>
		/// FilterGroup
		/// </summary>
		FilterGroup,

		/// <summary>
		/// UserNotification
		/// </summary>
		UserNotification,

		/// <summary>
		/// BPM
		/// </summary>
		BPM,

		/// <summary>
		/// Domain
		/// </summary>
		Domain,

		/// <summary>
		/// Messages
		/// </summary>
		Messages,

		/// <summary>
		/// MessageTypes
		/// </summary>
		MessageTypes,

		/// <summary>
		/// BackupMonitorAgent
		/// </summary>
		BackupMonitorAgent,
#pragma warning restore CS0618 // Type or member is obsolete
	}
}
