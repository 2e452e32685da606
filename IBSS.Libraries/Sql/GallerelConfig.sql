-- The configuration database (SQLite). Applied when a manager first opens it; every statement may run again.

CREATE TABLE IF NOT EXISTS SystemParameter (
    SystemParameterId INTEGER PRIMARY KEY AUTOINCREMENT,
    [Key] TEXT NOT NULL UNIQUE COLLATE NOCASE,
    Value TEXT,
    DataType TEXT,
    Description TEXT,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS Role (
    RoleId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS Permission (
    PermissionId INTEGER PRIMARY KEY AUTOINCREMENT,
    ParentPermissionId INTEGER REFERENCES Permission(PermissionId),
    RoleId INTEGER NOT NULL REFERENCES Role(RoleId),
    ObjectType INTEGER NOT NULL,
    ObjectId INTEGER,
    Permitted BOOLEAN NOT NULL,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS User (
    UserId INTEGER PRIMARY KEY AUTOINCREMENT,
    Domain TEXT,
    Name TEXT,
    Description TEXT,
    MailAddress TEXT,
    DomainUserName TEXT NOT NULL COLLATE NOCASE,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS UserInRole (
    UserId INTEGER NOT NULL REFERENCES User(UserId),
    RoleId INTEGER NOT NULL REFERENCES Role(RoleId),
    PRIMARY KEY (UserId, RoleId)
);

CREATE TABLE IF NOT EXISTS ActiveDirectoryGroup (
    ActiveDirectoryGroupId INTEGER PRIMARY KEY AUTOINCREMENT,
    Domain TEXT,
    Name TEXT,
    Description TEXT,
    DomainGroupName TEXT NOT NULL COLLATE NOCASE,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS ActiveDirectoryGroupInRole (
    ActiveDirectoryGroupId INTEGER NOT NULL REFERENCES ActiveDirectoryGroup(ActiveDirectoryGroupId),
    RoleId INTEGER NOT NULL REFERENCES Role(RoleId),
    PRIMARY KEY (ActiveDirectoryGroupId, RoleId)
);

CREATE TABLE IF NOT EXISTS UserNotification (
    UserNotificationId INTEGER PRIMARY KEY AUTOINCREMENT,
    Title TEXT NOT NULL,
    Content TEXT,
    Status INTEGER NOT NULL DEFAULT 0,
    IsPromoted BOOLEAN NOT NULL DEFAULT 0,
    IsGlobal BOOLEAN NOT NULL DEFAULT 0,
    StartDate DATETIME NOT NULL,
    EndDate DATETIME NOT NULL,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS UserNotificationInRole (
    UserNotificationId INTEGER NOT NULL REFERENCES UserNotification(UserNotificationId),
    RoleId INTEGER NOT NULL REFERENCES Role(RoleId),
    PRIMARY KEY (UserNotificationId, RoleId)
);

CREATE TABLE IF NOT EXISTS MonitorView (
    MonitorViewId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    WebSite TEXT,
    StatusCode INTEGER,
    LastStatusCodeChange DATETIME,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS MonitorViewInRole (
    MonitorViewId INTEGER NOT NULL REFERENCES MonitorView(MonitorViewId),
    RoleId INTEGER NOT NULL REFERENCES Role(RoleId),
    PRIMARY KEY (MonitorViewId, RoleId)
);

CREATE TABLE IF NOT EXISTS LogDatabase (
    LogDatabaseId INTEGER PRIMARY KEY AUTOINCREMENT,
    Server TEXT,
    IsCloudServer BOOLEAN,
    Host TEXT,
    IsRemoteServer BOOLEAN NOT NULL DEFAULT 0,
    IsReadOnly BOOLEAN NOT NULL DEFAULT 0,
    Database TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    StartDate DATETIME NOT NULL,
    EndDate DATETIME,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS MonitorAgent (
    MonitorAgentId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    WebSite TEXT,
    ArtifactRenaming TEXT,
    AuthenticationEnabled BOOLEAN NOT NULL DEFAULT 0,
    AuthenticationKey TEXT,
    Timeout INTEGER,
    RetryCount INTEGER,
    RetryInterval INTEGER,
    IsAlive BOOLEAN NOT NULL DEFAULT 0,
    LastPing DATETIME,
    ServiceURL TEXT,
    PollingInterval INTEGER NOT NULL DEFAULT 60,
    Server TEXT,
    Environment TEXT,
    Version TEXT,
    AgentType TEXT,
    IsSupportingMetrics BOOLEAN NOT NULL DEFAULT 0,
    IsSupportingDynamicValues BOOLEAN NOT NULL DEFAULT 0,
    LogText TEXT,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS Category (
    CategoryId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    WebSite TEXT,
    ArtifactRenaming TEXT,
    MonitorAgentId INTEGER REFERENCES MonitorAgent(MonitorAgentId),
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS Application (
    ApplicationId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    WebSite TEXT,
    ArtifactRenaming TEXT,
    MonitorAgentId INTEGER REFERENCES MonitorAgent(MonitorAgentId),
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS Resource (
    ResourceId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    WebSite TEXT,
    ArtifactRenaming TEXT,
    CategoryId INTEGER REFERENCES Category(CategoryId),
    ApplicationId INTEGER REFERENCES Application(ApplicationId),
    MonitorAgentId INTEGER REFERENCES MonitorAgent(MonitorAgentId),
    StatusCode INTEGER NOT NULL DEFAULT 0,
    ErrorCode INTEGER NOT NULL DEFAULT 0,
    LogText TEXT,
    ExpectedOkStatusCode INTEGER,
    ExpectedWarningStatusCode INTEGER,
    ExpectedErrorStatusCode INTEGER,
    ExpectedUnavailableStatusCode INTEGER,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS ResourceInService (
    ResourceId INTEGER NOT NULL REFERENCES Resource(ResourceId),
    ServiceId INTEGER NOT NULL,
    PRIMARY KEY (ResourceId, ServiceId)
);

CREATE TABLE IF NOT EXISTS ResourceInContract (
    ResourceId INTEGER NOT NULL REFERENCES Resource(ResourceId),
    ContractId INTEGER NOT NULL,
    PRIMARY KEY (ResourceId, ContractId)
);

CREATE TABLE IF NOT EXISTS LogicalOperator (
    LogicalOperatorId INTEGER PRIMARY KEY,
    DisplayName TEXT NOT NULL,
    Operator TEXT NOT NULL,
    Description TEXT,
    DisplayOrder INTEGER NOT NULL,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS MathematicalOperator (
    MathematicalOperatorId INTEGER PRIMARY KEY,
    DisplayName TEXT NOT NULL,
    Operator TEXT NOT NULL,
    Description TEXT,
    SearchFieldDataTypeId INTEGER NOT NULL,
    DisplayOrder INTEGER NOT NULL,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS TimeInterval (
    TimeIntervalId INTEGER PRIMARY KEY AUTOINCREMENT,
    Quantity INTEGER NOT NULL,
    Unit INTEGER NOT NULL,
    Description TEXT,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS TimeIntervalConfig (
    TimeIntervalConfigId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    AllowDetailedTimeSearch BOOLEAN NOT NULL DEFAULT 0,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS TimeIntervalInConfig (
    TimeIntervalConfigId INTEGER NOT NULL REFERENCES TimeIntervalConfig(TimeIntervalConfigId),
    TimeIntervalId INTEGER NOT NULL REFERENCES TimeInterval(TimeIntervalId),
    PRIMARY KEY (TimeIntervalConfigId, TimeIntervalId)
);

CREATE TABLE IF NOT EXISTS LogView (
    LogViewId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    WebSite TEXT,
    TimeIntervalConfigId INTEGER REFERENCES TimeIntervalConfig(TimeIntervalConfigId),
    ShowLogText BOOLEAN NOT NULL DEFAULT 0, ShowSeqNo BOOLEAN NOT NULL DEFAULT 0,
    SearchByProcessingStateAllowed BOOLEAN NOT NULL DEFAULT 0, SearchByLogStatusAllowed BOOLEAN NOT NULL DEFAULT 0,
    SearchByLocalInterchangeIdAllowed BOOLEAN NOT NULL DEFAULT 0,
    ShowIntegrations BOOLEAN NOT NULL DEFAULT 0, ShowSystems BOOLEAN NOT NULL DEFAULT 0, ShowServices BOOLEAN NOT NULL DEFAULT 0,
    ShowContracts BOOLEAN NOT NULL DEFAULT 0, ShowTransportContracts BOOLEAN NOT NULL DEFAULT 0,
    ShowMessageTypes BOOLEAN NOT NULL DEFAULT 0, ShowEndPoints BOOLEAN NOT NULL DEFAULT 0, ShowLogAgents BOOLEAN NOT NULL DEFAULT 0,
    ShowRestrictedSearchFields BOOLEAN NOT NULL DEFAULT 0, ShowSearchFields BOOLEAN NOT NULL DEFAULT 0,
    DisplaySearchFieldsCollapsed BOOLEAN NOT NULL DEFAULT 0, AutoStartSearch BOOLEAN NOT NULL DEFAULT 0,
    LockGroupByFields BOOLEAN NOT NULL DEFAULT 0, GroupByLazyLoading BOOLEAN NOT NULL DEFAULT 0,
    GroupDisplayCollapsed BOOLEAN NOT NULL DEFAULT 0, GroupDisplaySummary BOOLEAN NOT NULL DEFAULT 0,
    GroupHeaderLastEvent BOOLEAN NOT NULL DEFAULT 1, GroupSortByDescending BOOLEAN NOT NULL DEFAULT 1,
    GroupCountFrom INTEGER NOT NULL DEFAULT 0, GroupCountTo INTEGER NOT NULL DEFAULT 0,
    ShowCustomizedColumns INTEGER NOT NULL DEFAULT 0,
    DisplayFieldConfigurationId INTEGER REFERENCES DisplayFieldConfiguration(DisplayFieldConfigurationId),
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

-- The display fields of a log view by their use: 1 the fields it offers (AvailableDisplayFields),
-- 2 GroupByFields, 3 CustomizedColumns, 4 AvailableSearchFields.
CREATE TABLE IF NOT EXISTS DisplayFieldInLogView (
    LogViewId INTEGER NOT NULL REFERENCES LogView(LogViewId),
    DisplayFieldId INTEGER NOT NULL REFERENCES DisplayField(DisplayFieldId),
    Usage INTEGER NOT NULL,
    [Order] INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (LogViewId, DisplayFieldId, Usage)
);

-- The filters of a log view as trees of groups by their use: 1 Restrictions, 2 SearchFields,
-- 3 PostGroupFilterGroups.
CREATE TABLE IF NOT EXISTS FilterGroup (
    FilterGroupId INTEGER PRIMARY KEY AUTOINCREMENT,
    MessageViewId INTEGER NOT NULL REFERENCES LogView(LogViewId),
    ParentFilterGroupId INTEGER REFERENCES FilterGroup(FilterGroupId),
    Usage INTEGER NOT NULL,
    LogicalOperatorId INTEGER NOT NULL DEFAULT 1,
    DisplayOrder INTEGER NOT NULL DEFAULT 0,
    RestrictionType INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS Filter (
    FilterId INTEGER PRIMARY KEY AUTOINCREMENT,
    FilterGroupId INTEGER NOT NULL REFERENCES FilterGroup(FilterGroupId),
    SearchFieldId INTEGER, EventDetailId INTEGER, EventCommentId INTEGER, ResourceDetailId INTEGER,
    FilterType INTEGER NOT NULL,
    LogicalOperatorId INTEGER NOT NULL DEFAULT 1,
    MathematicalOperatorId INTEGER NOT NULL,
    PostGroupOperatorId INTEGER NOT NULL DEFAULT 0,
    DisplayOrder INTEGER NOT NULL DEFAULT 0,
    Value TEXT,
    Placeholder TEXT
);

-- The repository items a log view keeps to.
CREATE TABLE IF NOT EXISTS MessageTypeInLogView (LogViewId INTEGER NOT NULL, MessageTypeId INTEGER NOT NULL, PRIMARY KEY (LogViewId, MessageTypeId));
CREATE TABLE IF NOT EXISTS EndPointInLogView (LogViewId INTEGER NOT NULL, EndPointId INTEGER NOT NULL, PRIMARY KEY (LogViewId, EndPointId));
CREATE TABLE IF NOT EXISTS ServiceInLogView (LogViewId INTEGER NOT NULL, ServiceId INTEGER NOT NULL, PRIMARY KEY (LogViewId, ServiceId));
CREATE TABLE IF NOT EXISTS SystemInLogView (LogViewId INTEGER NOT NULL, SystemId INTEGER NOT NULL, PRIMARY KEY (LogViewId, SystemId));
CREATE TABLE IF NOT EXISTS IntegrationInLogView (LogViewId INTEGER NOT NULL, IntegrationId INTEGER NOT NULL, PRIMARY KEY (LogViewId, IntegrationId));
CREATE TABLE IF NOT EXISTS LogAgentInLogView (LogViewId INTEGER NOT NULL, LogAgentId INTEGER NOT NULL, PRIMARY KEY (LogViewId, LogAgentId));

CREATE TABLE IF NOT EXISTS LogViewInRole (
    LogViewId INTEGER NOT NULL REFERENCES LogView(LogViewId),
    RoleId INTEGER NOT NULL REFERENCES Role(RoleId),
    PRIMARY KEY (LogViewId, RoleId)
);

CREATE TABLE IF NOT EXISTS BPM (
    BPMId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    WebSite TEXT,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS Domain (
    DomainId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    WebSite TEXT,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS ArticleTag (
    ArticleTagId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS Article (
    ArticleId INTEGER PRIMARY KEY AUTOINCREMENT,
    Title TEXT NOT NULL,
    Content TEXT,
    StartDate DATETIME,
    EndDate DATETIME,
    ReviewDate DATETIME,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS ArticleTagInArticle (
    ArticleId INTEGER NOT NULL REFERENCES Article(ArticleId),
    ArticleTagId INTEGER NOT NULL REFERENCES ArticleTag(ArticleTagId),
    PRIMARY KEY (ArticleId, ArticleTagId)
);

CREATE TABLE IF NOT EXISTS MessageType (
    MessageTypeId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    WebSite TEXT,
    ArtifactRenaming TEXT,
    DaysToKeepEvents INTEGER,
    DaysToKeepBodies INTEGER,
    DaysToKeepContext INTEGER,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS Stylesheet (
    StylesheetId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    Template TEXT,
    TemplateType INTEGER NOT NULL DEFAULT 0,
    RenderAsHTML BOOLEAN NOT NULL DEFAULT 0,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS StylesheetInMessageType (
    StylesheetId INTEGER NOT NULL REFERENCES Stylesheet(StylesheetId),
    MessageTypeId INTEGER NOT NULL REFERENCES MessageType(MessageTypeId),
    PRIMARY KEY (StylesheetId, MessageTypeId)
);

CREATE TABLE IF NOT EXISTS EndPointType (
    EndPointTypeId INTEGER PRIMARY KEY,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS LogAgent (
    LogAgentId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    WebSite TEXT,
    ArtifactRenaming TEXT,
    LogAgentValueId INTEGER NOT NULL UNIQUE,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS LogStatusCode (
    LogStatusCodeId INTEGER PRIMARY KEY AUTOINCREMENT,
    LogAgentId INTEGER NOT NULL REFERENCES LogAgent(LogAgentId),
    LogStatus INTEGER NOT NULL,
    Description TEXT,
    URL TEXT,
    LogStatusCodeType INTEGER NOT NULL DEFAULT 0,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS EventDetail (
    EventDetailId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    DisplayName TEXT,
    Description TEXT,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS Repository (
    RepositoryId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    DisplayName TEXT,
    Description TEXT,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS SearchField (
    SearchFieldId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    DisplayName TEXT,
    Description TEXT,
    WebSite TEXT,
    ArtifactRenaming TEXT,
    SearchFieldDataTypeId INTEGER NOT NULL DEFAULT 1,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

-- How the Logging Service extracts a search field's values from the messages of some message types
-- (or of all, when global).
CREATE TABLE IF NOT EXISTS SearchFieldExpression (
    SearchFieldExpressionId INTEGER PRIMARY KEY AUTOINCREMENT,
    SearchFieldId INTEGER NOT NULL REFERENCES SearchField(SearchFieldId),
    SearchFieldExpressionTypeId INTEGER NOT NULL DEFAULT 1,
    Expression TEXT NOT NULL,
    Description TEXT,
    IsGlobal BOOLEAN NOT NULL DEFAULT 0,
    SuppressWarnings BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS SearchFieldExpressionInMessageType (
    SearchFieldExpressionId INTEGER NOT NULL REFERENCES SearchFieldExpression(SearchFieldExpressionId),
    MessageTypeId INTEGER NOT NULL REFERENCES MessageType(MessageTypeId),
    PRIMARY KEY (SearchFieldExpressionId, MessageTypeId)
);

CREATE TABLE IF NOT EXISTS EventComment (
    EventCommentId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    DisplayName TEXT,
    Description TEXT,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS ResourceDetail (
    ResourceDetailId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    DisplayName TEXT,
    Description TEXT,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS ResourceDynamicValue (
    ResourceDynamicValueId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    DisplayName TEXT,
    Description TEXT,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS DisplayField (
    DisplayFieldId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    WebSite TEXT,
    ArtifactRenaming TEXT,
    DisplayFieldType INTEGER NOT NULL,
    [Order] INTEGER NOT NULL DEFAULT 0,
    EventDetailId INTEGER REFERENCES EventDetail(EventDetailId),
    RepositoryId INTEGER REFERENCES Repository(RepositoryId),
    SearchFieldId INTEGER REFERENCES SearchField(SearchFieldId),
    EventCommentId INTEGER REFERENCES EventComment(EventCommentId),
    ResourceDetailId INTEGER REFERENCES ResourceDetail(ResourceDetailId),
    ResourceDynamicValueId INTEGER REFERENCES ResourceDynamicValue(ResourceDynamicValueId),
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS DisplayFieldConfiguration (
    DisplayFieldConfigurationId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    ViewType INTEGER NOT NULL DEFAULT 0,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS DisplayFieldInConfiguration (
    DisplayFieldConfigurationId INTEGER NOT NULL REFERENCES DisplayFieldConfiguration(DisplayFieldConfigurationId),
    DisplayFieldId INTEGER NOT NULL REFERENCES DisplayField(DisplayFieldId),
    [Order] INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (DisplayFieldConfigurationId, DisplayFieldId)
);

CREATE TABLE IF NOT EXISTS [System] (
    SystemId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    WebSite TEXT,
    ArtifactRenaming TEXT,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS [Service] (
    ServiceId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    WebSite TEXT,
    ArtifactRenaming TEXT,
    Direction INTEGER NOT NULL DEFAULT 0,
    SystemId INTEGER REFERENCES System(SystemId),
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS ServiceRelation (
    ServiceId INTEGER NOT NULL,
    RelatedServiceId INTEGER NOT NULL,
    PRIMARY KEY (ServiceId, RelatedServiceId)
);

CREATE TABLE IF NOT EXISTS [Integration] (
    IntegrationId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    WebSite TEXT,
    ArtifactRenaming TEXT,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS ServiceInIntegration (
    IntegrationId INTEGER NOT NULL,
    ServiceId INTEGER NOT NULL,
    PRIMARY KEY (IntegrationId, ServiceId)
);

CREATE TABLE IF NOT EXISTS [Contract] (
    ContractId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    WebSite TEXT,
    ArtifactRenaming TEXT,
    SystemId INTEGER REFERENCES System(SystemId),
    ServiceId INTEGER REFERENCES Service(ServiceId),
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS ContractInIntegration (
    IntegrationId INTEGER NOT NULL,
    ContractId INTEGER NOT NULL,
    PRIMARY KEY (IntegrationId, ContractId)
);

CREATE TABLE IF NOT EXISTS MessageTypeInService (
    MessageTypeId INTEGER NOT NULL,
    ServiceId INTEGER NOT NULL,
    PRIMARY KEY (MessageTypeId, ServiceId)
);

CREATE TABLE IF NOT EXISTS [EndPoint] (
    EndPointId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    WebSite TEXT,
    ArtifactRenaming TEXT,
    URI TEXT,
    DynamicURI TEXT,
    LogText TEXT,
    DirectionId INTEGER NOT NULL DEFAULT 0,
    EndPointTypeId INTEGER REFERENCES EndPointType(EndPointTypeId),
    LogAgentId INTEGER REFERENCES LogAgent(LogAgentId),
    DefaultMessageTypeId INTEGER REFERENCES MessageType(MessageTypeId),
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS EndPointInService (
    EndPointId INTEGER NOT NULL,
    ServiceId INTEGER NOT NULL,
    PRIMARY KEY (EndPointId, ServiceId)
);

CREATE TABLE IF NOT EXISTS LogAudit (
    LogAuditId INTEGER PRIMARY KEY AUTOINCREMENT,
    LogDateTime DATETIME NOT NULL,
    UserName TEXT,
    Source TEXT,
    Action TEXT,
    Information TEXT,
    Message TEXT,
    Status INTEGER NOT NULL,
    Level INTEGER NOT NULL,
    CorrelationId UNIQUEIDENTIFIER,
    Duration INTEGER
);

CREATE TABLE IF NOT EXISTS MessageEncoding (
    MessageEncodingId INTEGER PRIMARY KEY AUTOINCREMENT,
    PluginGUID UNIQUEIDENTIFIER,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    WebSite TEXT,
    Version TEXT,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS CustomFieldType (
    CustomFieldTypeId INTEGER PRIMARY KEY AUTOINCREMENT,
    PluginGUID UNIQUEIDENTIFIER,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    WebSite TEXT,
    Settings TEXT,
    SettingsSchema TEXT,
    Version TEXT,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS [CustomField] (
    CustomFieldId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    WebSite TEXT,
    CustomFieldTypeId INTEGER REFERENCES CustomFieldType(CustomFieldTypeId),
    SingleValue BOOLEAN NOT NULL DEFAULT 0,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS [CustomMetaData] (
    CustomMetaDataId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    WebSite TEXT,
    RepositoryTypes INTEGER NOT NULL DEFAULT 0,
    RepositoryTypesRequired INTEGER NOT NULL DEFAULT 0,
    DataType INTEGER NOT NULL DEFAULT 0,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS CustomValue (
    CustomValueId INTEGER PRIMARY KEY AUTOINCREMENT,
    CustomFieldId INTEGER REFERENCES CustomField(CustomFieldId),
    CustomMetaDataId INTEGER REFERENCES CustomMetaData(CustomMetaDataId),
    Value TEXT,
    Description TEXT,
    WebSite TEXT,
    File BLOB,
    ContentType TEXT,
    Size INTEGER,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

-- RepositoryType as CustomMetaDataRepositoryTypes, ItemId the id of the item of that type.
CREATE TABLE IF NOT EXISTS CustomValueInItem (
    RepositoryType INTEGER NOT NULL,
    ItemId INTEGER NOT NULL,
    CustomValueId INTEGER NOT NULL REFERENCES CustomValue(CustomValueId),
    PRIMARY KEY (RepositoryType, ItemId, CustomValueId)
);

CREATE TABLE IF NOT EXISTS CustomMetaDataValue (
    CustomMetaDataValueId INTEGER PRIMARY KEY AUTOINCREMENT,
    RepositoryType INTEGER NOT NULL,
    ItemId INTEGER NOT NULL,
    CustomMetaDataId INTEGER NOT NULL REFERENCES CustomMetaData(CustomMetaDataId),
    Value TEXT
);

CREATE TABLE IF NOT EXISTS ResourceInMonitorView (
    MonitorViewId INTEGER NOT NULL,
    ResourceId INTEGER NOT NULL,
    PRIMARY KEY (MonitorViewId, ResourceId)
);

-- A monitor view shows the resources picked one by one (ResourceInMonitorView) and those of its
-- monitor agents, categories and applications, less the ones excluded from it (until a time, or for
-- good): MonitorViewResource.
CREATE TABLE IF NOT EXISTS MonitorAgentInMonitorView (
    MonitorViewId INTEGER NOT NULL,
    MonitorAgentId INTEGER NOT NULL,
    PRIMARY KEY (MonitorViewId, MonitorAgentId)
);

CREATE TABLE IF NOT EXISTS CategoryInMonitorView (
    MonitorViewId INTEGER NOT NULL,
    CategoryId INTEGER NOT NULL,
    PRIMARY KEY (MonitorViewId, CategoryId)
);

CREATE TABLE IF NOT EXISTS ApplicationInMonitorView (
    MonitorViewId INTEGER NOT NULL,
    ApplicationId INTEGER NOT NULL,
    PRIMARY KEY (MonitorViewId, ApplicationId)
);

CREATE TABLE IF NOT EXISTS ResourceExcludedInMonitorView (
    MonitorViewId INTEGER NOT NULL,
    ResourceId INTEGER NOT NULL,
    ExcludeNote TEXT,
    ExcludeUntilDateTime DATETIME,
    PRIMARY KEY (MonitorViewId, ResourceId)
);

CREATE VIEW IF NOT EXISTS MonitorViewResource AS
    SELECT m.MonitorViewId, m.ResourceId FROM (
        SELECT MonitorViewId, ResourceId FROM ResourceInMonitorView
        UNION SELECT l.MonitorViewId, r.ResourceId FROM MonitorAgentInMonitorView l JOIN Resource r ON r.MonitorAgentId = l.MonitorAgentId
        UNION SELECT l.MonitorViewId, r.ResourceId FROM CategoryInMonitorView l JOIN Resource r ON r.CategoryId = l.CategoryId
        UNION SELECT l.MonitorViewId, r.ResourceId FROM ApplicationInMonitorView l JOIN Resource r ON r.ApplicationId = l.ApplicationId) m
    WHERE NOT EXISTS (SELECT 1 FROM ResourceExcludedInMonitorView e WHERE e.MonitorViewId = m.MonitorViewId AND e.ResourceId = m.ResourceId
        AND (e.ExcludeUntilDateTime IS NULL OR julianday(e.ExcludeUntilDateTime) > julianday('now')));

CREATE TABLE IF NOT EXISTS IntegrationInMonitorView (
    MonitorViewId INTEGER NOT NULL,
    IntegrationId INTEGER NOT NULL,
    PRIMARY KEY (MonitorViewId, IntegrationId)
);

CREATE TABLE IF NOT EXISTS ArticleTagInMonitorView (
    MonitorViewId INTEGER NOT NULL,
    ArticleTagId INTEGER NOT NULL,
    PRIMARY KEY (MonitorViewId, ArticleTagId)
);

-- The changes of state of the resources, written by the Monitoring Service.
CREATE TABLE IF NOT EXISTS MonitorEvent (
    MonitorEventId INTEGER PRIMARY KEY AUTOINCREMENT,
    ResourceId INTEGER NOT NULL REFERENCES Resource(ResourceId),
    LogDateTime DATETIME NOT NULL,
    StatusCode INTEGER NOT NULL,
    ExpectedStatusCode INTEGER NOT NULL DEFAULT 0,
    UsingExpectedState BOOLEAN NOT NULL DEFAULT 0,
    ErrorCode INTEGER NOT NULL DEFAULT 0,
    LogText TEXT
);

-- What an article is about: resources, or all the resources of categories or applications.
CREATE TABLE IF NOT EXISTS ResourceInArticle (
    ArticleId INTEGER NOT NULL REFERENCES Article(ArticleId),
    ResourceId INTEGER NOT NULL,
    PRIMARY KEY (ArticleId, ResourceId)
);

CREATE TABLE IF NOT EXISTS CategoryInArticle (
    ArticleId INTEGER NOT NULL REFERENCES Article(ArticleId),
    CategoryId INTEGER NOT NULL,
    PRIMARY KEY (ArticleId, CategoryId)
);

CREATE TABLE IF NOT EXISTS ApplicationInArticle (
    ArticleId INTEGER NOT NULL REFERENCES Article(ArticleId),
    ApplicationId INTEGER NOT NULL,
    PRIMARY KEY (ArticleId, ApplicationId)
);

CREATE TABLE IF NOT EXISTS TransportContract (
    TransportContractId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    Description TEXT,
    ServiceId INTEGER REFERENCES Service(ServiceId),
    ContractId INTEGER NOT NULL UNIQUE REFERENCES Contract(ContractId),
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS EndPointInTransportContract (
    EndPointId INTEGER NOT NULL REFERENCES EndPoint(EndPointId),
    TransportContractId INTEGER NOT NULL REFERENCES TransportContract(TransportContractId),
    PRIMARY KEY (EndPointId, TransportContractId)
);

CREATE TABLE IF NOT EXISTS MessageTypeInTransportContract (
    MessageTypeId INTEGER NOT NULL REFERENCES MessageType(MessageTypeId),
    TransportContractId INTEGER NOT NULL REFERENCES TransportContract(TransportContractId),
    PRIMARY KEY (MessageTypeId, TransportContractId)
);

CREATE TABLE IF NOT EXISTS LogPoint (
    LogPointId INTEGER PRIMARY KEY AUTOINCREMENT,
    EndPointId INTEGER REFERENCES EndPoint(EndPointId),
    MessageTypeId INTEGER REFERENCES MessageType(MessageTypeId),
    Count INTEGER NOT NULL DEFAULT 0,
    FirstSeen DATETIME,
    LastSeen DATETIME,
    OverrideDaysToKeep BOOLEAN NOT NULL DEFAULT 0,
    DaysToKeepEvents INTEGER,
    DaysToKeepBodies INTEGER,
    DaysToKeepContext INTEGER,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS Metric (
    MetricId INTEGER PRIMARY KEY AUTOINCREMENT,
    LogPointId INTEGER REFERENCES LogPoint(LogPointId),
    Name TEXT NOT NULL,
    MetricIntervalTypes INTEGER NOT NULL DEFAULT 0,
    MetricDataType INTEGER NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

-- A value of a metric for one interval (hour, day, ...) starting at DateTime; Value holds the
-- number's bytes (a little-endian long for counts).
CREATE TABLE IF NOT EXISTS MetricValue (
    MetricValueId UNIQUEIDENTIFIER PRIMARY KEY,
    MetricId INTEGER NOT NULL REFERENCES Metric(MetricId),
    MetricIntervalType INTEGER NOT NULL,
    DateTime DATETIME NOT NULL,
    Value BLOB NOT NULL
);

CREATE TABLE IF NOT EXISTS Alarm (
    AlarmId INTEGER PRIMARY KEY AUTOINCREMENT,
    PluginGUID UNIQUEIDENTIFIER,
    PluginVersion TEXT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    WebSite TEXT,
    Settings TEXT,
    SettingsSchema TEXT,
    UsingStylesheet BOOLEAN NOT NULL DEFAULT 0,
    StylesheetId INTEGER REFERENCES Stylesheet(StylesheetId),
    AlarmTriggerType INTEGER NOT NULL DEFAULT 0,
    AllowRecurrence BOOLEAN NOT NULL DEFAULT 0,
    SpecificOptions TEXT,
    SpecificOptionsSchema TEXT,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS ExternalInstance (
    ExternalInstanceId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL COLLATE NOCASE,
    Description TEXT,
    URI TEXT NOT NULL,
    IsAlive BOOLEAN NOT NULL DEFAULT 0,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS MonitorAgentConfigurationBackup (
    MonitorAgentConfigurationBackupId INTEGER PRIMARY KEY AUTOINCREMENT,
    MonitorAgentId INTEGER NOT NULL REFERENCES MonitorAgent(MonitorAgentId),
    Hash TEXT,
    Configuration BLOB,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

CREATE TABLE IF NOT EXISTS AutoHealing (
    AutoHealingId INTEGER PRIMARY KEY AUTOINCREMENT,
    ResourceId INTEGER NOT NULL REFERENCES Resource(ResourceId),
    Name TEXT NOT NULL,
    Description TEXT,
    WebSite TEXT,
    StatusCode INTEGER NOT NULL DEFAULT 0,
    Action UNIQUEIDENTIFIER,
    ActionDisplayName TEXT,
    Attempts INTEGER NOT NULL DEFAULT 0,
    TimeInterval INTEGER NOT NULL DEFAULT 0,
    LastAttempt DATETIME,
    UsedAttempts INTEGER NOT NULL DEFAULT 0,
    Filter TEXT,
    State INTEGER NOT NULL DEFAULT 0,
    ResultMessage TEXT,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0,
    CreatedBy TEXT, Created DATETIME, ChangedBy TEXT, Changed DATETIME
);

-- What an installer sets up: the system parameters the program reads (the licence ones empty),
-- the administrators role (RoleId 0) and one administrator, the site's sign-in user.
INSERT OR IGNORE INTO SystemParameter ([Key], Value, DataType, Description, CreatedBy, Created) VALUES
    ('ProductKey', '', 'String', 'The product key', 'Installer', CURRENT_TIMESTAMP),
    ('CustomerName', '', 'String', 'The customer name the product key is issued to', 'Installer', CURRENT_TIMESTAMP),
    ('EnvironmentName', '', 'String', 'The name of this environment', 'Installer', CURRENT_TIMESTAMP),
    ('EnvironmentColor', '', 'String', 'The colour clients show this environment in', 'Installer', CURRENT_TIMESTAMP),
    ('UseActiveDirectoryGroups', 'false', 'Boolean', 'Give users the roles of their Active Directory groups', 'Installer', CURRENT_TIMESTAMP),
    ('MaintenanceMode', 'false', 'Boolean', 'The service is being updated', 'Installer', CURRENT_TIMESTAMP),
    ('UseContracts', 'false', 'Boolean', 'The repository uses contracts', 'Installer', CURRENT_TIMESTAMP),
    ('StylesheetScriptsEnabled', 'false', 'Boolean', 'Stylesheets may run scripts', 'Installer', CURRENT_TIMESTAMP),
    ('AllowResubmit', 'true', 'Boolean', 'Events may be resent', 'Installer', CURRENT_TIMESTAMP),
    ('AllowRepair', 'false', 'Boolean', 'Events may be repaired before they are resent', 'Installer', CURRENT_TIMESTAMP),
    ('DaysToKeepMessageEventsDefault', '90', 'Integer', 'Days a new log database keeps events', 'Installer', CURRENT_TIMESTAMP),
    ('DaysToKeepMessageDataDefault', '30', 'Integer', 'Days a new log database keeps message bodies', 'Installer', CURRENT_TIMESTAMP),
    ('DaysToKeepMessageContextDefault', '30', 'Integer', 'Days a new log database keeps context values', 'Installer', CURRENT_TIMESTAMP),
    ('ResendWebhookSettings', '{"Enabled":false,"EditableURI":false,"ExtractContextValues":[],"Webhooks":[]}', 'Json', 'The webhooks events may be resent to', 'Installer', CURRENT_TIMESTAMP),
    ('ResubmitContextValuesForActiveMQ', '[]', 'Json', 'Context values resent with a message to ActiveMQ', 'Installer', CURRENT_TIMESTAMP),
    ('HideAdditionalFieldValuesInLogViews', '{}', 'Json', 'Additional field values the log views hide', 'Installer', CURRENT_TIMESTAMP),
    -- the product's programs: this Web API and Web Client (scripts/site) and the stand-in of the others (stubs/ProductServices, port 8095)
    ('ProductArtifactsPath', '[{"Type":"LogAPI","Name":"Log API","Uri":"http://127.0.0.1:8095/LogAPI/"},{"Type":"WebAPI","Name":"Web API","Uri":"http://127.0.0.1:8091/"},{"Type":"WebClient","Name":"Web Client","Uri":"http://127.0.0.1:8092/"},{"Type":"LoggingService","Name":"Logging Service","Uri":"http://127.0.0.1:8095/LoggingService/"},{"Type":"MonitoringService","Name":"Monitoring Service","Uri":"http://127.0.0.1:8095/MonitoringService/"}]', 'Json', 'Where the product''s programs answer', 'Installer', CURRENT_TIMESTAMP);

INSERT OR IGNORE INTO Role (RoleId, Name, Description, CreatedBy, Created) VALUES
    (0, 'Administrators', 'Gallerel administrators', 'Installer', CURRENT_TIMESTAMP);

INSERT OR IGNORE INTO User (UserId, Domain, Name, DomainUserName, CreatedBy, Created) VALUES
    (1, 'GALLEREL', 'Administrator', 'GALLEREL\Administrator', 'Installer', CURRENT_TIMESTAMP);

INSERT OR IGNORE INTO UserInRole (UserId, RoleId) VALUES (1, 0);

-- The operators searches offer (fixed rows the code reads); data types as KnownSearchFieldDataTypes.
INSERT OR IGNORE INTO LogicalOperator (LogicalOperatorId, DisplayName, Operator, Description, DisplayOrder, CreatedBy, Created) VALUES
    (1, 'And', 'AND', 'Both conditions must be met', 1, 'Installer', CURRENT_TIMESTAMP),
    (2, 'Or', 'OR', 'One of the conditions must be met', 2, 'Installer', CURRENT_TIMESTAMP);

INSERT OR IGNORE INTO MathematicalOperator (MathematicalOperatorId, DisplayName, Operator, Description, SearchFieldDataTypeId, DisplayOrder, CreatedBy, Created) VALUES
    (1, 'Equals', '=', 'The value is the same', 1, 1, 'Installer', CURRENT_TIMESTAMP),
    (2, 'Not equals', '<>', 'The value is another', 1, 2, 'Installer', CURRENT_TIMESTAMP),
    (3, 'Contains', 'LIKE', 'The value holds the text', 1, 3, 'Installer', CURRENT_TIMESTAMP),
    (4, 'Equals', '=', 'The number is the same', 2, 1, 'Installer', CURRENT_TIMESTAMP),
    (5, 'Not equals', '<>', 'The number is another', 2, 2, 'Installer', CURRENT_TIMESTAMP),
    (6, 'Less than', '<', 'The number is smaller', 2, 3, 'Installer', CURRENT_TIMESTAMP),
    (7, 'Greater than', '>', 'The number is larger', 2, 4, 'Installer', CURRENT_TIMESTAMP),
    (8, 'Equals', '=', 'The number is the same', 3, 1, 'Installer', CURRENT_TIMESTAMP),
    (9, 'Less than', '<', 'The number is smaller', 3, 2, 'Installer', CURRENT_TIMESTAMP),
    (10, 'Greater than', '>', 'The number is larger', 3, 3, 'Installer', CURRENT_TIMESTAMP),
    (11, 'Less than', '<', 'The number is smaller', 4, 1, 'Installer', CURRENT_TIMESTAMP),
    (12, 'Greater than', '>', 'The number is larger', 4, 2, 'Installer', CURRENT_TIMESTAMP),
    (13, 'Equals', '=', 'The value is the same', 5, 1, 'Installer', CURRENT_TIMESTAMP),
    (14, 'Less than', '<', 'The number is smaller', 6, 1, 'Installer', CURRENT_TIMESTAMP),
    (15, 'Greater than', '>', 'The number is larger', 6, 2, 'Installer', CURRENT_TIMESTAMP),
    (16, 'Before', '<', 'The time is earlier', 7, 1, 'Installer', CURRENT_TIMESTAMP),
    (17, 'After', '>', 'The time is later', 7, 2, 'Installer', CURRENT_TIMESTAMP),
    (18, 'Has bits', '&', 'All the bits are set', 8, 1, 'Installer', CURRENT_TIMESTAMP);

-- The kinds of end points (fixed rows the code reads).
INSERT OR IGNORE INTO EndPointType (EndPointTypeId, Name, Description, CreatedBy, Created) VALUES
    (0, 'Unknown', 'The kind of end point is not known', 'Installer', CURRENT_TIMESTAMP),
    (1, 'FILE', 'A folder on a file system or share', 'Installer', CURRENT_TIMESTAMP),
    (2, 'FTP', 'An FTP server', 'Installer', CURRENT_TIMESTAMP),
    (3, 'HTTP', 'A web address', 'Installer', CURRENT_TIMESTAMP),
    (10, 'MSMQ', 'A Microsoft Message Queue', 'Installer', CURRENT_TIMESTAMP),
    (11, 'ActiveMQ', 'An ActiveMQ queue or topic', 'Installer', CURRENT_TIMESTAMP),
    (6, 'SQL', 'A database', 'Installer', CURRENT_TIMESTAMP),
    (7, 'SMTP', 'Mail', 'Installer', CURRENT_TIMESTAMP),
    (8, 'SOAP', 'A web service', 'Installer', CURRENT_TIMESTAMP),
    (9, 'REST', 'A REST API', 'Installer', CURRENT_TIMESTAMP);

-- The predefined message encodings (MessageEncodingType); plugins add theirs.
INSERT OR IGNORE INTO MessageEncoding (MessageEncodingId, Name, Description, CreatedBy, Created) VALUES
    (1, 'UTF-8', 'Unicode, UTF-8', 'Installer', CURRENT_TIMESTAMP),
    (2, 'UTF-16', 'Unicode, UTF-16', 'Installer', CURRENT_TIMESTAMP),
    (3, 'US-ASCII', 'ASCII', 'Installer', CURRENT_TIMESTAMP),
    (4, 'Windows-1252', 'Western European (Windows)', 'Installer', CURRENT_TIMESTAMP),
    (5, 'ISO-8859-1', 'Western European (ISO)', 'Installer', CURRENT_TIMESTAMP),
    (6, 'IBM037', 'EBCDIC', 'Installer', CURRENT_TIMESTAMP);

-- The administrators' permissions: every part of the product, with creating and modifying repository items.
INSERT OR IGNORE INTO Permission (PermissionId, ParentPermissionId, RoleId, ObjectType, Permitted, CreatedBy, Created) VALUES
    (1, NULL, 0, 100, 1, 'Installer', CURRENT_TIMESTAMP),
    (2, NULL, 0, 200, 1, 'Installer', CURRENT_TIMESTAMP),
    (3, NULL, 0, 300, 1, 'Installer', CURRENT_TIMESTAMP),
    (4, 3, 0, 310, 1, 'Installer', CURRENT_TIMESTAMP),
    (5, 3, 0, 330, 1, 'Installer', CURRENT_TIMESTAMP),
    (6, 3, 0, 350, 1, 'Installer', CURRENT_TIMESTAMP),
    (7, 3, 0, 370, 1, 'Installer', CURRENT_TIMESTAMP),
    (8, 3, 0, 390, 1, 'Installer', CURRENT_TIMESTAMP),
    (9, 3, 0, 410, 1, 'Installer', CURRENT_TIMESTAMP),
    (10, 3, 0, 430, 1, 'Installer', CURRENT_TIMESTAMP),
    (11, 3, 0, 450, 1, 'Installer', CURRENT_TIMESTAMP),
    (12, 3, 0, 470, 1, 'Installer', CURRENT_TIMESTAMP),
    (13, 3, 0, 490, 1, 'Installer', CURRENT_TIMESTAMP),
    (14, 3, 0, 500, 1, 'Installer', CURRENT_TIMESTAMP),
    (15, 3, 0, 510, 1, 'Installer', CURRENT_TIMESTAMP),
    (16, 3, 0, 520, 1, 'Installer', CURRENT_TIMESTAMP),
    (17, 4, 0, 3200, 1, 'Installer', CURRENT_TIMESTAMP),
    (18, 4, 0, 3201, 1, 'Installer', CURRENT_TIMESTAMP),
    (19, 5, 0, 3400, 1, 'Installer', CURRENT_TIMESTAMP),
    (20, 5, 0, 3401, 1, 'Installer', CURRENT_TIMESTAMP),
    (21, 6, 0, 3600, 1, 'Installer', CURRENT_TIMESTAMP),
    (22, 6, 0, 3601, 1, 'Installer', CURRENT_TIMESTAMP),
    (23, 7, 0, 3800, 1, 'Installer', CURRENT_TIMESTAMP),
    (24, 7, 0, 3801, 1, 'Installer', CURRENT_TIMESTAMP),
    (25, 8, 0, 4000, 1, 'Installer', CURRENT_TIMESTAMP),
    (26, 8, 0, 4001, 1, 'Installer', CURRENT_TIMESTAMP),
    (27, 9, 0, 4200, 1, 'Installer', CURRENT_TIMESTAMP),
    (28, 9, 0, 4201, 1, 'Installer', CURRENT_TIMESTAMP),
    (29, 10, 0, 4400, 1, 'Installer', CURRENT_TIMESTAMP),
    (30, 10, 0, 4401, 1, 'Installer', CURRENT_TIMESTAMP),
    (31, 11, 0, 4600, 1, 'Installer', CURRENT_TIMESTAMP),
    (32, 11, 0, 4601, 1, 'Installer', CURRENT_TIMESTAMP),
    (33, 12, 0, 4800, 1, 'Installer', CURRENT_TIMESTAMP),
    (34, 12, 0, 4801, 1, 'Installer', CURRENT_TIMESTAMP),
    (35, NULL, 0, 10, 1, 'Installer', CURRENT_TIMESTAMP),
    (36, 1, 0, 1102, 1, 'Installer', CURRENT_TIMESTAMP),
    (37, 1, 0, 1103, 1, 'Installer', CURRENT_TIMESTAMP);

-- The built-in custom field type (CustomFieldType.EmbeddedFile).
INSERT OR IGNORE INTO CustomFieldType (CustomFieldTypeId, Name, Description, CreatedBy, Created) VALUES
    (1, 'Embedded file', 'A value that keeps a file', 'Installer', CURRENT_TIMESTAMP);
