-- Stands in for the parts of SQL Server's dialect that the product's SQL uses and that PostgreSQL
-- lacks; loaded into the ldms database by scripts/db.sh before database/schema.sql.
-- (The statement rewrite in SqlDialect.cs does the rest: brackets, NOLOCK, INSERT without INTO, ...)
-- Objects live in schema dbo, the first schema of the search path, as in SQL Server.
SET search_path = dbo, public;

-- GETDATE(): the server's local date and time.
CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp
  LANGUAGE sql STABLE AS 'SELECT localtimestamp';

-- a + b on strings: SQL Server concatenates with "+"; NULL in, NULL out, as there.
CREATE OR REPLACE FUNCTION sqlserver_concat(a text, b text) RETURNS text
  LANGUAGE sql IMMUTABLE AS 'SELECT a || b';
DROP OPERATOR IF EXISTS + (text, text);
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = sqlserver_concat);

-- Strings that compare ignoring case, as with SQL Server's default collation (database/schema.sql
-- declares its string columns citext).
CREATE EXTENSION IF NOT EXISTS citext SCHEMA public;
