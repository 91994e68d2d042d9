-- Stand-in for the Welririx 8 framework's database (the host's), which is not part of this
-- project: the access control tables that the stand-in and AccessControlIndexBuilder read.
CREATE SCHEMA core_accesscontrol;

CREATE TABLE core_accesscontrol.users (
    usrkey integer PRIMARY KEY,
    username text NOT NULL UNIQUE
);

-- Keys of 999 and below are top groups.
CREATE TABLE core_accesscontrol.accessgroups (
    groupkey integer PRIMARY KEY,
    groupname text NOT NULL,
    parentkey integer NOT NULL DEFAULT 0
);

CREATE TABLE core_accesscontrol.accessitems (
    accessid integer PRIMARY KEY,
    accessname text NOT NULL,
    groupkey integer NOT NULL REFERENCES core_accesscontrol.accessgroups
);

CREATE TABLE core_accesscontrol.rolerights (
    rolekey integer NOT NULL,
    accessid integer NOT NULL REFERENCES core_accesscontrol.accessitems,
    PRIMARY KEY (rolekey, accessid)
);

CREATE TABLE core_accesscontrol.roleusers (
    rolekey integer NOT NULL,
    usrkey integer NOT NULL REFERENCES core_accesscontrol.users,
    PRIMARY KEY (rolekey, usrkey)
);

-- The one-argument string_agg that AccessControlIndexBuilder's query calls on this provider: it
-- comma-joins the keys, and gives NULL where there are none, as an aggregate over no rows does.
CREATE FUNCTION core_accesscontrol.comma_join(text, integer) RETURNS text
    LANGUAGE sql IMMUTABLE
    AS $$ SELECT CASE WHEN $1 IS NULL THEN $2::text ELSE $1 || ',' || $2 END $$;

CREATE AGGREGATE public.string_agg(integer) (
    SFUNC = core_accesscontrol.comma_join, STYPE = text
);
