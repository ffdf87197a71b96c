/*
 * Holds column lists and computed expressions for SELECT statements over the tables built from
 * CreateDatabaseSqlConstants. Several lists assume the query gives its tables the aliases _t
 * (transactions), _at (accounttransactions), _a (accounts) or _acc, and the output aliases line up
 * with column names in DataInfo.
 */
namespace sellenor.Data
{
    /// <summary>
    /// Declared abstract with only constants, so its members are reached as CommonSqlConstants.NAME
    /// and it is never instantiated.
    /// </summary>
    public abstract class CommonSqlConstants
    {
        public const string COLUMNS_ALL = "*";
        public const string COLUMNS_ID = "id";
        public const string COLUMNS_TRANSACTIONS = ("id,beneficiaryid, year, dayofyear,name, verificationno,note");
        public const string COLUMNS_YEAR = ("id,beneficiaryid, year, startdayofyear, enddayofyear, locked");
        public const string COLUMNS_BENEFICIARIES_LIST = ("id, lastname, firstname");
        public const string COLUMNS_DEPENDANTS_LIST = ("id, lastname, firstname,relationship");


        public const string COLUMNS_ACCOUNTSPECIFICATIONLIST = (" transactions.name, accounttransactions.amount, transactions.dayofyear, transactions.verificationno, transactions.note");

        public const string COLUMNS_ACCOUNTTRANSACTIONSANDTRANSACTIONS_LIST = ("_t.id AS id, _t.dayofyear AS dayofyear, _t.name AS name,_t.note AS note, _t.verificationno AS verificationno, _at.amount AS amount, _at.inbook AS inbook, _at.accountid AS accountid");
        /// <summary>
        /// Meant for a GROUP BY query: amounts of the group are added with total() and the smallest
        /// verification number is kept.
        /// </summary>
        public const string COLUMNS_ACCOUNTTRANSACTIONSANDTRANSACTIONS_LIST_GROUPEDBYNAME = ("_t.id AS id, _t.dayofyear AS dayofyear, _t.name AS name,_t.note AS note, MIN(_t.verificationno) AS verificationno, total(_at.amount) AS amount, _at.inbook AS inbook, _at.accountid AS accountid");
				/// <summary>
				/// Same as the list above plus _acc.name as accountname, the extra column
				/// DataInfo.TABLE_ACCOUNTTRANSACTIONS_AND_ACCOUNTNAMES describes.
				/// </summary>
				public const string COLUMNS_ACCOUNTTRANSACTIONSANDTRANSACTIONS_LIST2 = ("_t.id AS id, _t.dayofyear AS dayofyear, _t.name AS name,_t.note AS note, _t.verificationno AS verificationno, _at.amount AS amount, _at.inbook AS inbook, _at.accountid AS accountid, _acc.name AS accountname");

				
				/// <summary>
				/// A stored endingbalance wins; when it is NULL the ending balance is
				/// startingbalance (or 0) plus the summed transaction amounts, and balancechange
				/// subtracts the start again. Example: start 1000, ending NULL, transactions +200
				/// and -50 give endingbalance 1150 and balancechange 150.
				/// </summary>
				public const string COLUMNS_ACCOUNTSANDACCOUNTTRANSACTIONS_LIST = ("_a.id AS id, _a.name AS name, _a.verificationno AS verificationno, _a.startingbalance AS startingbalance, ifnull(_a.endingbalance, ifnull(_a.startingbalance, 0) + total(_at.amount)) AS endingbalance, ifnull(_a.endingbalance, ifnull(_a.startingbalance, 0) + total(_at.amount)) - ifnull(_a.startingbalance, 0) AS balancechange");
        public const string COLUMNS_ACCOUNTS_LIST = ("id, name");
        public const string EXPRESSION_COUNT = ("COUNT(*)");
        public const string COLUMNS_YEARS_MOSTRECENT = ("MAX(year)");
        public const string COLUMNS_TRANSACTIONS_MOSTRECENTDAYOFYEAR = ("MAX(dayofyear)");
        /// <summary>
        /// Aliases year as id, so each row of a year list is keyed by the year number itself rather
        /// than the row id.
        /// </summary>
        public const string COLUMNS_YEARS_LIST = ("year AS id, year, startdayofyear AS startday, enddayofyear AS endday, locked");
        public const string COLUMNS_SUMS = ("*, monetaryAssets + otherAssets AS allAssets, monetaryAssets + otherAssets - debt AS yield, expense + monetaryAssets + otherAssets - debt AS expenseAndYield, startingMonetaryAssets + income AS startingMonetaryAssetsAndIncome, monetaryAssets - expense AS monetaryAssetsAndExpense, monetaryAssets - startingMonetaryAssets AS monetaryAssetsChange, otherAssets - startingOtherAssets AS otherAssetsChange, debt - startingDebt AS debtChange FROM " + "((SELECT total(amount) AS income FROM accounttransactions WHERE beneficiaryid=@beneficiaryId AND year=@year AND amount>0 AND inbook=1), " + "(SELECT total(amount) AS expense FROM accounttransactions WHERE beneficiaryid=@beneficiaryId AND year=@year AND amount<0 AND inbook=1), " + "(SELECT (SELECT total(_a.endingbalance) FROM accounts AS _a WHERE _a.endingbalance NOTNULL AND _a.beneficiaryid=@beneficiaryId AND _a.year=@year AND _a.type=0) + (SELECT total(_a.startingbalance) FROM accounts AS _a WHERE _a.endingbalance ISNULL AND _a.beneficiaryid=@beneficiaryId AND _a.year=@year AND _a.type=0) + (SELECT total(_at.amount) FROM accounts AS _a LEFT JOIN accounttransactions AS _at ON (_a.id=_at.accountid) WHERE _a.endingbalance ISNULL AND _a.beneficiaryid=@beneficiaryId AND _a.year=@year AND _a.type=0) AS monetaryAssets), " + "(SELECT total(_a.startingbalance) AS startingMonetaryAssets FROM accounts AS _a WHERE _a.beneficiaryid=@beneficiaryId AND _a.year=@year AND _a.type=0), " + "(SELECT (SELECT total(_a.endingbalance) FROM accounts AS _a WHERE _a.endingbalance NOTNULL AND _a.beneficiaryid=@beneficiaryId AND _a.year=@year AND _a.type=1) + (SELECT total(_a.startingbalance) FROM accounts AS _a WHERE _a.endingbalance ISNULL AND _a.beneficiaryid=@beneficiaryId AND _a.year=@year AND _a.type=1) AS otherAssets), " + "(SELECT total(_a.startingbalance) AS startingOtherAssets FROM accounts AS _a WHERE _a.beneficiaryid=@beneficiaryId AND _a.year=@year AND _a.type=1) AS startingOtherAssets, " + "(SELECT (SELECT total(_a.endingbalance) FROM accounts AS _a WHERE _a.endingbalance NOTNULL AND _a.beneficiaryid=@beneficiaryId AND _a.year=@year AND _a.type=2) + (SELECT total(_a.startingbalance) FROM accounts AS _a WHERE _a.endingbalance ISNULL AND _a.beneficiaryid=@beneficiaryId AND _a.year=@year AND _a.type=2) AS debt), " + "(SELECT total(_a.startingbalance) AS startingDebt FROM accounts AS _a WHERE _a.beneficiaryid=@beneficiaryId AND _a.year=@year AND _a.type=2))");
    }
}
