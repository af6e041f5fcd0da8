-- Tables of the SQL card store (genset Database/StoreType 1), as DBaseInfo.xml's statements use them.
CREATE TABLE IF NOT EXISTS cardgroups (name text);
CREATE TABLE IF NOT EXISTS cards (grp text, cardid text, datestored float8, info1 text, info2 text, info3 text, info4 text, cardfile text);
