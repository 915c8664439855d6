-- The card database's tables for SQLite, as CardDatabase reads and writes them through the
-- OLE DB stand-in. Make a database with: sqlite3 cards.db < src/schema.sql
-- Autonumbers never hand out a number twice, so a new card cannot pick up the rows of a deleted one.

CREATE TABLE CardTable (
    RecNo INTEGER PRIMARY KEY AUTOINCREMENT,
    CName TEXT, CNameR TEXT, Prefix TEXT, Assign TEXT, Title TEXT, Creator TEXT,
    RCG_DATA TEXT, IMAGE1_DATA TEXT, IMAGE2_DATA TEXT,
    FName TEXT, LName TEXT, FNameR TEXT, LNameR TEXT,
    CreateDate DATETIME, OfficialDate DATETIME,
    GroupNo INTEGER, Rank INTEGER, IMAGE1_DEG INTEGER, IMAGE2_DEG INTEGER,
    SendCheck1 INTEGER, SendCheck2 INTEGER, SendCheck3 INTEGER, RecLanguage INTEGER,
    NameOrder INTEGER, FrontRecNo INTEGER, ImageType INTEGER, RecSide INTEGER,
    [Check] BIT, Trash BIT,
    Mark1 BIT, Mark2 BIT, Mark3 BIT, Mark4 BIT, Mark5 BIT, Mark6 BIT, Mark7 BIT, Mark8 BIT,
    DeleteSyncReserve BIT, ImageCompress BIT, SyncModified BIT
);

CREATE TABLE AddressTable (
    RecNo INTEGER, PageNo INTEGER, AddressOrder INTEGER,
    Place TEXT, Zip TEXT, Country TEXT,
    Address_1 TEXT, Address_2 TEXT, Address_3 TEXT, Address_4 TEXT,
    Tel1 TEXT, Tel2 TEXT, Tel3 TEXT, Tel4 TEXT,
    Fax TEXT, Email TEXT, Url TEXT, Skype TEXT
);

CREATE TABLE VisitTable (
    RecNo INTEGER,
    Date TEXT, Place TEXT, Subject TEXT, Remark TEXT, Memo TEXT
);

CREATE TABLE CardSyncTable (
    RecNo INTEGER,
    ContactsID TEXT, Etag TEXT,
    IMAGE1_AlbamID TEXT, IMAGE2_AlbamID TEXT, IMAGE1_ImageID TEXT, IMAGE2_ImageID TEXT,
    LastModified DATETIME,
    ModifiedFlag BIT, IMAGE1_ModifiedFlag BIT, IMAGE2_ModifiedFlag BIT
);

CREATE TABLE GroupTable (
    GroupNo INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT
);

CREATE TABLE SynchronizeInfoTable (
    SynchronizeServer TEXT, SynchronizeAccount TEXT, SynchronizeRefreshToken TEXT,
    SynchronizeConflictMode INTEGER
);

INSERT INTO SynchronizeInfoTable (SynchronizeServer, SynchronizeConflictMode) VALUES ('wifi', 0);
INSERT INTO SynchronizeInfoTable (SynchronizeServer, SynchronizeConflictMode) VALUES ('google', 0);
