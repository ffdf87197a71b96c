/*
 * Describes tables and query results as a name plus an ordered array of typed columns, and hands
 * out one shared description per table through static properties. Most describe a real table from
 * CreateDatabaseSqlConstants, listing the columns without the id primary key and often without the
 * extra columns. A few describe query results instead, such as the account specification list, the
 * account transaction list with account names, and a one-column amount total. INTEGER columns map
 * to DbType.Int64 and TEXT columns to DbType.String.
 */
using System;
using System.Data;

namespace sellenor.Data
{
    /// <summary>
    /// One column: the SQL column name and the DbType a value in it is given.
    /// </summary>
    struct ColumnInfo
    {
        public readonly string name;
        public readonly DbType type;

        public ColumnInfo(string name, DbType type)
        {
            this.name = name;
            this.type = type;
        }
    }


	/// <summary>
	/// A table or result-set name with its column list; being a struct, a copy still shares the
	/// same columns array with the original.
	/// </summary>
	struct TableInfo
	{
		public readonly ColumnInfo[] columns;
		public readonly string name;
		public TableInfo(string name, ColumnInfo[] columns)
		{
			this.name = name;
			this.columns = columns;
		}
	}

    /// <summary>
    /// Static holder of every TableInfo; the private constructor keeps it from being instantiated.
    /// </summary>
    class DataInfo
    {
        /// <summary>
        /// Twelve columns, the accounts table minus id; type holds an AccountType value, which is
        /// why it is Int64.
        /// </summary>
        static readonly TableInfo tableAccounts = new TableInfo("accounts", new ColumnInfo[] { new ColumnInfo("beneficiaryid", DbType.Int64), new ColumnInfo("idpreviousyear", DbType.Int64), new ColumnInfo("type", DbType.Int64), new ColumnInfo("year", DbType.Int64), new ColumnInfo("dayofyear", DbType.Int64), new ColumnInfo("startingbalance", DbType.Int64), new ColumnInfo("endingbalance", DbType.Int64), new ColumnInfo("name", DbType.String), new ColumnInfo("verificationno", DbType.String), new ColumnInfo("extra1", DbType.String), new ColumnInfo("extra2", DbType.String), new ColumnInfo("defaultaccount", DbType.Int64) });
        /// <summary>
        /// Not a created table: these five columns match COLUMNS_ACCOUNTSPECIFICATIONLIST, a join
        /// of transactions and accounttransactions.
        /// </summary>
        static readonly TableInfo tableAccountSpecifications = new TableInfo("accountspecification", new ColumnInfo[] { new ColumnInfo("name", DbType.String), new ColumnInfo("amount", DbType.Int64), new ColumnInfo("dayofyear", DbType.Int64), new ColumnInfo("verificationno", DbType.String), new ColumnInfo("note", DbType.String) });
        /// <summary>
        /// Omits id and extra1 of the transactions table.
        /// </summary>
        static readonly TableInfo tableTransactions = new TableInfo("transactions", new ColumnInfo[] { new ColumnInfo("beneficiaryid", DbType.Int64), new ColumnInfo("year", DbType.Int64), new ColumnInfo("dayofyear", DbType.Int64), new ColumnInfo("name", DbType.String), new ColumnInfo("verificationno", DbType.String), new ColumnInfo("note", DbType.String) });
        static readonly TableInfo tableAccountTransactions = new TableInfo("accounttransactions", new ColumnInfo[] { new ColumnInfo("beneficiaryid", DbType.Int64), new ColumnInfo("year", DbType.Int64), new ColumnInfo("accountid", DbType.Int64), new ColumnInfo("transactionid", DbType.Int64), new ColumnInfo("amount", DbType.Int64), new ColumnInfo("inbook", DbType.Int64) });
        /// <summary>
        /// Same name and columns as tableAccountTransactions plus accountname, the alias produced
        /// by COLUMNS_ACCOUNTTRANSACTIONSANDTRANSACTIONS_LIST2.
        /// </summary>
        static readonly TableInfo tableAccountTransactionsAndAccountName = new TableInfo("accounttransactions", new ColumnInfo[] { new ColumnInfo("beneficiaryid", DbType.Int64), new ColumnInfo("year", DbType.Int64), new ColumnInfo("accountid", DbType.Int64), new ColumnInfo("transactionid", DbType.Int64), new ColumnInfo("amount", DbType.Int64), new ColumnInfo("inbook", DbType.Int64), new ColumnInfo("accountname", DbType.String) });
        /// <summary>
        /// Lists only beneficiaryid, year and note; the date and extra1 columns of annualnotes are
        /// absent.
        /// </summary>
        static readonly TableInfo tableAnnualNotes = new TableInfo("annualnotes", new ColumnInfo[] { new ColumnInfo("beneficiaryid", DbType.Int64), new ColumnInfo("year", DbType.Int64), new ColumnInfo("note", DbType.String) });
        /// <summary>
        /// Includes residentialaddress, which trustees lack, and leaves out extra1 and extra2.
        /// </summary>
        static readonly TableInfo tableBeneficiaries = new TableInfo("beneficiaries", new ColumnInfo[] { new ColumnInfo("personno", DbType.String), new ColumnInfo("firstname", DbType.String), new ColumnInfo("lastname", DbType.String), new ColumnInfo("address", DbType.String), new ColumnInfo("address2", DbType.String), new ColumnInfo("residentialaddress", DbType.String), new ColumnInfo("city", DbType.String), new ColumnInfo("postalcode", DbType.String), new ColumnInfo("country", DbType.String), new ColumnInfo("phoneday", DbType.String), new ColumnInfo("phoneevening", DbType.String), new ColumnInfo("phonemobile", DbType.String), new ColumnInfo("email", DbType.String) });
        static readonly TableInfo tableTrustees = new TableInfo("trustees", new ColumnInfo[] { new ColumnInfo("personno", DbType.String), new ColumnInfo("firstname", DbType.String), new ColumnInfo("lastname", DbType.String), new ColumnInfo("address", DbType.String), new ColumnInfo("address2", DbType.String), new ColumnInfo("city", DbType.String), new ColumnInfo("postalcode", DbType.String), new ColumnInfo("country", DbType.String), new ColumnInfo("phoneday", DbType.String), new ColumnInfo("phoneevening", DbType.String), new ColumnInfo("phonemobile", DbType.String), new ColumnInfo("email", DbType.String) });
        /// <summary>
        /// Omits extra1; start and end day columns fall back to the table defaults 1 and 365 when
        /// not written.
        /// </summary>
        static readonly TableInfo tableYears = new TableInfo("years", new ColumnInfo[] { new ColumnInfo("beneficiaryid", DbType.Int64), new ColumnInfo("year", DbType.Int64), new ColumnInfo("startdayofyear", DbType.Int64), new ColumnInfo("enddayofyear", DbType.Int64), new ColumnInfo("locked", DbType.Int64) });

        /// <summary>
        /// Expenses and incomes share the same three-column shape, differing only in the name
        /// column.
        /// </summary>
        static readonly TableInfo tableExpenses = new TableInfo("expenses", new ColumnInfo[] { new ColumnInfo("expensename", DbType.String), new ColumnInfo("note", DbType.String), new ColumnInfo("extra1", DbType.String) });
        static readonly TableInfo tableIncomes = new TableInfo("incomes", new ColumnInfo[] { new ColumnInfo("incomename", DbType.String), new ColumnInfo("note", DbType.String), new ColumnInfo("extra1", DbType.String) });

        /// <summary>
        /// An empty column array under the name None.
        /// </summary>
        static readonly TableInfo tableNone = new TableInfo("None", new ColumnInfo[] { });
        /// <summary>
        /// The upper-case name still refers to the settings table, since SQLite compares table
        /// names without regard to case; id is left out, so the fixed ids 1 and 2 come only from
        /// the default inserts.
        /// </summary>
        static readonly TableInfo tableSettings = new TableInfo("SETTINGS", new ColumnInfo[] { new ColumnInfo("settingname", DbType.String), new ColumnInfo("value", DbType.String) });
        /// <summary>
        /// A one-column result, the amount, under the name amounttotal, which no CREATE TABLE
        /// defines.
        /// </summary>
        static readonly TableInfo tableTransactionByNameTotalAmount = new TableInfo("amounttotal", new ColumnInfo[] { new ColumnInfo("amount", DbType.Int64) });


        /// <summary>
        /// Five columns of attachments without id; attachmentno is Int64 to match its INTEGER
        /// column.
        /// </summary>
        static readonly TableInfo tableAttachments = new TableInfo("attachments", new ColumnInfo[] { new ColumnInfo("attachmentno", DbType.Int64), new ColumnInfo("name", DbType.String), new ColumnInfo("description", DbType.String), new ColumnInfo("beneficiaryid", DbType.Int64), new ColumnInfo("year", DbType.Int64) });
        /// <summary>
        /// Like trustees plus beneficiaryid and relationship, the columns that tie a dependant to a
        /// beneficiary.
        /// </summary>
        static readonly TableInfo tableDependants = new TableInfo("dependants", new ColumnInfo[] { new ColumnInfo("personno", DbType.String), new ColumnInfo("firstname", DbType.String), new ColumnInfo("lastname", DbType.String), new ColumnInfo("address", DbType.String), new ColumnInfo("address2", DbType.String), new ColumnInfo("city", DbType.String), new ColumnInfo("postalcode", DbType.String), new ColumnInfo("country", DbType.String), new ColumnInfo("phoneday", DbType.String), new ColumnInfo("phoneevening", DbType.String), new ColumnInfo("phonemobile", DbType.String), new ColumnInfo("email", DbType.String), new ColumnInfo("beneficiaryid", DbType.Int64), new ColumnInfo("relationship", DbType.String) });

        private DataInfo() { }

        /// <summary>
        /// Each property returns the same static TableInfo every time; the struct is copied but its
        /// columns array is not, so writing into that array changes what every later caller sees.
        /// </summary>
        public static TableInfo TABLE_NONE { get { return DataInfo.tableNone; }}
        public static TableInfo TABLE_TRUSTEES { get {return DataInfo.tableTrustees;}}
        public static TableInfo TABLE_BENEFICIARIES { get { return DataInfo.tableBeneficiaries; } }
        public static TableInfo TABLE_YEARS { get { return DataInfo.tableYears; } }
        public static TableInfo TABLE_ACCOUNTS { get { return DataInfo.tableAccounts; } }
        public static TableInfo TABLE_ACCOUNTTRANSACTIONS { get { return DataInfo.tableAccountTransactions; }}
        public static TableInfo TABLE_TRANSACTIONS { get { return DataInfo.tableTransactions; }}
        public static TableInfo TABLE_ANNUALNOTES { get { return DataInfo.tableAnnualNotes; }}
        public static TableInfo TABLE_ACCOUNTTRANSACTIONS_AND_ACCOUNTNAMES { get { return DataInfo.tableAccountTransactionsAndAccountName; } }
        public static TableInfo TABLE_ACCOUNTSPECIFICATION { get { return DataInfo.tableAccountSpecifications; }}
        public static TableInfo TABLE_TRANSACTION_BYNAME_TOTAL_AMOUNT { get { return DataInfo.tableTransactionByNameTotalAmount; }}

        public static TableInfo TABLE_INCOMES { get { return DataInfo.tableIncomes; } }
        public static TableInfo TABLE_EXPENSES { get { return DataInfo.tableExpenses; } }

        public static TableInfo TABLE_SETTINGS { get { return DataInfo.tableSettings; } }

        public static TableInfo TABLE_ATTACHMENT { get { return DataInfo.tableAttachments; } }

        public static TableInfo TABLE_DEPENDANTS { get { return DataInfo.tableDependants; } }



    }
}
