/*
 * Holds the SQLite DDL that builds an empty database: one CREATE TABLE per table plus CREATE INDEX
 * statements on the beneficiaryid and year columns most queries filter by. Each index names its
 * table, so that table's CREATE TABLE must run first. No FOREIGN KEY clauses are declared; rows
 * link to beneficiaries, accounts and transactions only through plain INTEGER id columns.
 */
namespace sellenor.data
{
    public static class CreateDatabaseSqlConstants
    {
        #region Create Table
        public const string CREATE_TABLE_TRUSTEE = "CREATE TABLE trustees (id INTEGER PRIMARY KEY, personno TEXT, firstname TEXT, lastname TEXT, address TEXT, address2 TEXT, city TEXT, postalcode TEXT, country TEXT, phoneday TEXT, phoneevening TEXT, phonemobile TEXT, email TEXT, extra1 TEXT, extra2 TEXT)";
        public const string CREATE_TABLE_BENIFICARIES = "CREATE TABLE beneficiaries (id INTEGER PRIMARY KEY, personno TEXT, firstname TEXT, lastname TEXT, address TEXT, address2 TEXT, residentialaddress TEXT, city TEXT, postalcode TEXT, country TEXT, phoneday TEXT, phoneevening TEXT, phonemobile TEXT, email TEXT, extra1 TEXT, extra2 TEXT)";
        /// <summary>
        /// A year row defaults to day 1 through day 365 and unlocked (0) when those columns are
        /// omitted.
        /// </summary>
        public const string CREATE_TABLE_YEAR = "CREATE TABLE years (id INTEGER PRIMARY KEY, beneficiaryid INTEGER, year INTEGER,startdayofyear INTEGER DEFAULT '1' NOT NULL,enddayofyear INTEGER DEFAULT '365' NOT NULL,locked INTEGER  DEFAULT '0' NOT NULL, extra1 TEXT)";
        public const string CREATE_INDEX_YEAR = "CREATE INDEX yearindex ON years (beneficiaryid)";
        /// <summary>
        /// type holds an AccountType value and idpreviousyear points to the matching account id of
        /// the year before; balances are INTEGER, so amounts are stored as whole numbers.
        /// </summary>
        public const string CREATE_TABLE_ACCOUNTS = "CREATE TABLE accounts (id INTEGER PRIMARY KEY, beneficiaryid INTEGER, idpreviousyear INTEGER, type INTEGER, year INTEGER,dayofyear INTEGER DEFAULT '1', startingbalance INTEGER DEFAULT '0', endingbalance INTEGER DEFAULT '0', name TEXT, verificationno TEXT,extra1 TEXT, extra2 TEXT, defaultaccount INTEGER DEFAULT '0')";
        public const string CREATE_INDEX_ACCOUNTS = "CREATE INDEX accountindex ON accounts (beneficiaryid, year)";
        /// <summary>
        /// Links one account to one transaction with a signed amount; beneficiaryid and year are
        /// repeated here so the sums query can filter this table directly, without a join.
        /// </summary>
        public const string CREATE_TABLE_ACCOUNTTRANSACTIONS = "CREATE TABLE accounttransactions (id INTEGER PRIMARY KEY, beneficiaryid INTEGER, year INTEGER, accountid INTEGER, transactionid INTEGER, amount INTEGER DEFAULT '0' NOT NULL, inbook INTEGER)";
        public const string CREATE_INDEX_ACCOUNTTRANSACTION = "CREATE INDEX accounttransactionindex ON accounttransactions (beneficiaryid, year, accountid)";
        public const string CREATE_TABLE_TRANSACTIONS = "CREATE TABLE transactions (id INTEGER PRIMARY KEY, beneficiaryid INTEGER, year INTEGER, dayofyear INTEGER, name TEXT, verificationno TEXT, note TEXT, extra1 TEXT)";
        /// <summary>
        /// The date column is TEXT, so any date format is kept as written.
        /// </summary>
        public const string CREATE_TABLE_ANNULANOTE = "CREATE TABLE annualnotes (id INTEGER PRIMARY KEY, beneficiaryid INTEGER, year INTEGER, note TEXT, date TEXT, extra1 TEXT)"; 
        public const string CREATE_INDEX_TRANSACTION = "CREATE INDEX transactionindex ON transactions (beneficiaryid, year)";
        public const string CREATE_INDEX_ANNUALNOTE = "CREATE INDEX annualnoteindex ON annualnotes (beneficiaryid, year)";

        /// <summary>
        /// Filled by ADD_DEFAULT_INCOME_VALUES; expenses below is filled by
        /// ADD_DEFAULT_EXPENSE_VALUES.
        /// </summary>
        public const string CREATE_TABLE_INCOME = "CREATE TABLE incomes (id INTEGER PRIMARY KEY, incomename TEXT, note TEXT, extra1 TEXT)";
        public const string CREATE_TABLE_EXPENSE = "CREATE TABLE expenses (id INTEGER PRIMARY KEY, expensename TEXT, note TEXT, extra1 TEXT)";

        /// <summary>
        /// Filled by ADD_DEFAULT_SETTING_VALUES and ADD_DEFAULT_YEARREPORT_SETTING, which insert
        /// ids 1 and 2.
        /// </summary>
        public const string CREATE_TABLE_SETTINGS = "CREATE TABLE settings (id INTEGER PRIMARY KEY, settingname TEXT, value TEXT, extra1 TEXT)";
        /// <summary>
        /// The only table without an id primary key, so its rows have no declared key and identical
        /// rows may repeat.
        /// </summary>
        public const string CREATE_TABLE_EXTRA = "CREATE  TABLE extra (field1 TEXT, field2 TEXT, field3 INTEGER, field4 INTEGER)";



        /// <summary>
        /// attachmentno is NOT NULL with default 0, so an insert that omits it stores 0 rather than
        /// NULL.
        /// </summary>
        public const string CREATE_TABLE_ATTACHMENTS = "CREATE TABLE attachments (id INTEGER PRIMARY KEY, attachmentno INTEGER NOT NULL  DEFAULT 0, name TEXT, description TEXT, beneficiaryid INTEGER, year INTEGER)";
        public const string CREATE_INDEX_ATTACHMENTS = "CREATE INDEX attachmentindex ON attachments (beneficiaryid, year)";

        /// <summary>
        /// Unlike trustees and beneficiaries, each dependant row carries the beneficiaryid it
        /// belongs to and a relationship text.
        /// </summary>
        public const string CREATE_TABLE_DEPENDANTS = "CREATE TABLE dependants (id INTEGER PRIMARY KEY, personno TEXT, firstname TEXT, lastname TEXT, address TEXT, address2 TEXT, city TEXT, postalcode TEXT, country TEXT, phoneday TEXT, phoneevening TEXT, phonemobile TEXT, email TEXT, beneficiaryid INTEGER, relationship TEXT, extra1 TEXT, extra2 TEXT)";
        #endregion
    }
}
