-- CPV test tables (NortaVex\CPV_Tables.db, built from this file by the build with sqlite3).
-- PVT_Utility and PVT_UserSelect reach them through ODBC (Debian libsqliteodbc, driver "SQLite3").
-- Criterias: one row per ICS; SQL_Criterias lists the test Types that ICS runs.
-- Tests: Test_ID starts with the name of its script library (CPV_Script_<name>.tcl), Action "Deleted" drops
-- a test, Error is the level of a failure, Byte and Bit (1 = lowest bit) locate a bit of the Tag.
CREATE TABLE Criterias (Brand TEXT, Domestic TEXT, Profile TEXT, PIN_Encrypted TEXT, CAM TEXT, Techno TEXT, MAS4C TEXT,
	SQL_Criterias TEXT);
CREATE TABLE Tests (Test_ID TEXT, Type TEXT, Action TEXT, Tag TEXT, Byte REAL, Bit REAL, Error TEXT, Message TEXT,
	Description TEXT, [Tag Name] TEXT, [Name of bit] TEXT);
INSERT INTO Criterias VALUES ('MasterCard', 'NO', 'Credit', 'NO', 'SDA', 'EMV Chip', 'NO', '"ALL","CREDIT","SDA"');
INSERT INTO Criterias VALUES ('Maestro', 'NO', 'Debit', 'YES', 'DDA', 'EMV Chip', 'NO', '"ALL","DDA"');
INSERT INTO Tests VALUES ('MCW_001', 'ALL', 'Active', '5A', NULL, NULL, 'Fail', 'Application PAN missing',
	'The Application PAN must be present', 'Application PAN', NULL);
INSERT INTO Tests VALUES ('MCW_002', 'ALL', 'Active', '5F24', NULL, NULL, 'Fail', 'Expiration Date missing',
	'The Application Expiration Date must be present', 'Application Expiration Date', NULL);
INSERT INTO Tests VALUES ('MCW_003', 'ALL', 'Deleted', '9F07', NULL, NULL, 'Fail', 'Usage Control missing',
	'The Application Usage Control must be present', 'Application Usage Control', NULL);
INSERT INTO Tests VALUES ('MCW_004', 'CREDIT', 'Active', '8E', NULL, NULL, 'Warning', 'CVM List missing',
	'A credit card should hold a CVM List', 'CVM List', NULL);
INSERT INTO Tests VALUES ('MCW_005', 'SDA', 'Active', '82', 1, 7, 'Fail', 'SDA not supported',
	'The Application Interchange Profile must announce SDA', 'Application Interchange Profile', 'SDA supported');
INSERT INTO Tests VALUES ('MCW_006', 'DDA', 'Active', '82', 1, 6, 'Fail', 'DDA not supported',
	'The Application Interchange Profile must announce DDA', 'Application Interchange Profile', 'DDA supported');
