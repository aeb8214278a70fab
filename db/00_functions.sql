-- PostgreSQL functions of the SQL Server names that the code's SQL uses.
-- ISNULL(a, b) takes a's type, b converted to it, as SQL Server does: ISNULL(varchar_col, 0) is the text '0', ISNULL(int_col, 0) a number.
DROP FUNCTION IF EXISTS isnull(anycompatible, anycompatible);
CREATE OR REPLACE FUNCTION isnull(anyelement, anycompatible) RETURNS anyelement AS $$
BEGIN
    IF $1 IS NULL THEN $0 := $2; ELSE $0 := $1; END IF;
    RETURN $0;
END $$ LANGUAGE plpgsql IMMUTABLE;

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

-- Oracle's TO_CHAR of one value, in branches the code shares with Oracle: the value as text.
CREATE OR REPLACE FUNCTION to_char(anyelement) RETURNS text
    AS 'SELECT $1::text' LANGUAGE sql IMMUTABLE;

-- TABLE(fn_StrSplit(@ids, ',', kind)): the stand-in DBUtils drops the TABLE( ) and binds @ids as an array.
CREATE OR REPLACE FUNCTION fn_strsplit(anyarray, text, integer) RETURNS TABLE(fid anyelement)
    AS 'SELECT unnest($1)' LANGUAGE sql IMMUTABLE;

-- The two-argument DATEDIFF(a, b) of the code's SQL: the seconds from a to b, which the callers divide by 60 to minutes and hours.
CREATE OR REPLACE FUNCTION datediff(timestamp, timestamp) RETURNS bigint
    AS 'SELECT EXTRACT(EPOCH FROM $2 - $1)::bigint' LANGUAGE sql IMMUTABLE;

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

-- The SQL Server and Oracle names of the other forms the code's SQL uses.
CREATE OR REPLACE FUNCTION ucase(text) RETURNS text
    AS 'SELECT upper($1)' LANGUAGE sql IMMUTABLE;

CREATE OR REPLACE FUNCTION nvl(anycompatible, anycompatible) RETURNS anycompatible
    AS 'SELECT COALESCE($1, $2)' LANGUAGE sql IMMUTABLE;

-- GETDATE() - 1, SYSDATE - 1: a number of days.
CREATE OR REPLACE FUNCTION timestamp_minus_days(timestamp, integer) RETURNS timestamp
    AS 'SELECT $1 - make_interval(days => $2)' LANGUAGE sql IMMUTABLE;
DO $$ BEGIN
    CREATE OPERATOR - (LEFTARG = timestamp, RIGHTARG = integer, FUNCTION = timestamp_minus_days);
EXCEPTION WHEN duplicate_function THEN NULL; END $$;

-- A varchar id compared with a number column: SQL Server converts the text to the number.
CREATE OR REPLACE FUNCTION text_eq_bigint(text, bigint) RETURNS boolean
    AS 'SELECT $1::bigint = $2' LANGUAGE sql IMMUTABLE;
CREATE OR REPLACE FUNCTION bigint_eq_text(bigint, text) RETURNS boolean
    AS 'SELECT $1 = $2::bigint' LANGUAGE sql IMMUTABLE;
DO $$ BEGIN
    CREATE OPERATOR = (LEFTARG = text, RIGHTARG = bigint, FUNCTION = text_eq_bigint, COMMUTATOR = =);
EXCEPTION WHEN duplicate_function THEN NULL; END $$;
DO $$ BEGIN
    CREATE OPERATOR = (LEFTARG = bigint, RIGHTARG = text, FUNCTION = bigint_eq_text, COMMUTATOR = =);
EXCEPTION WHEN duplicate_function THEN NULL; END $$;

-- The platform's catalogue (KSQL_USERTABLES, KSQL_USERCOLUMNS, KSQL_INDEXES) and the Oracle one (USER_TABLES, USER_VIEWS, USER_CONSTRAINTS, USER_CONS_COLUMNS) that
-- the code reads: names in upper case as the code writes them, compared regardless of case (citext) as SQL Server compares them.
CREATE EXTENSION IF NOT EXISTS citext;
CREATE OR REPLACE VIEW KSQL_USERTABLES AS
    SELECT upper(table_name)::citext AS KSQL_TABNAME FROM information_schema.tables WHERE table_schema = current_schema() AND table_type = 'BASE TABLE';
CREATE OR REPLACE VIEW KSQL_USERCOLUMNS AS
    SELECT upper(table_name)::citext AS KSQL_COL_TABNAME, upper(column_name)::citext AS KSQL_COL_NAME, upper(table_name)::citext AS TABLE_NAME,
        upper(column_name)::citext AS COLUMN_NAME, upper(data_type)::citext AS DATA_TYPE, COALESCE(character_maximum_length, numeric_precision) AS DATA_LENGTH
    FROM information_schema.columns WHERE table_schema = current_schema();
CREATE OR REPLACE VIEW KSQL_INDEXES AS
    SELECT upper(indexname)::citext AS KSQL_INDNAME, upper(tablename)::citext AS KSQL_IND_TABNAME FROM pg_indexes WHERE schemaname = current_schema();
CREATE OR REPLACE VIEW USER_TABLES AS SELECT KSQL_TABNAME AS TABLE_NAME FROM KSQL_USERTABLES;
CREATE OR REPLACE VIEW TABS AS SELECT TABLE_NAME FROM USER_TABLES;
CREATE OR REPLACE VIEW USER_VIEWS AS
    SELECT upper(table_name)::citext AS VIEW_NAME FROM information_schema.views WHERE table_schema = current_schema();
CREATE OR REPLACE VIEW USER_CONSTRAINTS AS
    SELECT upper(constraint_name)::citext AS CONSTRAINT_NAME, upper(table_name)::citext AS TABLE_NAME,
        CASE constraint_type WHEN 'PRIMARY KEY' THEN 'P' WHEN 'FOREIGN KEY' THEN 'R' WHEN 'UNIQUE' THEN 'U' ELSE 'C' END AS CONSTRAINT_TYPE
    FROM information_schema.table_constraints WHERE table_schema = current_schema();
CREATE OR REPLACE VIEW USER_CONS_COLUMNS AS
    SELECT upper(constraint_name)::citext AS CONSTRAINT_NAME, upper(table_name)::citext AS TABLE_NAME, upper(column_name)::citext AS COLUMN_NAME, ordinal_position AS POSITION
    FROM information_schema.key_column_usage WHERE table_schema = current_schema();
-- DATA_LENGTH is never empty, as Oracle's is not: a text's length (an unbounded text's most bytes), a number's precision, else the type's stored size (a timestamp's 8).
DROP VIEW IF EXISTS USER_TAB_COLUMNS;
CREATE OR REPLACE VIEW USER_TAB_COLUMNS AS
    SELECT upper(table_name)::citext AS TABLE_NAME, upper(column_name)::citext AS COLUMN_NAME, upper(data_type) AS DATA_TYPE,
        COALESCE(character_maximum_length, numeric_precision, character_octet_length, (SELECT typlen FROM pg_type WHERE typname = udt_name AND typlen > 0), 0) AS DATA_LENGTH, numeric_precision AS DATA_PRECISION, numeric_scale AS DATA_SCALE,
        CASE is_nullable WHEN 'YES' THEN 'Y' ELSE 'N' END AS NULLABLE, column_default AS DATA_DEFAULT
    FROM information_schema.columns WHERE table_schema = current_schema();
CREATE OR REPLACE VIEW USER_INDEXES AS
    SELECT upper(t.relname)::citext AS TABLE_NAME, upper(i.relname)::citext AS INDEX_NAME, CASE WHEN x.indisunique THEN 'UNIQUE' ELSE 'NONUNIQUE' END AS UNIQUENESS
    FROM pg_index x JOIN pg_class i ON i.oid = x.indexrelid JOIN pg_class t ON t.oid = x.indrelid WHERE t.relnamespace = current_schema()::regnamespace;
CREATE OR REPLACE VIEW USER_IND_COLUMNS AS
    SELECT upper(i.relname)::citext AS INDEX_NAME, upper(t.relname)::citext AS TABLE_NAME, upper(a.attname)::citext AS COLUMN_NAME
    FROM pg_index x JOIN pg_class i ON i.oid = x.indexrelid JOIN pg_class t ON t.oid = x.indrelid
    JOIN pg_attribute a ON a.attrelid = t.oid AND a.attnum = ANY (x.indkey) WHERE t.relnamespace = current_schema()::regnamespace;
CREATE OR REPLACE VIEW ALL_TRIGGERS AS
    SELECT DISTINCT upper(event_object_table)::citext AS TABLE_NAME, upper(trigger_name)::citext AS TRIGGER_NAME FROM information_schema.triggers;

-- PostgreSQL keeps no creation time of a table or view: CREATED is empty.
CREATE OR REPLACE VIEW USER_OBJECTS AS
    SELECT TABLE_NAME AS OBJECT_NAME, 'TABLE'::text AS OBJECT_TYPE, NULL::timestamp AS CREATED FROM USER_TABLES
    UNION ALL SELECT VIEW_NAME, 'VIEW', NULL FROM USER_VIEWS;

CREATE OR REPLACE FUNCTION regexp_like(text, text) RETURNS boolean
    AS 'SELECT $1 ~ $2' LANGUAGE sql IMMUTABLE;

-- EXEC P_ALTERPK 'name', 'table', 'columns', 'clustered': the table's primary key, made anew.
CREATE OR REPLACE PROCEDURE p_alterpk(text, text, text, text) AS $$
DECLARE old text;
BEGIN
    SELECT conname INTO old FROM pg_constraint WHERE conrelid = lower($2)::regclass AND contype = 'p';
    IF old IS NOT NULL THEN
        EXECUTE format('ALTER TABLE %s DROP CONSTRAINT %I', $2, old);
    END IF;
    EXECUTE format('ALTER TABLE %s ADD CONSTRAINT %s PRIMARY KEY (%s)', $2, $1, $3);
END $$ LANGUAGE plpgsql;

-- INFORMATION_SCHEMA.TABLES as SQL Server shows it, read by DBUtils in its place: a table name compared with a varchar column compares regardless
-- of case, so the upper-case names the code registers for the tables it creates match PostgreSQL's folded names.
CREATE OR REPLACE FUNCTION varchar_eq_citext(varchar, citext) RETURNS boolean
    AS 'SELECT lower($1) = lower($2::text)' LANGUAGE sql IMMUTABLE;
CREATE OR REPLACE FUNCTION citext_eq_varchar(citext, varchar) RETURNS boolean
    AS 'SELECT lower($1::text) = lower($2)' LANGUAGE sql IMMUTABLE;
DO $$ BEGIN
    CREATE OPERATOR = (LEFTARG = varchar, RIGHTARG = citext, FUNCTION = varchar_eq_citext, COMMUTATOR = =);
EXCEPTION WHEN duplicate_function THEN NULL; END $$;
DO $$ BEGIN
    CREATE OPERATOR = (LEFTARG = citext, RIGHTARG = varchar, FUNCTION = citext_eq_varchar, COMMUTATOR = =);
EXCEPTION WHEN duplicate_function THEN NULL; END $$;
CREATE OR REPLACE VIEW KSQL_INFORMATION_TABLES AS
    SELECT table_catalog, table_schema, table_name::citext AS table_name, table_type FROM information_schema.tables;

-- Oracle's EXISTSNODE(xml, xpath), which the code's Oracle branch asks of the kernel XML: 1 when the path finds a node.
CREATE OR REPLACE FUNCTION EXISTSNODE(doc text, path text) RETURNS int
    AS 'SELECT CASE WHEN coalesce($1, '''') <> '''' AND xpath_exists($2, $1::xml) THEN 1 ELSE 0 END' LANGUAGE sql IMMUTABLE;
