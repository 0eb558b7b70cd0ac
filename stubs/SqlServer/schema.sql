-- Stand-in for SQL Server: the tables and columns of Preactor's database that SqlOp's statements name,
-- in the PostgreSQL database "interface" (unquoted names: PostgreSQL folds case).
CREATE SCHEMA IF NOT EXISTS userdata;
CREATE SCHEMA IF NOT EXISTS systemdata;
CREATE SCHEMA IF NOT EXISTS dbo;

CREATE TABLE IF NOT EXISTS userdata.orderprifactor (orderprifactorid int PRIMARY KEY, relatedfieldname text, sorting int);
CREATE TABLE IF NOT EXISTS userdata.planningconfigorderprisetting (__seq__planningconfigorderprisetting int, orderprisetting int);
CREATE TABLE IF NOT EXISTS userdata.department (belongsfactory text, deptlinecode text);
CREATE TABLE IF NOT EXISTS systemdata.tabledefinition (tabledefinitionid int PRIMARY KEY, nativename text);
CREATE TABLE IF NOT EXISTS systemdata.fielddefinition (tabledefinitionid int, nativename text, fieldtype int);
CREATE TABLE IF NOT EXISTS dbo.taps_orderserialnumber (plantno text, linecode text, generatedate text, serialnumber int);
