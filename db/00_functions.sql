-- PostgreSQL functions of the SQL Server names that the code's SQL uses.
CREATE OR REPLACE FUNCTION isnull(anycompatible, anycompatible) RETURNS anycompatible
    AS 'SELECT COALESCE($1, $2)' LANGUAGE sql IMMUTABLE;

CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp
    AS 'SELECT LOCALTIMESTAMP' LANGUAGE sql STABLE;

CREATE OR REPLACE FUNCTION len(text) RETURNS integer
    AS 'SELECT length(rtrim($1))' LANGUAGE sql IMMUTABLE;

CREATE OR REPLACE FUNCTION charindex(text, text) RETURNS integer
    AS 'SELECT strpos($2, $1)' LANGUAGE sql IMMUTABLE;

CREATE OR REPLACE FUNCTION newid() RETURNS varchar
    AS 'SELECT gen_random_uuid()::varchar' LANGUAGE sql VOLATILE;

CREATE OR REPLACE FUNCTION year(timestamp) RETURNS integer
    AS 'SELECT extract(year FROM $1)::integer' LANGUAGE sql IMMUTABLE;

CREATE OR REPLACE FUNCTION month(timestamp) RETURNS integer
    AS 'SELECT extract(month FROM $1)::integer' LANGUAGE sql IMMUTABLE;

CREATE OR REPLACE FUNCTION replicate(anyelement, integer) RETURNS text
    AS 'SELECT repeat($1::text, $2)' LANGUAGE sql IMMUTABLE;

-- TABLE(fn_StrSplit(@ids, ',', kind)): the stand-in DBUtils drops the TABLE( ) and binds @ids as an array.
CREATE OR REPLACE FUNCTION fn_strsplit(anyarray, text, integer) RETURNS TABLE(fid anyelement)
    AS 'SELECT unnest($1)' LANGUAGE sql IMMUTABLE;

-- DATEDIFF(part, a, b) as the number of part boundaries crossed from a to b (the DBUtils rewrite quotes the part).
CREATE OR REPLACE FUNCTION datediff(text, timestamp, timestamp) RETURNS bigint AS $$
    SELECT (EXTRACT(EPOCH FROM date_trunc(u, $3) - date_trunc(u, $2)) / CASE u WHEN 'second' THEN 1 WHEN 'minute' THEN 60 WHEN 'hour' THEN 3600 ELSE 86400 END)::bigint
    FROM (SELECT CASE lower($1) WHEN 's' THEN 'second' WHEN 'ss' THEN 'second' WHEN 'second' THEN 'second' WHEN 'n' THEN 'minute' WHEN 'mi' THEN 'minute'
        WHEN 'minute' THEN 'minute' WHEN 'hh' THEN 'hour' WHEN 'hour' THEN 'hour' WHEN 'd' THEN 'day' WHEN 'dd' THEN 'day' WHEN 'day' THEN 'day' END AS u) p
$$ LANGUAGE sql STABLE;

-- FISSUCCESS != 1 on a char(1) flag: SQL Server converts implicitly; compare as text here.
CREATE OR REPLACE FUNCTION char_ne_int(bpchar, integer) RETURNS boolean
    AS 'SELECT $1::text <> $2::text' LANGUAGE sql IMMUTABLE;
DO $$ BEGIN
    CREATE OPERATOR <> (LEFTARG = bpchar, RIGHTARG = integer, FUNCTION = char_ne_int);
EXCEPTION WHEN duplicate_function THEN NULL; END $$;
