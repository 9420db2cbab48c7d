CREATE TABLE IF NOT EXISTS UserByInt (
    UserId INTEGER PRIMARY KEY AUTOINCREMENT,
    FullName TEXT,
    Salary NUMERIC,
    Age INTEGER,
    Birthday DATETIME,
    Photo BLOB,
    AllowEdit INTEGER,
    AllowDelete INTEGER,
    Enabled INTEGER,
    DeleteMark INTEGER,
    Description TEXT,
    CreateDate DATETIME,
    CreateUserId TEXT,
    CreateUserRealname TEXT,
    ModifyDate DATETIME,
    ModifyUserId TEXT,
    ModifyUserRealname TEXT
);

CREATE TABLE IF NOT EXISTS UserByGUID (
    UserId TEXT NOT NULL PRIMARY KEY,
    FullName TEXT,
    Salary NUMERIC,
    Age INTEGER,
    Birthday DATETIME,
    Photo BLOB,
    AllowEdit INTEGER,
    AllowDelete INTEGER,
    Enabled INTEGER,
    DeleteMark INTEGER,
    Description TEXT,
    CreateDate DATETIME,
    CreateUserId TEXT,
    CreateUserRealname TEXT,
    ModifyDate DATETIME,
    ModifyUserId TEXT,
    ModifyUserRealname TEXT
);

CREATE TABLE IF NOT EXISTS BaseTableColumns (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    TableCode TEXT NOT NULL,
    TableName TEXT NOT NULL,
    ColumnCode TEXT NOT NULL,
    ColumnName TEXT
);
