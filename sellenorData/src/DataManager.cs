/*
 * Wraps one SQLite database file: Connect opens it, creating the folder, file, schema and seed
 * rows when the file is missing, and then builds one insert/update adapter per table from the
 * column lists in DataInfo. Select methods splice the caller's column list or expression and the
 * ids into SQL text and run it through GetQueryRows, GetQueryRow or the scalar helpers. Create
 * methods hand out detached rows shaped like a table, and Update methods push them back through
 * the matching adapter, which inserts or updates according to the row state. Multi-table deletes
 * and bulk commands run between Begin and Commit, with Rollback on failure, and share one
 * in-transaction flag. Most failures are rethrown as DataAccessException with the original
 * exception inside.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SQLite;

namespace sellenor.Data
{
	/**
	 * Encapsules all database operations.
	 */
	public class DataManager
	{
		/// <summary>
		/// The single open connection; every command in this class is created from it. Null means
		/// disconnected, and Connect and Disconnect are the only places that replace it.
		/// </summary>
		private SQLiteConnection mConnection;
		/// <summary>
		/// Adapters built by InitializeCommands carry only an InsertCommand and an UpdateCommand,
		/// and only UpdateRow uses them; reads go through fresh adapters in GetQueryRows, and
		/// deletes go through DeleteRows.
		/// </summary>
		private SQLiteDataAdapter mTrusteeAdapter;
		private SQLiteDataAdapter mBeneficiaryAdapter;
		private SQLiteDataAdapter mYearAdapter;
		private SQLiteDataAdapter mAccountAdapter;
		private SQLiteDataAdapter mAccountTransactionAdapter;
		private SQLiteDataAdapter mTransactionAdapter;
		private SQLiteDataAdapter mAnnualNoteAdapter;
		private SQLiteDataAdapter mIncomeAdapter;
		private SQLiteDataAdapter mExpenseAdapter;
		/// <summary>
		/// Unlike the others, this adapter's update command finds its row by settingname rather
		/// than by id.
		/// </summary>
		private SQLiteDataAdapter mSettingAdapter;
		/// <summary>
		/// Path of the open file, set only at the end of a successful Connect and cleared by
		/// Disconnect; Copy, Replace and Move read it, so Replace and Move capture it before they
		/// disconnect.
		/// </summary>
		private string mDataBasePath;
		/// <summary>
		/// True between a BEGIN and its COMMIT or ROLLBACK; Begin checks it so that a nested caller
		/// joins the open transaction instead of issuing a second BEGIN.
		/// </summary>
		private bool mIsInTransaction;
		private SQLiteDataAdapter mAttachmentAdapter;
		private SQLiteDataAdapter mDependantsAdapter;

		/// <summary>
		/// Runs only right after Connect has created a new file. No BEGIN is issued here, so each
		/// statement commits on its own, and a failure part way leaves the earlier tables in place.
		/// </summary>
		private void InitializeTables()
		{
			try
			{
				SQLiteCommand command = mConnection.CreateCommand();

				/**************************** NORMALTABELLER ****************************/

				// Table for trustees
				command.CommandText = "CREATE TABLE trustees (id INTEGER PRIMARY KEY, personno TEXT, firstname TEXT, lastname TEXT, "
					+ "address TEXT, address2 TEXT, city TEXT, postalcode TEXT, country TEXT, phoneday TEXT, phoneevening TEXT, phonemobile TEXT, "
					+ "email TEXT, extra1 TEXT, extra2 TEXT)";
				command.ExecuteNonQuery();

				// Table for beneficiaries
				command = mConnection.CreateCommand();
				command.CommandText = "CREATE TABLE beneficiaries (id INTEGER PRIMARY KEY, personno TEXT, firstname TEXT, lastname TEXT, "
					+ "address TEXT, address2 TEXT, residentialaddress TEXT, city TEXT, postalcode TEXT, country TEXT, phoneday TEXT, phoneevening TEXT, phonemobile TEXT, "
					+ "email TEXT, extra1 TEXT, extra2 TEXT)";
				command.ExecuteNonQuery();

				// Table for years
				command = mConnection.CreateCommand();
				// Day-of-year bounds default to 1 and 365 and locked defaults to 0, all NOT NULL,
				// so a year row inserted without them still holds numbers.
				command.CommandText = "CREATE TABLE years (id INTEGER PRIMARY KEY, beneficiaryid INTEGER, year INTEGER,"
					+ "startdayofyear INTEGER DEFAULT '1' NOT NULL,"
					+ "enddayofyear INTEGER DEFAULT '365' NOT NULL,"
					+ "locked INTEGER  DEFAULT '0' NOT NULL, extra1 TEXT)";
				command.ExecuteNonQuery();

				// Index for years
				command = mConnection.CreateCommand();
				command.CommandText = "CREATE INDEX yearindex ON years (beneficiaryid)";
				command.ExecuteNonQuery();

				
				
				// Table for accounts
				command = mConnection.CreateCommand();
				// type is stored as an integer and compared with (long)AccountType by the account
				// selects; defaultaccount defaults to 0 and is sorted descending so that flagged
				// accounts come first.
				command.CommandText = "CREATE TABLE accounts (id INTEGER PRIMARY KEY, beneficiaryid INTEGER, idpreviousyear INTEGER, type INTEGER, year INTEGER,dayofyear INTEGER DEFAULT '1', "
					+ "startingbalance INTEGER DEFAULT '0', endingbalance INTEGER DEFAULT '0', name TEXT, verificationno TEXT,"
					+"extra1 TEXT, extra2 TEXT, defaultaccount INTEGER DEFAULT '0')";
				command.ExecuteNonQuery();

				// Index for accounts
				command = mConnection.CreateCommand();
				command.CommandText = "CREATE INDEX accountindex ON accounts (beneficiaryid, year)";
				command.ExecuteNonQuery();

				
				
				// Table for accounttransactions
				command = mConnection.CreateCommand();
				// Each row books one amount of a transaction on one account, so a transaction may
				// have several rows here; inbook=1 marks the rows that the sum, specification and
				// amount-condition queries count.
				command.CommandText = "CREATE TABLE accounttransactions (id INTEGER PRIMARY KEY, beneficiaryid INTEGER, year INTEGER, accountid INTEGER, transactionid INTEGER, "
					+ "amount INTEGER DEFAULT '0' NOT NULL, inbook INTEGER)";
				command.ExecuteNonQuery();

				// Index for accounttransactions
				command = mConnection.CreateCommand();
				command.CommandText = "CREATE INDEX accounttransactionindex ON accounttransactions (beneficiaryid, year, accountid)";
				command.ExecuteNonQuery();

				// Table for transaction
				command = mConnection.CreateCommand();
				// verificationno is TEXT, but GetHighestVerificationNo casts it to an integer to
				// find the next number.
				command.CommandText = "CREATE TABLE transactions (id INTEGER PRIMARY KEY, beneficiaryid INTEGER, year INTEGER, dayofyear INTEGER, name TEXT, "
					+ "verificationno TEXT, note TEXT, extra1 TEXT)";
				command.ExecuteNonQuery();

				// Index for transaction
				command = mConnection.CreateCommand();
				command.CommandText = "CREATE INDEX transactionindex ON transactions (beneficiaryid, year)";
				command.ExecuteNonQuery();



				// Table for annualnotes
				command = mConnection.CreateCommand();
				command.CommandText = "CREATE TABLE annualnotes (id INTEGER PRIMARY KEY, beneficiaryid INTEGER, year INTEGER, note TEXT, date TEXT, extra1 TEXT)";
				command.ExecuteNonQuery();

				// Index for annualnotes
				command = mConnection.CreateCommand();
				command.CommandText = "CREATE INDEX annualnoteindex ON annualnotes (beneficiaryid, year)";
				command.ExecuteNonQuery();



				// Table for incomes
				command = mConnection.CreateCommand();
				// Incomes and expenses have no beneficiary column; SelectIncomes(long) and
				// SelectExpenses(long) treat extra1 as one, with NULL or empty meaning a row
				// shared by all beneficiaries.
				command.CommandText = "CREATE TABLE incomes (id INTEGER PRIMARY KEY, incomename TEXT, note TEXT, extra1 TEXT)";
				command.ExecuteNonQuery();

				// Table for expenses
				command = mConnection.CreateCommand();
				command.CommandText = "CREATE TABLE expenses (id INTEGER PRIMARY KEY, expensename TEXT, note TEXT, extra1 TEXT)";
				command.ExecuteNonQuery();


                // Table for settings
                command = mConnection.CreateCommand();
                // Settings are looked up, updated and deleted by settingname; the id matters only
                // to SelectSetting, which reads by rowid.
                command.CommandText = "CREATE TABLE settings (id INTEGER PRIMARY KEY, settingname TEXT, value TEXT, extra1 TEXT)";
                command.ExecuteNonQuery();


                // Table for extra toolbox fields and values
                command = mConnection.CreateCommand();
                // This table has no primary key, and no adapter or select in this class refers to
                // it.
                command.CommandText = "CREATE  TABLE extra (field1 TEXT, field2 TEXT, field3 INTEGER, field4 INTEGER)";
                command.ExecuteNonQuery();


                // Table for attachments
                command = mConnection.CreateCommand();
                // attachmentno is NOT NULL with default 0; GetNextAttachmentNo derives the next
                // number from the highest one per beneficiary and year.
                command.CommandText = "CREATE TABLE attachments (id INTEGER PRIMARY KEY, attachmentno INTEGER NOT NULL  DEFAULT 0, name TEXT, " +
                                      "description TEXT, beneficiaryid INTEGER, year INTEGER)";
                command.ExecuteNonQuery();

				// Index for attachments
				command = mConnection.CreateCommand();
				command.CommandText = "CREATE INDEX attachmentindex ON attachments (beneficiaryid, year)";
				command.ExecuteNonQuery();

				/**************************** DEPENDANTS ****************************/
				// Table for dependants
				command = mConnection.CreateCommand();
				// Dependants hang off a beneficiary through beneficiaryid and have no year column,
				// so DeleteYear leaves them and DeleteBeneficiary removes them.
				command.CommandText = "CREATE TABLE dependants (id INTEGER PRIMARY KEY, personno TEXT, firstname TEXT, lastname TEXT, "
					+ "address TEXT, address2 TEXT, city TEXT, postalcode TEXT, country TEXT, phoneday TEXT, phoneevening TEXT, phonemobile TEXT, "
					+ "email TEXT, beneficiaryid INTEGER, relationship TEXT, extra1 TEXT, extra2 TEXT)";
				command.ExecuteNonQuery();
				/**************************** INITDATA ****************************/

                // Initial settings data
                command = mConnection.CreateCommand();
                // Seed rows get explicit ids 1 and 2. In SQLite an INTEGER PRIMARY KEY is the
                // rowid, so SelectSetting(1) and SelectSetting(2) return these rows.
                command.CommandText = "INSERT INTO settings ('id','settingname','value') VALUES ('1','uppdatering','newdb')";
                command.ExecuteNonQuery();
				
				// Initial income data
				command = mConnection.CreateCommand();
				// System.Data.SQLite runs every statement in a semicolon-separated CommandText, so
				// one ExecuteNonQuery inserts all six income rows.
				command.CommandText = "INSERT INTO incomes ('incomename') VALUES('Pension Brutto');" 
					+ "INSERT INTO incomes ('incomename') VALUES('Lön Brutto');" 
					+ "INSERT INTO incomes ('incomename') VALUES('Bostadstillägg/bidrag');"
					+ "INSERT INTO incomes ('incomename') VALUES('Habliteringsersättning');" 
					+ "INSERT INTO incomes ('incomename') VALUES('Skatteåterbäring');"
                    + "INSERT INTO incomes ('incomename') VALUES('Utdelning aktier (inkl skatt)')";
				command.ExecuteNonQuery();

                // Initial expenses data
                command = mConnection.CreateCommand();
                command.CommandText = "INSERT INTO expenses ('expensename') VALUES('Pengar till huvudman');"
					+ "INSERT INTO expenses ('expensename') VALUES('Hyra/bostadskostnad');"
					+ "INSERT INTO expenses ('expensename') VALUES('Övrigt');"
					+ "INSERT INTO expenses ('expensename') VALUES('Sjukvård/apotek');"
					+ "INSERT INTO expenses ('expensename') VALUES('Inkomstskatt');"
                    + "INSERT INTO expenses ('expensename') VALUES('Omsorgsavgifter');"
                    + "INSERT INTO expenses ('expensename') VALUES('Färdtjänst');"
                    + "INSERT INTO expenses ('expensename') VALUES('Kvarskatt');" 
					+ "INSERT INTO expenses ('expensename') VALUES('Försäkringar');"
					+ "INSERT INTO expenses ('expensename') VALUES('TV/Tele/Internet')";
                command.ExecuteNonQuery();

                // standard report 
                command = mConnection.CreateCommand();
                command.CommandText = "INSERT INTO settings ('id','settingname','value') VALUES ('2','yearreportname','arsrakning_std.rtf')";
                command.ExecuteNonQuery();

			}
			catch (Exception e)
			{
				// Any failure while creating tables becomes a DataAccessException, which Connect
				// wraps once more.
				throw new DataAccessException("Kunde inte skapa tabeller", e);
			}
		}

		/// <summary>
		/// Needs an open mConnection, because each command is created from it; Connect calls this
		/// after Open and after any schema creation. Only the settings table gets the name-keyed
		/// update command.
		/// </summary>
		private void InitializeCommands()
		{
			try
			{
				mTrusteeAdapter = InitializeAdapter(DataInfo.TABLE_TRUSTEES);
				mBeneficiaryAdapter = InitializeAdapter(DataInfo.TABLE_BENEFICIARIES);
				mYearAdapter = InitializeAdapter(DataInfo.TABLE_YEARS);
				mAccountAdapter = InitializeAdapter(DataInfo.TABLE_ACCOUNTS);
				mAccountTransactionAdapter = InitializeAdapter(DataInfo.TABLE_ACCOUNTTRANSACTIONS);
				mTransactionAdapter = InitializeAdapter(DataInfo.TABLE_TRANSACTIONS);
				mAnnualNoteAdapter = InitializeAdapter(DataInfo.TABLE_ANNUALNOTES);
				mIncomeAdapter = InitializeAdapter(DataInfo.TABLE_INCOMES);
				mExpenseAdapter = InitializeAdapter(DataInfo.TABLE_EXPENSES);
                mSettingAdapter = InitializeSettingAdapter(DataInfo.TABLE_SETTINGS);
				mAttachmentAdapter = InitializeAdapter(DataInfo.TABLE_ATTACHMENT);
				mDependantsAdapter = InitializeAdapter(DataInfo.TABLE_DEPENDANTS);
			}
			catch (Exception e)
			{
				throw new DataAccessException("Kunde inte initiera kommandon", e);
			}
		}

		/// <summary>
		/// Called by Disconnect before the connection closes, so that the adapters no longer hold
		/// commands tied to it.
		/// </summary>
		private void DeinitializeCommands()
		{
			mTrusteeAdapter = null;
			mBeneficiaryAdapter = null;
			mYearAdapter = null;
			mAccountAdapter = null;
			mAccountTransactionAdapter = null;
			mTransactionAdapter = null;
			mAnnualNoteAdapter = null;
			mIncomeAdapter = null;
			mExpenseAdapter = null;
			mSettingAdapter = null;
			mAttachmentAdapter = null;
		}

		/// <summary>
		/// With no SelectCommand or DeleteCommand, Update on this adapter handles only Added rows
		/// (insert) and Modified rows (update); a row marked Deleted makes the adapter throw, which
		/// is why removals go through DeleteRows.
		/// </summary>
		private SQLiteDataAdapter InitializeAdapter(TableInfo table)
		{
			try
			{
				SQLiteDataAdapter adapter = new SQLiteDataAdapter();

				// The insert command
				adapter.InsertCommand = CreateInsertCommand(table);

				// The update command
				adapter.UpdateCommand = CreateUpdateCommand(table);

				return adapter;
			}

			catch (Exception e)
			{
				throw new DataAccessException("Kunde inte initiera adapter", e);
			}
		}

		/// <summary>
		/// Same as InitializeAdapter, except that the update command is matched on settingname
		/// instead of id.
		/// </summary>
		private SQLiteDataAdapter InitializeSettingAdapter(TableInfo table)
		{
			try
			{
				SQLiteDataAdapter adapter = new SQLiteDataAdapter();

				// The insert command
				adapter.InsertCommand = CreateInsertCommand(table);

				// The update command
				adapter.UpdateCommand = CreateSettingUpdateCommand(table);

				return adapter;
			}

			catch (Exception e)
			{
				throw new DataAccessException("Kunde inte initiera adapter", e);
			}
		}

		private SQLiteCommand CreateInsertCommand(TableInfo table)
		{
			try
			{
				SQLiteCommand command = mConnection.CreateCommand();

				string statement = "INSERT INTO " + table.name + " (";

				// Add columns to the statement
				bool first = true;
				// The first flag puts a comma before every column except the first; an empty
				// column list would give "()", which SQLite rejects when the command runs.
				foreach (ColumnInfo column in table.columns)
				{
					if (first)
						first = false;
					else
						statement += ", ";

					statement += column.name;
				}

				statement += ") VALUES (";

				// Add parameters to the statement
				first = true;
				// Parameter names repeat the column names in the same order, so the nth value
				// lines up with the nth column.
				foreach (ColumnInfo column in table.columns)
				{
					if (first)
						first = false;
					else
						statement += ", ";

					statement += "@" + column.name;
				}

				statement += ")";
				command.CommandText = statement;

				// Add insert parameters
				foreach (ColumnInfo column in table.columns)
				{
					AddParameter(command, column.name, column.type);
				}

				return command;
			}
			catch (Exception e)
			{
				throw new DataAccessException("Kunde inte initiera insättningskommando", e);
			}
		}

		private SQLiteCommand CreateUpdateCommand(TableInfo table)
		{
			try
			{
				SQLiteCommand command = mConnection.CreateCommand();

				string statement = "UPDATE " + table.name + " SET ";

				// Add columns to the statement
				bool first = true;
				foreach (ColumnInfo column in table.columns)
				{
					if (first)
						first = false;
					else
						statement += ", ";

					statement += column.name + "=@" + column.name;
				}

				statement += " WHERE id=@id";
				command.CommandText = statement;

				// Add primary key parameter
				AddParameter(command, "id", DbType.Int64);

				// Add update parameters
				foreach (ColumnInfo column in table.columns)
				{
					AddParameter(command, column.name, column.type);
				}

				return command;
			}
			catch (Exception e)
			{
				throw new DataAccessException("Kunde inte initiera uppdateringskommando", e);
			}
		}
        
		private SQLiteCommand CreateSettingUpdateCommand(TableInfo table)
		{
			try
			{
				SQLiteCommand command = mConnection.CreateCommand();
                string statement = "UPDATE " + table.name + " SET ";

                /*** SETTING TABLE LAYOUT (id,settingname,value) ***/
                statement = statement + table.columns[1].name + "=@" + table.columns[1].name;

				statement += " WHERE settingname=@settingname";
				command.CommandText = statement;

				// Add primary key parameter
                AddParameter(command, "settingname", DbType.String);

				// Add update parameters
				foreach (ColumnInfo column in table.columns)
				{ AddParameter(command, column.name, column.type); }

				return command;
			}
			catch (Exception e)
			{
				throw new DataAccessException("Kunde inte initiera uppdateringskommando", e);
			}
		}

        
		private SQLiteCommand CreateDeleteCommand(TableInfo table)
		{
			try
			{
				SQLiteCommand command = mConnection.CreateCommand();

				// The delete statement
				command.CommandText = "DELETE FROM " + table.name + " WHERE id=@id";

				// Add parameters
				AddParameter(command, "id", DbType.Int64);

				return command;
			}
			catch (Exception e)
			{
				throw new DataAccessException("Kunde inte initiera borttagningskommando", e);
			}
		}

		/// <summary>
		/// SourceColumn equal to the column name is what lets the adapter fill each parameter from
		/// the DataRow it is updating; ParameterName gets the "@" prefix to match the placeholders
		/// in the SQL text.
		/// </summary>
		private void AddParameter(SQLiteCommand command, string name, DbType type)
		{
			try
			{
				SQLiteParameter parameter = command.CreateParameter();

				parameter.ParameterName = "@" + name;
				parameter.SourceColumn = name;
				parameter.DbType = type;

				command.Parameters.Add(parameter);
			}
			catch (Exception e)
			{
				throw new DataAccessException("Kunde inte lägga till parameter", e);
			}
		}

		/// <summary>
		/// Doubles each single quote so that the value can sit inside a '...' SQL literal: O'Neil
		/// becomes O''Neil. Null stays null, and string concatenation then turns it into empty
		/// text.
		/// </summary>
		private static string EscapeSqlString(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Fills a fresh DataSet whose table is named after table.name and returns that table's
		/// rows. The rows stay attached to it, so row.Table.TableName reports table.name, which
		/// GetAllTableNames relies on.
		/// </summary>
		private DataRowCollection GetQueryRows(TableInfo table, string command)
		{
			try
			{
				SQLiteCommand selectCommand = mConnection.CreateCommand();
				selectCommand.CommandText = command;

				SQLiteDataAdapter a = new SQLiteDataAdapter(selectCommand);
				DataSet dataSet = new DataSet();
				a.Fill(dataSet, table.name);

				return dataSet.Tables[0].Rows;
			}
			catch (Exception e)
			{
				throw new DataAccessException("Kunde inte hämta data från \"" + table.name + "\"", e);
			}
		}
		/// <summary>
		/// Exactly one row is required: zero or two or more matches throw. A failure inside
		/// GetQueryRows arrives here already wrapped, so it ends up as a DataAccessException inside
		/// another DataAccessException.
		/// </summary>
		private DataRow GetQueryRow(TableInfo table, string command)
		{
			try
			{
				DataRowCollection rows = GetQueryRows(table, command);
				if (rows.Count == 1)
					return rows[0];
				else
					throw new Exception("Felaktigt antal träffar");
			}
			catch (Exception e)
			{
				throw new DataAccessException("Kunde inte hämta datarad från \"" + table.name + "\"", e);
			}
		}
		/// <summary>
		/// ExecuteScalar returns null when no row matches, and the cast keeps it null, so
		/// GetSettingValue yields null for an unknown name. A NULL column value (DBNull) or a
		/// non-text value fails the cast and is rethrown wrapped.
		/// </summary>
		private string GetQueryString(TableInfo table, string command)
		{
			try
			{
				SQLiteCommand selectCommand = mConnection.CreateCommand();
				selectCommand.CommandText = command;

				return (string)selectCommand.ExecuteScalar();
			}
			catch (Exception e)
			{
				throw new DataAccessException("Kunde inte hämta strängdata från \"" + table.name + "\"", e);
			}
		}
		/// <summary>
		/// No row at all gives 0. Otherwise the first column of the first row is converted, so
		/// integer 5 or text "5" both give 5, while a NULL result, such as SUM over no rows, comes
		/// back as DBNull and Convert.ToInt64 throws, rethrown wrapped.
		/// </summary>
		private long GetQueryScalarAsLong(TableInfo table, string command)
		{
			try
			{
				SQLiteCommand selectCommand = mConnection.CreateCommand();
				selectCommand.CommandText = command;

				object obj = selectCommand.ExecuteScalar();
				if (obj != null)
					return Convert.ToInt64(obj);
				else
					return 0;
			}
			catch (Exception e)
			{
				throw new DataAccessException("Kunde inte hämta skalärdata från \"" + table.name + "\"", e);
			}
		}
        
		/// <summary>
		/// Returns the raw value: null when no row matches and DBNull when the value is NULL, as
		/// MAX over no rows gives; callers must test for both.
		/// </summary>
		private object GetQueryScalarAsObject(TableInfo table, string command)
		{
			try
			{
				SQLiteCommand selectCommand = mConnection.CreateCommand();
				selectCommand.CommandText = command;

				return selectCommand.ExecuteScalar();
			}
			catch (Exception e)
			{
				throw new DataAccessException("Kunde inte hämta skalärdata från \"" + table.name + "\"", e);
			}
		}

		/// <summary>
		/// Builds a standalone DataTable with one untyped column per DataInfo column and adds one
		/// new row, so the row's state is Added and every value is DBNull; passing it to an Update
		/// method therefore inserts it. Each call makes its own table.
		/// </summary>
		private DataRow CreateRow(TableInfo table)
		{
			try
			{
				DataTable newTable = new DataTable(table.name);
				foreach (ColumnInfo column in table.columns)
				{
					newTable.Columns.Add(column.name);
				}

				DataRow newRow = newTable.NewRow();
				newTable.Rows.Add(newRow);
				return newRow;
			}
			catch (Exception e)
			{
				throw new DataAccessException("Kunde inte skapa data i \"" + table.name + "\"", e);
			}
		}

		/// <summary>
		/// The adapter runs its insert for an Added row, its update for a Modified row, and nothing
		/// for an Unchanged row.
		/// </summary>
		private long UpdateRow(SQLiteDataAdapter adapter, TableInfo table, DataRow row)
		{
			try
			{
				adapter.Update(new DataRow[] { row });

				// Rows from CreateRow have no id column unless DataInfo lists one, so the id comes
				// from LastInsertId, which is the rowid of the most recent insert on this
				// connection. When the row has an id column, its value is returned, and a DBNull
				// id makes the conversion throw.
				if (row.Table.Columns.IndexOf("id") == -1)
					return LastInsertId;
				else
					return Convert.ToInt64(row["id"]);
			}
			catch (Exception e)
			{
				throw new DataAccessException("Kunde inte uppdatera data i \"" + table.name + "\"", e);
			}
		}
        
		/// <summary>
		/// Returns keyname when the adapter reports exactly one affected row and the empty string
		/// otherwise. For example, an update for a setting name that matches no row affects 0 rows
		/// and gives "".
		/// </summary>
		private string UpdateRow(SQLiteDataAdapter adapter, TableInfo table, DataRow row, string keyname)
		{
			try
			{
				
                Int32 updatedRows = adapter.Update(new DataRow[] { row });

                if (updatedRows == 1)
                    return keyname;
                else
                { return ""; }
			}
			catch (Exception e)
			{
				throw new DataAccessException("Kunde inte uppdatera data i \"" + table.name + "\"", e);
			}
		}

		/// <summary>
		/// The where text is used as given, and callers build it from ids or escaped strings; empty
		/// text leaves "WHERE " and SQLite rejects it.
		/// </summary>
		private void DeleteRows(TableInfo table, string where)
		{
			try
			{
				SQLiteCommand command = mConnection.CreateCommand();
				command.CommandText = "DELETE FROM " + table.name + " WHERE " + where;
				command.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				throw new DataAccessException("Kunde inte ta bort data i \"" + table.name + "\"", e);
			}
		}
		
		/// <summary>
		/// Deletes a beneficiary's rows, only those of one year when year is not 0.
		/// </summary>
		private void DeleteRows(TableInfo table, long beneficiaryId, long year)
		{
			try
			{
				SQLiteCommand command = mConnection.CreateCommand();
				// Both values are bound as parameters. Year 0 drops the year condition, so
				// DeleteBeneficiary uses 0 to remove every year.
				command.CommandText = "DELETE FROM " + table.name + " WHERE beneficiaryid=@beneficiaryId" + (year != 0 ? " AND year=@year" : "");
				command.Parameters.AddWithValue("@beneficiaryId", beneficiaryId);
				if (year != 0)
					command.Parameters.AddWithValue("@year", year);
				command.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				throw new DataAccessException("Kunde inte ta bort data i \"" + table.name + "\"", e);
			}
		}
		
		/// <summary>
		/// Replaces every occurrence of one value in one column. Table and column names are spliced
		/// raw, while both values are escaped and quoted. Example: ("incomes", "incomename", "A",
		/// "B") runs UPDATE incomes SET incomename='B' where incomename='A'. Errors reach the
		/// caller unwrapped.
		/// </summary>
		public void RunUpdateSqlCommand(string pTable, string pColumn, string pOldValue, string pNewValue)
		{
			SQLiteCommand dbCommand = mConnection.CreateCommand();
			dbCommand.CommandText = "UPDATE " + pTable + " SET " + pColumn + "='" + EscapeSqlString(pNewValue) + "' where " + pColumn + "='" + EscapeSqlString(pOldValue) + "'";
			dbCommand.ExecuteNonQuery();
		}
		
		/// <summary>
		/// Returns the row count from ExecuteNonQuery. With pAsTransaction the command runs between
		/// Begin and Commit; if a transaction is already open, Begin adds nothing and this Commit
		/// ends the caller's transaction too.
		/// </summary>
		public Int32 RunSqlCommand(string pCommandText, bool pAsTransaction)
		{
			// Using transactions for bigger data inserts/updatess
			// ex bank statement with hundreds rows to be added to DB at once
			Int32 num_rows_affected = 0;
			if (pAsTransaction)
			{
				try
				{
					Begin();
					SQLiteCommand dbCommand = mConnection.CreateCommand();
					dbCommand.CommandText = pCommandText;
					num_rows_affected = dbCommand.ExecuteNonQuery();
					Commit();
				}
				catch (Exception commandException)
				{
					try
					{
						// Rollback clears the flag before sending ROLLBACK, so the flag is reset
						// even when the rollback itself fails.
						Rollback();
					}
					catch (Exception rollbackException)
					{
						// A failed rollback adds its message to the text, while the command's own
						// exception stays the inner exception.
						throw new DataAccessException("Kunde inte köra kommandot (" + rollbackException.Message + ")", commandException);
					}

					throw new DataAccessException("Kunde inte köra kommandot", commandException);
				}
			}
			else
			{
				try
				{
					SQLiteCommand dbCommand = mConnection.CreateCommand();
					dbCommand.CommandText = pCommandText;
					num_rows_affected = dbCommand.ExecuteNonQuery();
				}
				catch (Exception commandException)
				{
					// A "duplicate column name" error, which SQLite raises for ALTER TABLE ADD
					// COLUMN on a column that already exists, is treated as success with 0 rows so
					// that the step can be repeated. This applies only to the non-transaction
					// path.
					bool duplicateColumn = commandException.Message.Contains("duplicate column name");
					if (duplicateColumn)
					{
						return num_rows_affected;
					}
					throw new DataAccessException("Kunde inte köra kommandot", commandException);
				}
			}

			return num_rows_affected;
		}
        
		/// <summary>
		/// Order matters: close any old connection, make sure the folder exists, open, create the
		/// schema only for a new file, build the adapters, and only then record the path, so
		/// mDataBasePath is set only when every step succeeded.
		/// </summary>
		public void Connect(string dataBasePath)
		{
			// The path goes straight into the connection string; UTF8Encoding and Version=3 are
			// System.Data.SQLite connection keys.
			string connectionString = "Data Source=" + dataBasePath + ";UTF8Encoding=True;Version=3;";
			bool dataBaseCreated = false;

			try
			{
				// First disconnect if already connected
				if (mConnection != null)
				{
					Disconnect();
				}

				if (!File.Exists(dataBasePath))
				{
					// Create database if it doesnt exist. A plain file name has no folder to create; it
					// lies in the current folder.
					if (Path.GetDirectoryName(dataBasePath) != "" && !Directory.Exists(Path.GetDirectoryName(dataBasePath)))
					{
						Directory.CreateDirectory(Path.GetDirectoryName(dataBasePath));
					}

					// New=True asks System.Data.SQLite to create a new database file; the flag
					// dataBaseCreated then triggers schema creation after Open.
					connectionString += ";New=True";
					dataBaseCreated = true;
				}

				// Open connection
				mConnection = new SQLiteConnection(connectionString);
				mConnection.Open();

				// An existing file is opened with whatever tables it has; no schema is created or
				// checked here, which is why Replace, Move and SwitchDataBase run Test afterwards.
				if (dataBaseCreated)
				{
					// Create database
					InitializeTables();
				}

				InitializeCommands();
				mDataBasePath = dataBasePath;
			}
			catch (Exception e)
			{
				// Without this reset, a half-opened connection would still count as connected, and
				// the next Connect would try to disconnect it. It is closed first, so the file is
				// not left locked.
				if (mConnection != null)
					mConnection.Close();
				mConnection = null;
				throw new DataAccessException("Kunde inte ansluta till databas", e);
			}
		}
        
		/// <summary>
		/// Does nothing when not connected. Clearing mDataBasePath means callers that need the old
		/// path must read it before calling this.
		/// </summary>
		public void Disconnect()
		{
			try
			{
				if (mConnection != null)
				{
					DeinitializeCommands();
					mConnection.Close();
					mConnection = null;
					mDataBasePath = null;
				}
			}
			catch (Exception e)
			{
				throw new DataAccessException("Kunde inte stänga anslutning till databas", e);
			}
		}

		/// <summary>
		/// The flag makes Begin idempotent: a second Begin while a transaction is open does
		/// nothing, so nested callers share one transaction, and the first Commit ends it.
		/// </summary>
		public void Begin()
		{
			try
			{
				if (!mIsInTransaction)
				{
					mIsInTransaction = true;
					SQLiteCommand command = mConnection.CreateCommand();
					command.CommandText = "BEGIN";
					command.ExecuteNonQuery();
				}
			}
			catch (Exception e)
			{
				throw new DataAccessException("Kunde inte initiera transaktion", e);
			}
		}
        
		/// <summary>
		/// A Commit with no open transaction does nothing. The flag is cleared only after COMMIT
		/// succeeds, so when COMMIT throws, the flag stays set and the caller's Rollback can still
		/// end the transaction.
		/// </summary>
		public void Commit()
		{
			try
			{
				if (mIsInTransaction)
				{
					SQLiteCommand command = mConnection.CreateCommand();
					command.CommandText = "COMMIT";
					command.ExecuteNonQuery();
				    mIsInTransaction = false;
				}
			}
			catch (Exception e)
			{
				throw new DataAccessException("Kunde inte utföra transaktion", e);
			}
		}

		/// <summary>
		/// No flag check here, so ROLLBACK is always sent; SQLite reports an error when no
		/// transaction is active, and that error is rethrown wrapped.
		/// </summary>
		public void Rollback()
		{
			try
			{
				mIsInTransaction = false;
				SQLiteCommand command = mConnection.CreateCommand();
				command.CommandText = "ROLLBACK";
				command.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				throw new DataAccessException("Kunde inte avbryta transaktion", e);
			}
		}

		public DataRow SelectColumns(long beneficiaryId, long year, string columns)
		{
			try
			{
				SQLiteCommand command = mConnection.CreateCommand();
				command.CommandText = "SELECT " + columns;

				SQLiteParameter beneficiaryIdParameter = command.CreateParameter();
				beneficiaryIdParameter.DbType = DbType.Int64;
				beneficiaryIdParameter.ParameterName = "@beneficiaryId";
				beneficiaryIdParameter.Value = beneficiaryId;
				command.Parameters.Add(beneficiaryIdParameter);

				SQLiteParameter yearParameter = command.CreateParameter();
				yearParameter.DbType = DbType.Int64;
				yearParameter.ParameterName = "@year";
				yearParameter.Value = year;
				command.Parameters.Add(yearParameter);

				SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);

				DataSet dataSet = new DataSet();
				adapter.Fill(dataSet);

				DataRowCollection collection = dataSet.Tables[0].Rows;
				if (collection.Count == 1)
					return collection[0];
				else
					throw new Exception("Felaktigt antal träffar");
			}
			catch (Exception e)
			{
				throw new DataAccessException("Kunde inte hämta datarad", e);
			}
		}
		
		public DataRowCollection SelectTrustees(string columns)
		{
			// LIMIT 1 returns at most one trustee row, the first one SQLite finds.
			return GetQueryRows(DataInfo.TABLE_TRUSTEES, "SELECT " + columns + " FROM trustees LIMIT 1");
		}		
		public long SelectTrusteeScalar(string expression)
		{
			// The expression is read from the first trustee row; with no trustees it yields 0.
			return GetQueryScalarAsLong(DataInfo.TABLE_TRUSTEES, "SELECT " + expression + " FROM trustees LIMIT 1");
		}
		
		public DataRowCollection SelectBeneficiaries(string columns)
		{
			return GetQueryRows(DataInfo.TABLE_BENEFICIARIES, "SELECT " + columns + " FROM beneficiaries ORDER BY lastname, firstname");
		}
		
		public long SelectBeneficiaryScalar(string expression)
		{
			// An aggregate such as count(*) covers all beneficiaries; a plain column gives the
			// value from the first row by last name, then first name.
			return GetQueryScalarAsLong(DataInfo.TABLE_BENEFICIARIES, "SELECT " + expression + " FROM beneficiaries ORDER BY lastname, firstname");
		}
		
		public DataRow SelectBeneficiary(long beneficiaryId, string columns)
		{
			return GetQueryRow(DataInfo.TABLE_BENEFICIARIES, "SELECT " + columns + " FROM beneficiaries WHERE id=" + beneficiaryId);
		}
		/**
		 * Gets dependant information
		 */
		public DataRowCollection SelectDependants(long beneficiaryId, string columns)
		{
			// Only the given beneficiary's dependants, sorted by last name and then first name.
			return GetQueryRows(DataInfo.TABLE_DEPENDANTS, "SELECT " + columns + " FROM dependants WHERE beneficiaryid=" + beneficiaryId + " ORDER BY lastname,firstname");
		}

		public long SelectDependantScalar(string expression)
		{
			// No beneficiary filter here, so an aggregate covers the dependants of every
			// beneficiary.
			return GetQueryScalarAsLong(DataInfo.TABLE_DEPENDANTS, "SELECT " + expression + " FROM dependants ORDER BY lastname, firstname");
		}

		public DataRow SelectDependant(long beneficiaryId, string columns)
		{
			// The value passed as beneficiaryId is compared with the dependant's own id column,
			// and exactly one match is required.
			return GetQueryRow(DataInfo.TABLE_DEPENDANTS, "SELECT " + columns + " FROM dependants WHERE id=" + beneficiaryId);
		}


		public DataRowCollection SelectYears(long beneficiaryId, string columns)
		{
			return GetQueryRows(DataInfo.TABLE_YEARS, "SELECT " + columns + " FROM years WHERE beneficiaryid=" + beneficiaryId + " ORDER BY year");
		}

		public DataRow SelectYear(long beneficiaryId, long year, string columns)
		{
			// Exactly one year row per beneficiary and year is required, otherwise GetQueryRow
			// throws.
			return GetQueryRow(DataInfo.TABLE_YEARS, "SELECT " + columns + " FROM years WHERE beneficiaryid=" + beneficiaryId + " AND year=" + year + "  ORDER BY year");
		}

		public long SelectYearScalar(long beneficiaryId, string expression)
		{
			// Covers all years of the beneficiary; for example, "MAX(year)" gives the latest year,
			// or 0 when no years exist.
			return GetQueryScalarAsLong(DataInfo.TABLE_YEARS, "SELECT " + expression + " FROM years WHERE beneficiaryid=" + beneficiaryId + " ORDER BY year");
		}

		public long SelectYearScalar(long beneficiaryId, long year, string expression)
		{
			return GetQueryScalarAsLong(DataInfo.TABLE_YEARS, "SELECT " + expression + " FROM years WHERE beneficiaryid=" + beneficiaryId + " AND year=" + year + " ORDER BY year");
		}

		public DataRowCollection SelectAccounts(long beneficiaryId, long year, AccountType type, string columns)
		{
			// CAST(defaultaccount as INTEGER) turns the empty text written by SetDefaultAccount
			// into 0, so flagged accounts sort first and then by name.
			return GetQueryRows(DataInfo.TABLE_ACCOUNTS, "SELECT " + columns + " FROM accounts WHERE beneficiaryid=" + beneficiaryId + " AND year=" + year + " AND type=" + (long)type + " ORDER BY CAST(defaultaccount as INTEGER) DESC, name");
		}
		
		public long SelectAccountScalar(long beneficiaryId, long year, AccountType type, string expression)
		{
			return GetQueryScalarAsLong(DataInfo.TABLE_ACCOUNTS, 
			                            "SELECT " + expression + " FROM accounts WHERE beneficiaryid=" + beneficiaryId + " AND year=" + year + " AND type=" + (long)type + " ORDER BY CAST(defaultaccount as INTEGER) DESC, name");
		}
		
		public DataRow SelectAccount(long accountId, string columns)
		{
			return GetQueryRow(DataInfo.TABLE_ACCOUNTS, "SELECT " + columns + " FROM accounts WHERE id=" + accountId);
		}

		public DataRowCollection SelectAccountsAndAccountTransactions(long beneficiaryId, long year, AccountType type, string columns)
		{
			// The LEFT JOIN keeps accounts that have no account transactions, and GROUP BY _a.id
			// gives one row per account, so columns should aggregate the _at side, e.g. "_a.name,
			// SUM(_at.amount)"; SUM is NULL for an account with no rows.
			return GetQueryRows(DataInfo.TABLE_ACCOUNTS, "SELECT " + columns + " FROM accounts AS _a LEFT JOIN accounttransactions AS _at ON (_a.id=_at.accountid) WHERE _a.beneficiaryid=" + beneficiaryId + " AND _a.year=" + year + " AND _a.type=" + (long)type + " GROUP BY _a.id ORDER BY _a.name");
		}
		
		public DataRowCollection SelectAccountTransactions(long transactionId, string columns)
		{
			// All account rows of one transaction, in insertion order of their ids.
			return GetQueryRows(DataInfo.TABLE_ACCOUNTTRANSACTIONS, "SELECT " + columns + " FROM accounttransactions WHERE transactionid=" + transactionId + " ORDER BY id");
		}
		public long SelectAccountTransactionScalar(long pTransactionId, string pExpression)
		{
			return GetQueryScalarAsLong(DataInfo.TABLE_ACCOUNTTRANSACTIONS, "SELECT " + pExpression + " FROM accounttransactions WHERE transactionid=" + pTransactionId + " ORDER BY id");
		}

		public DataRow SelectTransaction_ByName_TotalAmount(long pBeneficiaryId, string pAccountname, long pYear, long pFromDay, long pToDay)
		{
			// Sums the in-book amounts of one beneficiary's transactions with a given name within
			// an inclusive day range. An aggregate without GROUP BY always yields exactly one row,
			// so GetQueryRow succeeds, and total is DBNull when nothing matches. Example: days 1
			// to 31 cover day 1 and day 31.
			string command = "SELECT  SUM(accounttransactions.amount) AS total FROM accounttransactions";
			command += " INNER JOIN transactions ON accounttransactions.transactionid = transactions.id";
			command += " WHERE (transactions.beneficiaryid = " + pBeneficiaryId + ") AND (transactions.year = " + pYear + ")";
			command += " AND (transactions.name = '" + EscapeSqlString(pAccountname) + "')";
			command += " AND (accounttransactions.inbook = 1)";
			command += " AND (transactions.dayofyear >= "+ pFromDay + ") AND (transactions.dayofyear <= " + pToDay + ")";

			return (GetQueryRow(DataInfo.TABLE_TRANSACTION_BYNAME_TOTAL_AMOUNT, command));
		}

		public DataRowCollection SelectAccountSpecifications(long pBeneficiaryId, long pYear, long pFromDay, long pToDay, string pAccountName, string pColumns)
		{
			// Same filter as the total above, but returns the individual rows ordered by day.
			string command = "SELECT " + pColumns + " FROM accounttransactions INNER JOIN transactions ON ";
			command += "accounttransactions.transactionid = transactions.id";
			command += " WHERE  (transactions.year = " + pYear + ") ";
			command += " AND (accounttransactions.inbook = 1) ";
			command += " AND (transactions.beneficiaryid = " + pBeneficiaryId + ") AND (transactions.name ='" + EscapeSqlString(pAccountName) + "') AND ";
			command += "  (transactions.dayofyear >= " + pFromDay + " AND transactions.dayofyear <= " + pToDay + ")";
			command += " ORDER BY transactions.dayofyear";

			return (GetQueryRows(DataInfo.TABLE_ACCOUNTSPECIFICATION, command));
		}

		public DataRowCollection SelectAccountTransactionsAndTransactions(long accountId, string columns)
		{
			// Uses an implicit join through the WHERE clause; only account rows whose transaction
			// still exists come back.
			return GetQueryRows(DataInfo.TABLE_ACCOUNTTRANSACTIONS, "SELECT " + columns + " FROM accounttransactions AS _at, transactions as _t WHERE _at.accountid=" + accountId + " AND _at.transactionid=_t.id ORDER BY _t.dayofyear, _t.name");
		}
		public DataRowCollection SelectAccountTransactionsAndTransactions(long beneficiaryId, long year, string columns)
		{
			// An empty amount condition means no inbook or amount filter, and no grouping.
			return (SelectAccountTransactionsAndTransactions(beneficiaryId, year, "", false, columns));
		}
		public DataRowCollection SelectAccountTransactionsAndTransactions(long beneficiaryId, long year,
			long fromDay, long toDay, string columns, bool orderByName)
		{
			// Delegates to the period query with no amount filter.
			return (SelectAccountTransactionsAndTransactionsByPeriod(beneficiaryId, year,
				fromDay, toDay, "", columns, orderByName));
		}

		public DataRowCollection SelectAccountTransactionsAndTransactions(long beneficiaryId, long year, string amountCondition, string columns)
		{
			return SelectAccountTransactionsAndTransactions(beneficiaryId, year, amountCondition, false, columns);
		}

		public DataRowCollection SelectAccountTransactionsAndTransactions(long beneficiaryId, long year, string amountCondition, bool groupByName, string columns)
		{
			// A non-empty amountCondition is appended after "_at.amount ", so "> 0" adds "AND
			// _at.inbook=1 AND _at.amount > 0"; an empty one also keeps rows not in the book.
			// groupByName collapses the result to one row per transaction name.
			return GetQueryRows(DataInfo.TABLE_ACCOUNTTRANSACTIONS, "SELECT " + columns + " FROM accounttransactions AS _at, transactions as _t WHERE _at.beneficiaryid=" + beneficiaryId + " AND _at.year=" + year + " AND _at.transactionid=_t.id" + (amountCondition != "" ? " AND _at.inbook=1 AND _at.amount " + amountCondition : "") + (groupByName ? " GROUP BY _t.name ORDER BY _t.name,_t.verificationno" : " ORDER BY _t.dayofyear,_t.verificationno, _t.name"));
		}
		/*
		 * Collect all transactions for beneficiary and year within the specified time period
		 */
		public DataRowCollection SelectAccountTransactionsAndTransactionsByPeriod(long beneficiaryId, long year
			, long fromDay, long toDay, string amountCondition, string columns, bool orderByName)
		{

			// Both sort orders refer to an alias accountname, so columns must produce it, e.g.
			// "_acc.name AS accountname"; without it SQLite rejects the query.
			string sortOrder = "_t.dayofyear,_t.verificationno, accountname DESC"; 
			if (orderByName == true)
				sortOrder = "accountname DESC, _t.dayofyear,_t.verificationno, _t.name";
			
			// The inner join with accounts drops account rows whose account no longer exists; the
			// day range is inclusive at both ends.
			return GetQueryRows(DataInfo.TABLE_ACCOUNTTRANSACTIONS_AND_ACCOUNTNAMES,
			  "SELECT " + columns + "  FROM  accounttransactions _at " +
				"INNER JOIN  transactions _t ON _at.transactionid = _t.id " +
				"AND _at.transactionid = _t.id " +
				"INNER JOIN accounts _acc ON _acc.id = _at.accountid " +
				" WHERE  (_at.beneficiaryid = " + beneficiaryId + ") AND (_at.year =" + year + ") " +
				"AND (_t.dayofyear >=" + fromDay + ") AND (_t.dayofyear <= " + toDay + ") " +
				"AND _at.transactionid=_t.id" + (amountCondition != "" ? " AND _at.inbook=1 AND _at.amount " + amountCondition : "") + "  ORDER BY " + sortOrder);
		}
		
		public DataRowCollection SelectTransactions(long beneficiaryId, long year, string columns)
		{
			return GetQueryRows(DataInfo.TABLE_TRANSACTIONS, "SELECT " + columns + " FROM transactions WHERE beneficiaryid=" + beneficiaryId + " AND year=" + year + " ORDER BY dayofyear");
		}

		
		public DataRowCollection SelectTransactions(string columns)
		{
			// No filter: every transaction of every beneficiary and year.
			return GetQueryRows(DataInfo.TABLE_TRANSACTIONS, "SELECT " + columns + " FROM transactions");
		}
		
		public DataRow SelectTransaction(long transactionId, string columns)
		{
			return GetQueryRow(DataInfo.TABLE_TRANSACTIONS, "SELECT " + columns + " FROM transactions WHERE id=" + transactionId);
		}

		
		public DataRowCollection SelectAnnualNotes(long beneficiaryId, long year, string columns)
		{
			// LIMIT 1 gives at most one note row per beneficiary and year.
			return GetQueryRows(DataInfo.TABLE_ANNUALNOTES, "SELECT " + columns + " FROM annualnotes WHERE beneficiaryId=" + beneficiaryId + " AND year=" + year + " LIMIT 1");
		}
		
		public DataRowCollection SelectAnnualNoteScalar(long beneficiaryId, long year, string expression)
		{
			// Returns rows rather than a number; the expression is evaluated against at most one
			// note row.
			return GetQueryRows(DataInfo.TABLE_ANNUALNOTES, "SELECT " + expression + " FROM annualnotes WHERE beneficiaryId=" + beneficiaryId + " AND year=" + year + " LIMIT 1");
		}

        public DataRow SelectIncome(long pIncomeId)
        {
        	return GetQueryRow(DataInfo.TABLE_INCOMES, "SELECT * FROM incomes WHERE id=" + pIncomeId);
        }
        
		public DataRowCollection SelectIncomes()
		{
			return GetQueryRows(DataInfo.TABLE_INCOMES, "SELECT * FROM incomes ORDER BY incomename asc");
		}
		
		public DataRowCollection SelectIncomes(long pBeneficiaryId)
		{
			// Includes rows tied to this beneficiary and rows shared by all: for beneficiary 7,
			// rows with extra1 equal to 7, NULL or empty text.
			return GetQueryRows(DataInfo.TABLE_INCOMES, "SELECT * FROM incomes WHERE (extra1 = " + pBeneficiaryId + ") OR (extra1 IS NULL) OR (extra1='')" + " ORDER BY incomename");
		}

		public long SelectIncomeScalar(string expression)
		{
			return GetQueryScalarAsLong(DataInfo.TABLE_INCOMES, "SELECT " + expression + " FROM incomes ORDER BY incomename");
		}

		public DataRow SelectExpense(long pExpenseId)
		{
			return GetQueryRow(DataInfo.TABLE_EXPENSES, "SELECT * FROM expenses WHERE id=" + pExpenseId);
		}
		
		public DataRowCollection SelectExpenses()
		{
			return GetQueryRows(DataInfo.TABLE_EXPENSES, "SELECT * FROM expenses ORDER BY expensename asc");
		}
		
		public DataRowCollection SelectExpenses(long pBeneficiaryId)
		{
			// Same rule as for incomes: this beneficiary's expense names plus the shared ones.
			return GetQueryRows(DataInfo.TABLE_EXPENSES, "SELECT * FROM expenses WHERE (extra1 = " + pBeneficiaryId + ") OR (extra1 IS NULL) OR (extra1='')" + " ORDER BY expensename");
		}

		public long SelectExpenseScalar(string expression)
		{
			return GetQueryScalarAsLong(DataInfo.TABLE_EXPENSES, "SELECT " + expression + " FROM expenses ORDER BY expensename");
		}

        public DataRow SelectAttachment(long pAttachmentId, string columns)
        {
        	return GetQueryRow(DataInfo.TABLE_ATTACHMENT, "SELECT " + columns + " FROM attachments WHERE id=" + pAttachmentId);
        }

        public DataRowCollection SelectAttachments(long beneficiaryId, long year, string columns)
        {
        	return GetQueryRows(DataInfo.TABLE_ATTACHMENT, "SELECT " + columns + " FROM attachments WHERE beneficiaryid=" + beneficiaryId + " AND year=" + year + " ORDER BY attachmentno");
        }

        public object GetNextAttachmentNo(long pBeneficiaryId, long pYear)
        {
        	// Example: attachment numbers 1, 2 and 5 give 6. With no attachments for that
        	// beneficiary and year, MAX returns NULL, so the result is DBNull and the caller picks
        	// the first number.
        	return GetQueryScalarAsObject(DataInfo.TABLE_ATTACHMENT, "SELECT MAX(cast(attachmentno as int)+1) AS nextattachmentid FROM attachments WHERE beneficiaryid = " + pBeneficiaryId + " AND year=" + pYear);
        }

        public DataRow SelectSetting(long pSettingId)
        {
        	// Matches on rowid, which equals id because id is declared INTEGER PRIMARY KEY.
        	return GetQueryRow(DataInfo.TABLE_SETTINGS, "SELECT * FROM settings WHERE rowid=" + pSettingId);
        }

        public string GetSettingValue(string pSettingName)
        {
            // Returns null when no setting has that name, and the first match's value when several
            // do.
            return GetQueryString(DataInfo.TABLE_SETTINGS, "SELECT value FROM settings WHERE settingname='" + EscapeSqlString(pSettingName) + "'");
        }

        public DataRowCollection SelectSettings()
        {
        	return GetQueryRows(DataInfo.TABLE_SETTINGS, "SELECT * FROM settings ORDER BY settingname asc");
        }

        public object GetHighestVerificationNo(long pBeneficiaryId, long pYear, string pTableName)
        {
            // Select highest verification id from table and add one, ok for transactions and accounttransactions
            return GetQueryScalarAsObject(DataInfo.TABLE_TRANSACTIONS, "SELECT MAX(cast(verificationno as int)+1) AS lastverificationno FROM " + pTableName + " WHERE " +
                " beneficiaryid = " + pBeneficiaryId + " AND year=" + pYear);
        }

		// Get transactions with a positive amount
		[Obsolete("Används EJ i ver 2009.0", true)]
		public DataRowCollection SelectTransactions_AllIncome(string columns)
		{
			return GetQueryRows(DataInfo.TABLE_TRANSACTIONS, "SELECT transactions.id, transactions.beneficiaryid, transactions.year, transactions.dayofyear,"
			                    + " transactions.name, transactions.verificationno FROM transactions"
			                    + " INNER JOIN accounttransactions ON transactions.id = accounttransactions.id WHERE (accounttransactions.amount > 0) "
			                    + " ORDER BY name");
		}

		// Get transactions with a negative amount
		[Obsolete("Används EJ i ver 2009.0", true)]
		public DataRowCollection SelectTransactions_AllExpense(string columns)
		{
			return GetQueryRows(DataInfo.TABLE_TRANSACTIONS, "SELECT transactions.id, transactions.beneficiaryid, transactions.year, transactions.dayofyear,"
			                    + " transactions.name, transactions.verificationno FROM transactions"
			                    + " INNER JOIN accounttransactions ON transactions.id = accounttransactions.id WHERE (accounttransactions.amount < 0) "
			                    + " ORDER BY name");
		}
		
		/// <summary>
		/// Each Create method returns a new, detached row in the Added state with all values
		/// DBNull; filling it and passing it to the matching Update method inserts it.
		/// </summary>
		public DataRow CreateTrustee()
		{
			return CreateRow(DataInfo.TABLE_TRUSTEES);
		}
		
		public DataRow CreateBeneficiary()
		{
			return CreateRow(DataInfo.TABLE_BENEFICIARIES);
		}

		public DataRow CreateYear()
		{
			return CreateRow(DataInfo.TABLE_YEARS);
		}
		
		public DataRow CreateAccount()
		{
			return CreateRow(DataInfo.TABLE_ACCOUNTS);
		}

		public DataRow CreateAccountTransaction()
		{
			return CreateRow(DataInfo.TABLE_ACCOUNTTRANSACTIONS);
		}

		public DataRow CreateTransaction()
		{
			return CreateRow(DataInfo.TABLE_TRANSACTIONS);
		}

		public DataRow CreateAnnualNote()
		{
			return CreateRow(DataInfo.TABLE_ANNUALNOTES);
		}

        public DataRow CreateIncomeValue()
        {
        	return CreateRow(DataInfo.TABLE_INCOMES);
        }

        public DataRow CreateIncomeValue(long pBeneficiaryId)
        {
            return CreateRow(DataInfo.TABLE_INCOMES);
        }

        public DataRow CreateExpenseValue()
        {
        	return CreateRow(DataInfo.TABLE_EXPENSES);
        }

        public DataRow CreateExpenseValue(long pBeneficiaryId)
        {
            return CreateRow(DataInfo.TABLE_EXPENSES);
        }

        public DataRow CreateSetting()
        {
        	return CreateRow(DataInfo.TABLE_SETTINGS);
        }


		public DataRow CreateAttachment()
		{
			return CreateRow(DataInfo.TABLE_ATTACHMENT);
		}
		
		/**
		 * For support of dependants attached to a Beneficiary
		 */
		public DataRow CreateDependant() 
		{
			return CreateRow(DataInfo.TABLE_DEPENDANTS);
		}

		// Returnerar 0 vid update, senare returneras nyskapat id
		public long UpdateTrustee(DataRow row)
		{
			// Returns the id as decided by UpdateRow: the row's own id when it has an id column,
			// otherwise LastInsertId.
			return UpdateRow(mTrusteeAdapter, DataInfo.TABLE_TRUSTEES, row);
		}
		
		// Returnerar nyskapat id
		public long UpdateBeneficiary(DataRow row)
		{
			return UpdateRow(mBeneficiaryAdapter, DataInfo.TABLE_BENEFICIARIES, row);
		}
		
		public long UpdateYear(DataRow row)
		{
			return UpdateRow(mYearAdapter, DataInfo.TABLE_YEARS, row);
		}
		
		// Returnerar nyskapat id
		public long UpdateAccount(DataRow row)
		{
			return UpdateRow(mAccountAdapter, DataInfo.TABLE_ACCOUNTS, row);
		}
		
		public long UpdateAccountTransaction(DataRow row)
		{
			return UpdateRow(mAccountTransactionAdapter, DataInfo.TABLE_ACCOUNTTRANSACTIONS, row);
		}
		
		// Returnerar nyskapat id
		public long UpdateTransaction(DataRow row)
		{
			return UpdateRow(mTransactionAdapter, DataInfo.TABLE_TRANSACTIONS, row);
		}
		
		public long UpdateAnnualNote(DataRow row)
		{
			return UpdateRow(mAnnualNoteAdapter, DataInfo.TABLE_ANNUALNOTES, row);
		}

		public void SetDefaultAccount(long pAccountId, long pBeneficiaryId)
		{
			// Clears the flag on every type-0 account of the beneficiary except the given one,
			// across all years; it does not set the given account's flag. It runs as its own
			// transaction, or inside the caller's if one is open.
			RunSqlCommand("UPDATE accounts SET defaultaccount = '' WHERE (type = '0') AND (beneficiaryid=" + pBeneficiaryId + ") AND (id <> "+ pAccountId +")",true);
		}

		// Returnerar 0 vid update, senare returneras nyskapat id
		public long UpdateExpense(DataRow row)
		{
			return UpdateRow(mExpenseAdapter, DataInfo.TABLE_EXPENSES, row);
		}
		
		// Returnerar nyskapat id
		public long UpdateIncome(DataRow row)
		{
			return UpdateRow(mIncomeAdapter, DataInfo.TABLE_INCOMES, row);
		}

		// Updaterar attachments returnerar nyskapat id
		public long UpdateAttachment(DataRow row)
		{
			return UpdateRow(mAttachmentAdapter, DataInfo.TABLE_ATTACHMENT, row);
		}

		public string UpdateSetting(DataRow row)
		{
		    // Returns the setting name when exactly one row was inserted or updated, otherwise "".
		    // Reading row["settingname"] happens outside UpdateRow's try, so a row without that
		    // column throws unwrapped.
		    return UpdateRow(mSettingAdapter, DataInfo.TABLE_SETTINGS, row, row["settingname"].ToString());
		}

		// Uppdaterar hdependants returnerar nyskapat id vid insert
		public long UpdateDependant(DataRow row)
		{
			return UpdateRow(mDependantsAdapter, DataInfo.TABLE_DEPENDANTS, row);
		}

		/// <summary>
		/// All of the beneficiary's rows are removed in one transaction, so a failure part way
		/// leaves nothing deleted.
		/// </summary>
		public void DeleteBeneficiary(long id)
		{
			try
			{
				// Begin sits inside the try so that any failure, including one in Begin, leads to
				// Rollback.
				Begin();

				DeleteRows(DataInfo.TABLE_BENEFICIARIES, "id=" + id);

				DeleteRows(DataInfo.TABLE_YEARS, "beneficiaryid=" + id);

				DeleteRows(DataInfo.TABLE_TRANSACTIONS, "beneficiaryid=" + id);

				DeleteRows(DataInfo.TABLE_ACCOUNTTRANSACTIONS, "beneficiaryid=" + id);

				DeleteRows(DataInfo.TABLE_ACCOUNTS, "beneficiaryid=" + id);

				DeleteRows(DataInfo.TABLE_ANNUALNOTES, "beneficiaryid=" + id);

				// Year 0 removes the dependants and attachments of every year.
				DeleteRows(DataInfo.TABLE_DEPENDANTS, id, 0);

				DeleteRows(DataInfo.TABLE_ATTACHMENT, id, 0);

				Commit();
			}
			catch (Exception e)
			{
				try
				{
					Rollback();
				}
				catch (Exception rollbackException)
				{
					throw new DataAccessException("Kunde inte ta bort huvudman (" + rollbackException.Message + ")", e);
				}

				throw new DataAccessException("Kunde inte ta bort huvudman", e);
			}
		}
		
		public void DeleteYear(long beneficiaryId, long year)
		{
			try
			{
				// One condition is shared by all tables that hold a beneficiary id and a year;
				// dependants have no year and are kept.
				string where = "beneficiaryid=" + beneficiaryId + " AND year=" + year;

				Begin();

				DeleteRows(DataInfo.TABLE_YEARS, where);

				DeleteRows(DataInfo.TABLE_TRANSACTIONS, where);

				DeleteRows(DataInfo.TABLE_ACCOUNTTRANSACTIONS, where);

				DeleteRows(DataInfo.TABLE_ACCOUNTS, where);

				DeleteRows(DataInfo.TABLE_ANNUALNOTES, where);

				DeleteRows(DataInfo.TABLE_ATTACHMENT, beneficiaryId, year);

				Commit();
			}
			catch (Exception e)
			{
				try
				{
					Rollback();
				}
				catch (Exception rollbackException)
				{
					throw new DataAccessException("Kunde inte ta bort årsräkning (" + rollbackException.Message + ")", e);
				}

				throw new DataAccessException("Kunde inte ta bort årsräkning", e);
			}
		}
		
		public void DeleteAccount(long id)
		{
			try
			{
				Begin();

				// This query must run before the deletes. For each transaction booked on this
				// account, rcount counts its rows on other accounts. Example: transaction 10
				// booked on accounts 3 and 4 gives rcount 1 when account 3 is deleted, so it is
				// kept; transaction 11 booked only on account 3 gives 0 and is deleted below.
				DataRowCollection rows = GetQueryRows(DataInfo.TABLE_TRANSACTIONS, "SELECT count(_at2.id) AS rcount, _t.id AS id FROM accounttransactions AS _at, transactions AS _t LEFT JOIN accounttransactions AS _at2 ON (_at2.transactionid=_t.id AND _at2.accountid!=_at.accountid) WHERE _at.accountid=" + id + " AND _t.id=_at.transactionid GROUP BY _t.id");
				
				DeleteRows(DataInfo.TABLE_ACCOUNTS, "id=" + id);
				
				DeleteRows(DataInfo.TABLE_ACCOUNTTRANSACTIONS, "accountid=" + id);
				
				// The rows were read into memory before the deletes, so they still describe the
				// state before this transaction.
				foreach (DataRow row in rows)
				{
					if (Convert.ToInt64(row["rcount"]) == 0)
					{
						DeleteRows(DataInfo.TABLE_TRANSACTIONS, "id=" + row["id"]);
					}
				}

				Commit();
			}
			catch (Exception e)
			{
				try
				{
					Rollback();
				}
				catch (Exception rollbackException)
				{
					throw new DataAccessException("Kunde inte ta bort konto (" + rollbackException.Message + ")", e);
				}

				throw new DataAccessException("Kunde inte ta bort konto", e);
			}
		}
		
		public void DeleteTransaction(long id)
		{
			try
			{
				Begin();
				
				// Removes the transaction and all its account rows together, so no account row
				// points to a missing transaction.
				DeleteRows(DataInfo.TABLE_TRANSACTIONS, "id=" + id);
				DeleteRows(DataInfo.TABLE_ACCOUNTTRANSACTIONS, "transactionid=" + id);
				
				Commit();
			}
			catch (Exception e)
			{
				try
				{
					Rollback();
				}
				catch (Exception rollbackException)
				{
					throw new DataAccessException("Kunde inte ta bort transaktion (" + rollbackException.Message + ")", e);
				}
				
				throw new DataAccessException("Kunde inte ta bort transaktion", e);
			}
		}
		
		public void DeleteAccountTransaction(long id)
		{
			try
			{
				// Because Begin does nothing while a transaction is open, this Commit also ends
				// any transaction the caller began.
				Begin();
				
				DeleteRows(DataInfo.TABLE_ACCOUNTTRANSACTIONS, "id=" + id);
				
				Commit();
			}
			catch (Exception e)
			{
				try
				{
					Rollback();
				}
				catch (Exception rollbackException)
				{
					throw new DataAccessException("Kunde inte ta bort kontotransaktion (" + rollbackException.Message + ")", e);
				}
				
				throw new DataAccessException("Kunde inte ta bort kontotransaktion", e);
			}
		}

		public void DeleteIncome(long id)
		{
			try
			{
				Begin();
				
				DeleteRows(DataInfo.TABLE_INCOMES, "id=" + id);
				
				Commit();
			}
			catch (Exception e)
			{
				try
				{
					Rollback();
				}
				catch (Exception rollbackException)
				{
					throw new DataAccessException("Kunde inte ta bort inkomst (" + rollbackException.Message + ")", e);
				}
				
				throw new DataAccessException("Kunde inte ta bort inkomst", e);
			}
		}
		
		public void DeleteExpense(long id)
		{
			try
			{
				Begin();
				
				DeleteRows(DataInfo.TABLE_EXPENSES, "id=" + id);
				
				Commit();
			}
			catch (Exception e)
			{
				try
				{
					Rollback();
				}
				catch (Exception rollbackException)
				{
					throw new DataAccessException("Kunde inte ta bort utgiftspost (" + rollbackException.Message + ")", e);
				}
				
				throw new DataAccessException("Kunde inte ta bort utgiftspost", e);
			}
		}

        public void DeleteSetting(string pSettingName)
        {
            try
            {
                Begin();
                // Removes every row with that setting name, not just the first one.
                DeleteRows(DataInfo.TABLE_SETTINGS, "settingname='" + EscapeSqlString(pSettingName) + "'");
                Commit();
            }
            catch (Exception e)
            {
                try
                {
                    Rollback();
                }
                catch (Exception rollbackException)
                {
                    throw new DataAccessException("Kunde inte ta bort inställning värde (" + rollbackException.Message + ")", e);
                }

                throw new DataAccessException("Kunde inte ta bort inställningvärde", e);
            }
        }

        public void DeleteAttachment(long pAttachmentId)
        {
            try
            {
                Begin();

                DeleteRows(DataInfo.TABLE_ATTACHMENT, "id=" + pAttachmentId);

                Commit();
            }
			catch (Exception e)
			{
				try
				{
					Rollback();
				}
				catch (Exception rollbackException)
				{
					throw new DataAccessException("Kunde inte ta bort bilaga (" + rollbackException.Message + ")", e);
				}
				
				throw new DataAccessException("Kunde inte ta bort bilaga", e);
			}
		}

		public void DeleteDependant(long pDependantId)
		{
			try
			{
				Begin();
				
				DeleteRows(DataInfo.TABLE_DEPENDANTS, "id=" + pDependantId);
				
				Commit();
			}
			catch (Exception e)
			{
				try
				{
					Rollback();
				}
				catch (Exception rollbackException)
				{
					throw new DataAccessException("Kunde inte ta bort anhörig (" + rollbackException.Message + ")", e);
				}
				
				throw new DataAccessException("Kunde inte ta bort anhörig", e);
			}
		}

        /// <summary>
        /// SQLite rejects VACUUM inside an open transaction, so this must not run between Begin and
        /// Commit.
        /// </summary>
        public void Compact()
        {
            try
            {
                SQLiteCommand command = mConnection.CreateCommand();
                command.CommandText = "VACUUM";
                command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new DataAccessException("Kunde inte kompaktera databas", e);
            }
        }

        public void Copy(string toFileName)
        {
            try
            {
                // Copies the file while the connection stays open and overwrites any existing
                // target.
                File.Copy(mDataBasePath, toFileName, true);
            }
            catch (Exception e)
            {
                throw new DataAccessException("Kunde inte kopiera databas", e);
            }
        }

        /// <summary>
        /// The current file is renamed to its path plus "replaced" (data.db becomes
        /// data.dbreplaced), the new file is copied in, opened and tested, and the renamed file is
        /// deleted only after that. The path is captured first because Disconnect clears it.
        /// </summary>
        public void Replace(string fromFileName)
        {
            bool databaseReplaced = false;
            string tempFileName = mDataBasePath + "replaced";
            string toFileName = mDataBasePath;

            try
            {
                Disconnect();

                if (File.Exists(tempFileName))
                {
                    File.Delete(tempFileName);
                }

                File.Move(toFileName, tempFileName);
                // From this point the original is set aside, so the catch block must put it back;
                // a failure before this point leaves the file in place but the connection closed.
                databaseReplaced = true;

                File.Copy(fromFileName, toFileName, true);
                Connect(toFileName);
                Test();

                databaseReplaced = false;

                File.Delete(tempFileName);
            }
            catch (Exception e)
            {
                if (databaseReplaced && File.Exists(tempFileName))
                {
                    try
                    {
                        Disconnect();

                        // The copied-in file is removed first, because File.Move fails when the
                        // target exists.
                        if (File.Exists(toFileName))
                        {
                            File.Delete(toFileName);
                        }

                        File.Move(tempFileName, toFileName);
                        Connect(toFileName);
                    }
                    catch (Exception rollbackException)
                    {
                        throw new DataAccessException("Kunde inte byta databas (" + rollbackException.Message + ")", e);
                    }
                }

                throw new DataAccessException("Kunde inte byta databas", e);
            }
        }

        /// <summary>
        /// Copy, connect, test, then delete the old file; the old path is captured before
        /// Disconnect clears it. Any failure reconnects to the old file, which still exists because
        /// the delete is the last step.
        /// </summary>
        public void Move(string toFileName)
        {
            string fromFileName = mDataBasePath;

            try
            {
                Disconnect();

                File.Copy(fromFileName, toFileName, true);
                Connect(toFileName);
                Test();

                File.Delete(fromFileName);
            }
            catch (Exception e)
            {
                try
                {
                    Connect(fromFileName);
                }
                catch (Exception rollbackException)
                {
                    throw new DataAccessException("Kunde inte flytta databas (" + rollbackException.Message + ")", e);
                }

                throw new DataAccessException("Kunde inte flytta databas", e);
            }
        }

        /// <summary>
        /// Connect closes the current database itself. A path that does not exist creates a new
        /// database with the full schema and seed rows, which then passes Test. On failure the
        /// previous path is reopened.
        /// </summary>
        public void SwitchDataBase(string dataBasePath)
        {
            string currentDataBasePath = mDataBasePath;

            try
            {
                Connect(dataBasePath);
                Test();
            }
            catch (Exception e)
            {
                try
                {
                    Connect(currentDataBasePath);
                }
                catch (Exception rollbackException)
                {
                    throw new DataAccessException("Kunde inte välja databas (" + rollbackException.Message + ")", e);
                }

                throw new DataAccessException("Kunde inte välja databas", e);
            }
        }

        /// <summary>
        /// Reads both core tables; a missing or unreadable table throws DataAccessException, and
        /// that exception is what triggers the restore steps in Replace, Move and SwitchDataBase.
        /// </summary>
        private void Test()
        {
            // Test query
            SelectTrustees("*");

            // Test query
            SelectBeneficiaries("*");
        }

		public long LastInsertId
		{
			get
			{
				// last_insert_rowid is per connection, so after an adapter insert on mConnection
				// it gives that row's id; it is 0 when this connection has inserted nothing.
				return GetQueryScalarAsLong(DataInfo.TABLE_NONE, "SELECT LAST_INSERT_ROWID()");
			}
		}

		public string Version
		{
			get
			{
				// Prefixes the text that SQLite reports for its library version.
				return "SQLite " + GetQueryString(DataInfo.TABLE_NONE, "SELECT SQLITE_VERSION(*)");
			}
		}

        public string GetAllTableNames()
        {
            string tableNames = "";
            // sqlite_master lists every table in the file, including any created outside
            // InitializeTables.
            DataRowCollection tableNamesRow = GetQueryRows(DataInfo.TABLE_NONE, "SELECT name FROM sqlite_master WHERE type='table'");
            foreach (DataRow rowobject in tableNamesRow)
            {
				// Every row comes from a table named after DataInfo.TABLE_NONE, so names are
				// listed only when that name reads "none" in any case; otherwise the result is
				// empty. Each name is followed by a newline.
				if (rowobject.Table.TableName.ToLower() == "none")
					tableNames = tableNames + rowobject[0].ToString() + System.Environment.NewLine;
            }

            return tableNames;
        }

        public bool CheckIfTableExists(string pTableName)
        {
            DataRowCollection tableNamesRow = GetQueryRows(DataInfo.TABLE_NONE, "SELECT name FROM sqlite_master WHERE type='table'");
            foreach (DataRow rowobject in tableNamesRow)
            {
            	if (rowobject.Table.TableName.ToLower() == "none")
					if (rowobject[0].ToString() == pTableName)
                    	return true;
            }
            return false;
        }
	}
}
