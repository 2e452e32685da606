-- Schema of a log database (one SQLite file per LogDatabase row of the configuration database,
-- named by its Database). The Logging Service writes the events; the Web API reads them.

CREATE TABLE IF NOT EXISTS Event (
    EventId INTEGER PRIMARY KEY AUTOINCREMENT,
    LogDateTime DATETIME NOT NULL,
    LogAgentId INTEGER,
    EndPointId INTEGER,
    MessageTypeId INTEGER,
    LogStatus INTEGER,
    LogText TEXT,
    ApplicationInterchangeId TEXT,
    LocalInterchangeId TEXT,
    IsDeleted BOOLEAN NOT NULL DEFAULT 0
);
CREATE INDEX IF NOT EXISTS Event_LogDateTime ON Event (LogDateTime);

CREATE TABLE IF NOT EXISTS MessageBody (
    EventId INTEGER NOT NULL REFERENCES Event (EventId),
    ContentType TEXT,
    Body BLOB
);

CREATE TABLE IF NOT EXISTS ContextValue (
    EventId INTEGER NOT NULL REFERENCES Event (EventId),
    ContextKey TEXT NOT NULL,
    Value TEXT
);

CREATE TABLE IF NOT EXISTS Comment (
    CommentId INTEGER PRIMARY KEY AUTOINCREMENT,
    EventId INTEGER NOT NULL REFERENCES Event (EventId),
    Text TEXT,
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
