-- Stands in for the store's SQL Server database: only the tables and columns that
-- TenderViewHelper's queries read, and the two T-SQL forms PostgreSQL lacks.
CREATE FUNCTION isnull(anycompatible, anycompatible) RETURNS anycompatible
    LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE($1, $2)';
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);

CREATE TABLE Register (ID int PRIMARY KEY, Number int NOT NULL);
CREATE TABLE Batch (BatchNumber int PRIMARY KEY, RegisterID int NOT NULL,
    OpeningTime timestamp, ClosingTime timestamp);
CREATE TABLE Tender (ID int PRIMARY KEY, Description varchar(25) NOT NULL, DisplayOrder int NOT NULL DEFAULT 0);
CREATE TABLE Cashier (ID int PRIMARY KEY, Number varchar(9) NOT NULL);
CREATE TABLE Customer (ID int PRIMARY KEY, LastName varchar(20), FirstName varchar(20));
CREATE TABLE "transaction" (TransactionNumber int PRIMARY KEY, CashierID int NOT NULL DEFAULT 0,
    CustomerID int NOT NULL DEFAULT 0);
CREATE TABLE "order" (ID int PRIMARY KEY, Type int NOT NULL, CustomerID int NOT NULL DEFAULT 0);
CREATE TABLE OrderHistory (ID int PRIMARY KEY, OrderID int NOT NULL, CashierID int NOT NULL DEFAULT 0);
CREATE TABLE DropPayout (ID int PRIMARY KEY, CashierID int NOT NULL DEFAULT 0);
CREATE TABLE TenderEntry (ID int PRIMARY KEY, BatchNumber int NOT NULL, TenderID int NOT NULL,
    TransactionNumber int NOT NULL DEFAULT 0, Amount numeric(19,4) NOT NULL DEFAULT 0,
    OrderHistoryID int NOT NULL DEFAULT 0, DropPayoutID int NOT NULL DEFAULT 0);
