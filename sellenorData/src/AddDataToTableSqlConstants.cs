/*
 * Holds SQL batches that seed a new database with default income and expense names and two rows in
 * the settings table. The namespace is lowercase sellenor.data, which C# treats as distinct from
 * sellenor.Data.
 */
namespace sellenor.data
{
    public static class AddDataToTableSqlConstants
    {
        #region Add Default Values

        /// <summary>
        /// Several INSERT statements joined into one string with semicolons between them, so it
        /// must run through a command that executes multiple statements in one call.
        /// </summary>
        public const string ADD_DEFAULT_INCOME_VALUES = "INSERT INTO incomes ('incomename') VALUES('Pension Brutto');" + 
		"INSERT INTO incomes ('incomename') VALUES('Lön Brutto');" +
				"INSERT INTO incomes ('incomename') VALUES('Bostadstillägg/bidrag');" +
				"INSERT INTO incomes ('incomename') VALUES('Habliteringsersättning');" +
				"INSERT INTO incomes ('incomename') VALUES('Skatteåterbäring');" +
				"INSERT INTO incomes ('incomename') VALUES('Utdelning aktier (inkl skatt)')";

        public const string ADD_DEFAULT_EXPENSE_VALUES = "INSERT INTO expenses ('expensename') VALUES('Pengar till huvudman');" + 
		"INSERT INTO expenses ('expensename') VALUES('Hyra/bostadskostnad');" +
				"INSERT INTO expenses ('expensename') VALUES('Övrigt');" +
				"INSERT INTO expenses ('expensename') VALUES('Sjukvård/apotek');" +
				"INSERT INTO expenses ('expensename') VALUES('Inkomstskatt');" +
				"INSERT INTO expenses ('expensename') VALUES('Omsorgsavgifter');" +
				"INSERT INTO expenses ('expensename') VALUES('Färdtjänst');" +
				"INSERT INTO expenses ('expensename') VALUES('Kvarskatt');" +
				"INSERT INTO expenses ('expensename') VALUES('Försäkringar');" +
				"INSERT INTO expenses ('expensename') VALUES('TV/Tele/Internet')";

        /// <summary>
        /// Explicit ids 1 and 2 fix where these rows land; settings.id is the primary key, so
        /// running either insert a second time on the same table fails.
        /// </summary>
        public const string ADD_DEFAULT_SETTING_VALUES = "INSERT INTO settings ('id','settingname','value') VALUES ('1','uppdatering','newdb')";
        public const string ADD_DEFAULT_YEARREPORT_SETTING = "INSERT INTO settings ('id','settingname','value') VALUES ('2','yearreportname','arsrakning_std.rtf')";

        #endregion

    }
}
