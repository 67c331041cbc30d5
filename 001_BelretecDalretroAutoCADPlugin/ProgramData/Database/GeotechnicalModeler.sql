-- Schema of GeotechnicalModeler.db; tables and columns follow the [Table] classes in 003 src/AGM.
CREATE TABLE Project (Id INTEGER PRIMARY KEY, ProjectId TEXT NOT NULL UNIQUE, ProjectName TEXT, ProjectLocation TEXT, CSCode TEXT);

CREATE TABLE BoreHole (Id INTEGER PRIMARY KEY, ProjectId TEXT NOT NULL, BoringId TEXT NOT NULL, LocationType TEXT,
  XCoord REAL, YCoord REAL, Elevation REAL, TotalDepth REAL, DepthToBedrock REAL, DepthToWater REAL,
  StartDate DATETIME, EndDate DATETIME, Azimuth REAL, Inclination REAL, ElevTopOfRock REAL NOT NULL DEFAULT 0,
  UNIQUE (ProjectId, BoringId));

CREATE TABLE Stratum (Id INTEGER PRIMARY KEY, ProjectId TEXT NOT NULL, BoringId TEXT NOT NULL, TopDepth REAL, BaseDepth REAL,
  LegendCode TEXT, LegendName TEXT, GeologyCode1 TEXT, GeologyName1 TEXT, GeologyCode2 TEXT, GeologyName2 TEXT,
  BGSCode TEXT, BGSName TEXT, Description TEXT, Red INTEGER, Green INTEGER, Blue INTEGER);

CREATE TABLE Sample (Id INTEGER PRIMARY KEY, ProjectId TEXT NOT NULL, BoringId TEXT NOT NULL, SampleType TEXT,
  TopDepth REAL, BottomDepth REAL, BlowCount TEXT);

CREATE TABLE HoleOrientation (Id INTEGER PRIMARY KEY, ProjectId TEXT NOT NULL, BoringId TEXT NOT NULL, Azimuth REAL, Inclination REAL);
