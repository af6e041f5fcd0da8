-- Scenario history (ProfileEventLog) on PostgreSQL, standing in for ProfileLog.mdb: the program's
-- Access connection string and SQL run unchanged through psqlODBC registered under the Access
-- driver's name, as role and database "Admin" (see README and .ci/setup).
-- Unquoted names fold to lower case, so the SQL's ProfileEventLog, DateSave... match.
CREATE TABLE IF NOT EXISTS ProfileEventLog (Scenario text, DateSave timestamp, Event smallint, Info text);
-- The purge compares DateSave with an OLE automation date: days since 30 December 1899.
CREATE OR REPLACE FUNCTION ts_lt_oadate(timestamp, numeric) RETURNS boolean LANGUAGE sql IMMUTABLE
  AS $$ SELECT $1 < timestamp '1899-12-30' + $2 * interval '1 day' $$;
DO $$ BEGIN
  CREATE OPERATOR < (LEFTARG = timestamp, RIGHTARG = numeric, FUNCTION = ts_lt_oadate);
EXCEPTION WHEN duplicate_function THEN NULL;
END $$;
