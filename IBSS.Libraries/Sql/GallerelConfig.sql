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

-- What an installer sets up: the system parameters the program reads (the licence ones empty),
-- the administrators role (RoleId 0) and one administrator, the site's sign-in user.
INSERT OR IGNORE INTO SystemParameter ([Key], Value, DataType, Description, CreatedBy, Created) VALUES
    ('ProductKey', '', 'String', 'The product key', 'Installer', CURRENT_TIMESTAMP),
    ('CustomerName', '', 'String', 'The customer name the product key is issued to', 'Installer', CURRENT_TIMESTAMP),
    ('EnvironmentName', '', 'String', 'The name of this environment', 'Installer', CURRENT_TIMESTAMP),
    ('UseActiveDirectoryGroups', 'false', 'Boolean', 'Give users the roles of their Active Directory groups', 'Installer', CURRENT_TIMESTAMP),
    ('MaintenanceMode', 'false', 'Boolean', 'The service is being updated', 'Installer', CURRENT_TIMESTAMP);

INSERT OR IGNORE INTO Role (RoleId, Name, Description, CreatedBy, Created) VALUES
    (0, 'Administrators', 'Gallerel administrators', 'Installer', CURRENT_TIMESTAMP);

INSERT OR IGNORE INTO User (UserId, Domain, Name, DomainUserName, CreatedBy, Created) VALUES
    (1, 'GALLEREL', 'Administrator', 'GALLEREL\Administrator', 'Installer', CURRENT_TIMESTAMP);

INSERT OR IGNORE INTO UserInRole (UserId, RoleId) VALUES (1, 0);
