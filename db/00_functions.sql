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
