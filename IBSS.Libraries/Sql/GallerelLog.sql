-- Schema of a log database (one SQLite file per LogDatabase row of the configuration database,
-- named by its Database). The Logging Service writes the events; the Web API reads them.

-- An event is keyed by a GUID; its message (body and context) by the event's MessageGuid.
CREATE TABLE IF NOT EXISTS Event (
    EventId UNIQUEIDENTIFIER PRIMARY KEY,
    LogDateTime DATETIME NOT NULL,
    LogAgentValueId INTEGER,
    EndPointId INTEGER,
    EndPointName TEXT,
    EndPointUri TEXT,
    EndPointTypeId INTEGER NOT NULL DEFAULT 0,
    EndPointDirection INTEGER NOT NULL DEFAULT -1,
    EventDirection INTEGER,
    MessageTypeId INTEGER,
    OriginalMessageTypeName TEXT,
    MessageGuid UNIQUEIDENTIFIER,
    LogStatus INTEGER NOT NULL DEFAULT 0,
    LogText TEXT,
    ApplicationInterchangeId TEXT,
    LocalInterchangeId UNIQUEIDENTIFIER,
    ServiceInstanceActivityId UNIQUEIDENTIFIER,
    EventNumber INTEGER,
    SequenceNo INTEGER,
    ProcessingMachineName TEXT,
    ProcessName TEXT,
    ProcessingModuleName TEXT,
    ProcessingModuleType TEXT,
    ProcessingTime INTEGER,
    Size INTEGER NOT NULL DEFAULT 0,
    ProcessingState INTEGER NOT NULL DEFAULT 0,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0
);
CREATE INDEX IF NOT EXISTS Event_LogDateTime ON Event (LogDateTime);

CREATE TABLE IF NOT EXISTS MessageBody (
    MessageGuid UNIQUEIDENTIFIER NOT NULL,
    ContentType TEXT,
    Body BLOB
);

CREATE TABLE IF NOT EXISTS ContextValue (
    MessageGuid UNIQUEIDENTIFIER NOT NULL,
    ContextKey TEXT NOT NULL,
    Value TEXT
);

-- The values the Logging Service extracts from an event's message for its search fields.
CREATE TABLE IF NOT EXISTS SearchFieldValue (
    EventId UNIQUEIDENTIFIER NOT NULL REFERENCES Event (EventId),
    SearchFieldId INTEGER NOT NULL,
    Value TEXT
);
CREATE INDEX IF NOT EXISTS SearchFieldValue_EventId ON SearchFieldValue (EventId);

CREATE TABLE IF NOT EXISTS Comment (
    CommentId INTEGER PRIMARY KEY AUTOINCREMENT,
    EventId UNIQUEIDENTIFIER NOT NULL REFERENCES Event (EventId),
    Text TEXT,
    CorrelationId UNIQUEIDENTIFIER,
    CreatedBy TEXT, Created DATETIME
);

CREATE TABLE IF NOT EXISTS DistributedNotification (
    DistributedNotificationId INTEGER PRIMARY KEY AUTOINCREMENT,
    AlarmId INTEGER,
    MonitorViewId INTEGER,
    NotificationType INTEGER NOT NULL DEFAULT 0,
    StatusCode INTEGER NOT NULL DEFAULT 0,
    LogText TEXT,
    LogDateTime DATETIME NOT NULL
);
CREATE INDEX IF NOT EXISTS DistributedNotification_LogDateTime ON DistributedNotification (LogDateTime);
