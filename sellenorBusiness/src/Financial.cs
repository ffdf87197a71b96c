/*
 * Fills report templates with bookkeeping data for one beneficiary and year, and wraps data-layer
 * calls for dependants, attachments, incomes, book entries and annual notes. PrintBusiness scans a
 * template for tags of the form <prefix:name>, asks GetData for each tag's value, and turns each
 * tablerow block into one copy per row returned by GetDataRows. The trustee, beneficiary, sum and
 * year rows are cached in fields while a template is filled, and Reset clears them when a fill
 * succeeds. The other classes each hold a DataManager plus ids from their constructors, forward
 * one call per member, and rethrow any failure as a BusinessException with a Swedish action label.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;

using sellenor.Data;
using sellenor.Utilities;



namespace sellenor.Business
{
	/// <summary>
	/// Each instance serves one beneficiary and year. The day range and account name are fixed at
	/// construction, though Year, StartDay and EndDay can be changed later through the properties.
	/// </summary>
	public class PrintBusiness
	{
		#region Instance variables

		readonly string				mAccountName;
		readonly long				mBeneficiaryId;
		readonly DataManager		mDataManager;

		/// <summary>
		/// These four rows are loaded lazily on the first tag that needs them and then reused for
		/// every later tag in the same fill, so each query runs once per document.
		/// </summary>
		DataRow						mBeneficiaryRow		= null;
		/// <summary>
		/// The day range is in day-of-year numbers. The constructors that take no range leave both
		/// ends at 0.
		/// </summary>
		long						mFromDay;
		DataRow						mSumRow				= null;
		long						mToDay;
		DataRow						mTrusteeRow			= null;
		long						mYear;
		DataRow						mYearRow			= null;
        bool mIsLocked = false;

		#endregion


		#region Default helpers

		/// <summary>
		/// Clears the cached rows so the next fill reads current data. Setting Year or the day
		/// range does not clear them.
		/// </summary>
		void Reset()
		{
			mTrusteeRow				= null;
			mBeneficiaryRow			= null;
			mSumRow					= null;
			mYearRow				= null;
		}


		static string GetEscapedText(string text)
		{
			// For a 10-character input this gives a capacity of 12. The builder still grows if
			// escapes need more room.
			StringBuilder	stb		= new StringBuilder(text.Length * 6 / 5); // Add 20% space for some overhead.

			foreach (char c in text)
			{
				// Replace carriage returns with line breaks.
				if (c == '\r')
				{
					stb.Append(@"\line ");
					continue;
				}
				
				// Don't add this.
				if (c == '\n')
					continue;
				
				// Escape any characters that'd be taken as tags.
				if (c < 32 || c >= 128 && c <= 255 || c == '\\' || c == '{' || c == '}')
				{
					// For example, 'é' (233) becomes \'E9, '{' becomes \'7B, and a tab (9) becomes
					// \'09.
					stb.Append(@"\'");
					stb.Append(Convert.ToInt32(c).ToString("X2"));
					continue;
				}

				// Add character as unicode.
				if (c > 255)
				{
					stb.Append(@"\uc0\u");
					stb.Append(Convert.ToInt32(c).ToString());
					stb.Append(" ");
					continue;
				}

				// Add character as is.
				stb.Append(c);
			}
			
			return stb.ToString();
		}


		/// <summary>
		/// Used for tags outside table rows. With no row, any row-based prefix throws.
		/// </summary>
		string GetData(string prefix, string name)
		{
			return GetData(prefix, name, null);
		}


		/// <summary>
		/// Resolves one tag to display text by switching on the prefix and then, for some prefixes,
		/// on the name. Record prefixes read column name from a cached or freshly queried row, row
		/// prefixes read it from the passed row, and UserUtility formats every column value using
		/// the year.
		/// </summary>
		string GetData(string prefix, string name, DataRow row)
		{
			DataRow			dataRow;

			switch (prefix)
			{
				case "printspecial":
					switch (name)
					{
						case "fromdate":
							// Turns day-of-year numbers into date text. With the range left at 0,
							// day 0 is what gets passed.
							return CalenderUtility.GetDateFromYearAndDay((int) mYear, (int) mFromDay);

						case "todate":
							return CalenderUtility.GetDateFromYearAndDay((int) mYear, (int) mToDay);

						case "accountname":
							return mAccountName;

						case "accounttransactionsummary":
							// Totals the transactions of one named account within the day range
							// and formats the "total" column as an amount.
							dataRow	= mDataManager.SelectTransaction_ByName_TotalAmount(mBeneficiaryId, mAccountName, mYear, mFromDay, mToDay);
							return UserUtility.GetPresentationStringValue("amount", dataRow["total"], mYear);

						case "printoutdate":
							// Gives a fixed Swedish label followed by DateTime.Now, which string
							// concatenation formats in the current culture.
							return "Utskriven - " + DateTime.Now;

						default:
							return "";
					}


				case "trustee":
					// With no trustee stored, a freshly created row is used, so trustee tags print
					// whatever values that new row holds.
					if (mTrusteeRow == null)
					{
						DataRowCollection trustees	= mDataManager.SelectTrustees("*");

						if (trustees.Count == 0)
							mTrusteeRow	= mDataManager.CreateTrustee();
						else
							mTrusteeRow	= trustees[0];
					}

					return UserUtility.GetPresentationStringValue(name, mTrusteeRow[name], mYear);

				
				case "beneficiary":
					// The beneficiary row is cached after the first beneficiary tag.
					if (mBeneficiaryRow == null)
						mBeneficiaryRow = mDataManager.SelectBeneficiary(mBeneficiaryId, "*");

					return UserUtility.GetPresentationStringValue(name, mBeneficiaryRow[name], mYear);

				
				case "annualnote":
					// Not cached: every annualnote tag queries again. With no note for the year, a
					// freshly created row is used.
					DataRowCollection	rows		= mDataManager.SelectAnnualNotes(mBeneficiaryId, mYear, "*");
					DataRow				annualRow;

					if (rows.Count == 0)
						annualRow	= mDataManager.CreateAnnualNote();
					else
						annualRow	= rows[0];

					return UserUtility.GetPresentationStringValue(name, annualRow[name], mYear);

				
				case "sum":
					// Builds one row of year totals in SQL. Income and expense sum the positive
					// and negative in-book transaction amounts. For account types 0, 1 and 2,
					// closed accounts (with an ending balance) add their ending balance and others
					// add their starting balance. Type 0 also adds the transactions of accounts
					// with no ending balance. Derived columns combine these, so monetaryAssets
					// 500, otherAssets 200 and debt 100 give allAssets 700 and yield 600.
					if (mSumRow == null)
						mSumRow	= mDataManager.SelectColumns(mBeneficiaryId, mYear, "*, "
							+ "monetaryAssets + otherAssets AS allAssets, "
							+ "monetaryAssets + otherAssets - debt AS yield, "
							+ "monetaryAssets + otherAssets - debt - expense AS expenseAndYield, "
							+ "startingMonetaryAssets + income AS startingMonetaryAssetsAndIncome, "
							+ "monetaryAssets - expense AS monetaryAssetsAndExpense, "
							+ "monetaryAssets - startingMonetaryAssets AS monetaryAssetsChange, "
							+ "otherAssets - startingOtherAssets AS otherAssetsChange, "
							+ "debt - startingDebt AS debtChange "
							+ @"FROM ((SELECT total(amount) AS income FROM accounttransactions WHERE beneficiaryid=@beneficiaryId AND year=@year AND amount>0 AND inbook=1), "
							+ "(SELECT total(amount) AS expense FROM accounttransactions WHERE beneficiaryid=@beneficiaryId AND year=@year AND amount<0 AND inbook=1), "
							+ "(SELECT (SELECT total(_a.endingbalance) FROM accounts AS _a WHERE _a.endingbalance NOTNULL AND _a.beneficiaryid=@beneficiaryId AND _a.year=@year AND _a.type=0) "
							+ "+ (SELECT total(_a.startingbalance) FROM accounts AS _a WHERE _a.endingbalance ISNULL AND _a.beneficiaryid=@beneficiaryId AND _a.year=@year AND _a.type=0) "
							+ "+ (SELECT total(_at.amount) FROM accounts AS _a LEFT JOIN accounttransactions AS _at ON (_a.id=_at.accountid) WHERE _a.endingbalance ISNULL AND _a.beneficiaryid=@beneficiaryId AND _a.year=@year AND _a.type=0) AS monetaryAssets), "
							+ "(SELECT total(_a.startingbalance) AS startingMonetaryAssets FROM accounts AS _a WHERE _a.beneficiaryid=@beneficiaryId AND _a.year=@year AND _a.type=0), "
							+ "(SELECT (SELECT total(_a.endingbalance) FROM accounts AS _a WHERE _a.endingbalance NOTNULL AND _a.beneficiaryid=@beneficiaryId AND _a.year=@year AND _a.type=1) "
							+ "+ (SELECT total(_a.startingbalance) FROM accounts AS _a WHERE _a.endingbalance ISNULL AND _a.beneficiaryid=@beneficiaryId AND _a.year=@year AND _a.type=1) AS otherAssets), "
							+ "(SELECT total(_a.startingbalance) AS startingOtherAssets FROM accounts AS _a WHERE _a.beneficiaryid=@beneficiaryId AND _a.year=@year AND _a.type=1) AS startingOtherAssets, "
							+ "(SELECT (SELECT total(_a.endingbalance) FROM accounts AS _a WHERE _a.endingbalance NOTNULL AND _a.beneficiaryid=@beneficiaryId AND _a.year=@year AND _a.type=2) "
							+ "+ (SELECT total(_a.startingbalance) FROM accounts AS _a WHERE _a.endingbalance ISNULL AND _a.beneficiaryid=@beneficiaryId AND _a.year=@year AND _a.type=2) AS debt), "
							+ "(SELECT total(_a.startingbalance) AS startingDebt FROM accounts AS _a WHERE _a.beneficiaryid=@beneficiaryId AND _a.year=@year AND _a.type=2))"
						);

					// The three change columns use the balancechange format. Expense gets an extra
					// -1 argument because its sum is negative. Every other column is formatted as
					// an amount.
					switch (name)
					{
						case "expense":
							return UserUtility.GetPresentationStringValue("amount", mSumRow[name], mYear, -1);
						case "monetaryAssetsChange":
						case "otherAssetsChange":
						case "debtChange":
							return UserUtility.GetPresentationStringValue("balancechange", mSumRow[name], mYear);
						default:
							return UserUtility.GetPresentationStringValue("amount", mSumRow[name], mYear);
					}

				
				case "year":
					switch (name)
					{
						case "year":
							return Convert.ToString(mYear);
						
						case "startdayofyear":
						case "enddayofyear":
							// Only the two day columns need the year row, and it is cached. Asking
							// for any other name throws.
							if (mYearRow == null)
								mYearRow = mDataManager.SelectYear(mBeneficiaryId, mYear, "id,beneficiaryid, year, startdayofyear, enddayofyear, locked");

							return CalenderUtility.GetDateFromYearAndDay((int) mYear, Convert.ToInt32(mYearRow[name]));

						default:
							throw new Exception("Datainnehåll inte definierat för \"" + name + "\" i \"" + prefix + "\".");
					}
					
				
				case "month":
					switch (name)
					{
						case "month":
							// The flag depends on the span, for example StartDay 1 and EndDay 59
							// give 58, which is more than 31, so true is passed.
							if (EndDay - StartDay > 31)
								return CalenderUtility.GetMonthFromDayInYear((int) Year, (int) StartDay, true);
							else
								return CalenderUtility.GetMonthFromDayInYear((int) Year, (int) StartDay, false);

						default:
							throw new Exception("Datainnehåll inte definierat för \"" + name + "\" i \"" + prefix + "\".");
					}
					
				
				case "accountspecification":
				case "accounttransaction":
				case "accounttransactionperiod":
				case "monetary":
				case "asset":
				case "debt":
				case "attachment":
				case "dependants":
					// These prefixes only appear inside a tablerow block, where the row comes from
					// GetDataRows. Outside one they throw.
					if (row == null)
						throw new Exception("Ingen datarad medskickad.");

					return UserUtility.GetPresentationStringValue(name, row[name], mYear);


				case "income":
					if (row == null)
						throw new Exception("Ingen datarad medskickad.");

					// Income rows get an extra argument of 1, matching the -1 used for expense
					// rows below.
					return UserUtility.GetPresentationStringValue(name, row[name], mYear, 1);


				case "expense":
					if (row == null)
						throw new Exception("Ingen datarad medskickad.");

					return UserUtility.GetPresentationStringValue(name, row[name], mYear, -1);

				
				default:
					// An unknown prefix fails the whole fill, because PrepareRTFDocument and
					// PrepareTextDocument rethrow it as a BusinessException.
					throw new Exception("Odefinierat prefix: " + prefix);
			}
		}


		/// <summary>
		/// Returns the rows that a tablerow block repeats over, chosen by the block's name. Each
		/// column list is aliased to the names that row tags then read through GetData. An unknown
		/// name throws.
		/// </summary>
		DataRowCollection GetDataRows(string name)
		{
			switch (name)
			{
				case "accountspecification":
					return mDataManager.SelectAccountSpecifications(mBeneficiaryId, mYear, mFromDay, mToDay, mAccountName, " transactions.name, accounttransactions.amount, transactions.dayofyear, transactions.verificationno, transactions.note");

				
				case "transactionbyaccount":
					return mDataManager.SelectAccountTransactionsAndTransactions(mBeneficiaryId, mYear, mFromDay, mToDay, "_t.id AS id, _t.dayofyear AS dayofyear, _t.name AS name,_t.note AS note, _t.verificationno AS verificationno, _at.amount AS amount, _at.inbook AS inbook, _at.accountid AS accountid, _acc.name AS accountname", true);

				
				case "transactionbydate":
					return mDataManager.SelectAccountTransactionsAndTransactions(mBeneficiaryId, mYear, mFromDay, mToDay, "_t.id AS id, _t.dayofyear AS dayofyear, _t.name AS name,_t.note AS note, _t.verificationno AS verificationno, _at.amount AS amount, _at.inbook AS inbook, _at.accountid AS accountid, _acc.name AS accountname", false);

				
				case "accounttransaction":
					// Unlike the two cases above, this ignores the day range and always covers
					// days 1 through 366.
					return mDataManager.SelectAccountTransactionsAndTransactions(mBeneficiaryId, mYear, 1, 366, "_t.id AS id, _t.dayofyear AS dayofyear, _t.name AS name,_t.note AS note, _t.verificationno AS verificationno, _at.amount AS amount, _at.inbook AS inbook, _at.accountid AS accountid, _acc.name AS accountname", false);


				case "income":
					// Rows are grouped per transaction with summed amounts and the lowest
					// verification number. ">=0" keeps incomes and the expense case's "<0" keeps
					// expenses.
					return mDataManager.SelectAccountTransactionsAndTransactions(mBeneficiaryId, mYear, ">=0", true, "_t.id AS id, _t.dayofyear AS dayofyear, _t.name AS name,_t.note AS note, MIN(_t.verificationno) AS verificationno, total(_at.amount) AS amount, _at.inbook AS inbook, _at.accountid AS accountid");


				case "expense":
					return mDataManager.SelectAccountTransactionsAndTransactions(mBeneficiaryId, mYear, "<0", true, "_t.id AS id, _t.dayofyear AS dayofyear, _t.name AS name,_t.note AS note, MIN(_t.verificationno) AS verificationno, total(_at.amount) AS amount, _at.inbook AS inbook, _at.accountid AS accountid");


				case "monetary":
					// An account with an ending balance shows it unchanged. Otherwise the ending
					// balance is the start plus its transactions. For example, start 1000 with
					// transactions +200 and -50 gives an ending balance of 1150 and a
					// balancechange of 150. A null start counts as 0.
					return mDataManager.SelectAccountsAndAccountTransactions(mBeneficiaryId, mYear, AccountType.Monetary, "_a.id AS id, _a.name AS name, _a.verificationno AS verificationno, _a.startingbalance AS startingbalance, ifnull(_a.endingbalance, ifnull(_a.startingbalance, 0) + total(_at.amount)) AS endingbalance, ifnull(_a.endingbalance, ifnull(_a.startingbalance, 0) + total(_at.amount)) - ifnull(_a.startingbalance, 0) AS balancechange");

				
				case "asset":
					return mDataManager.SelectAccountsAndAccountTransactions(mBeneficiaryId, mYear, AccountType.Asset, "_a.id AS id, _a.name AS name, _a.verificationno AS verificationno, _a.startingbalance AS startingbalance, ifnull(_a.endingbalance, ifnull(_a.startingbalance, 0) + total(_at.amount)) AS endingbalance, ifnull(_a.endingbalance, ifnull(_a.startingbalance, 0) + total(_at.amount)) - ifnull(_a.startingbalance, 0) AS balancechange");

				
				case "debt":
					return mDataManager.SelectAccountsAndAccountTransactions(mBeneficiaryId, mYear, AccountType.Debt, "_a.id AS id, _a.name AS name, _a.verificationno AS verificationno, _a.startingbalance AS startingbalance, ifnull(_a.endingbalance, ifnull(_a.startingbalance, 0) + total(_at.amount)) AS endingbalance, ifnull(_a.endingbalance, ifnull(_a.startingbalance, 0) + total(_at.amount)) - ifnull(_a.startingbalance, 0) AS balancechange");


				case "attachment":
					return mDataManager.SelectAttachments(mBeneficiaryId, mYear, "*");


				case "dependants":
					return mDataManager.SelectDependants(mBeneficiaryId, "*");
				
				
				default:
					throw new Exception("Tabelldatainnehåll inte definierat för \"" + name + "\".");
			}
		}

		#endregion


		#region Propertys

		/// <summary>
		/// Changing these after a fill affects the next one. Cached rows are only refreshed after
		/// the next successful fill calls Reset.
		/// </summary>
		public long Year
		{
			set { mYear = value; }
            get { return mYear; }
		}

		public long StartDay
		{
			set { mFromDay = value; }
            get { return mFromDay; }
		}

		public long EndDay
		{
			set { mToDay = value; }
            get { return mToDay; }
		}

        public bool IsLocked
        {
            get { return this.mIsLocked; }
            set { this.mIsLocked = value; }
        }
		#endregion


		#region Interface

		/// <summary>
		/// Without a day range, both days stay 0, and the account name stays null in every
		/// constructor except the one that takes it.
		/// </summary>
		public PrintBusiness(DataManager dataManager, long beneficiaryId, long year)
		{
			mDataManager			= dataManager;
			mBeneficiaryId			= beneficiaryId;
			mYear					= year;
		}
        public PrintBusiness(DataManager dataManager, long beneficiaryId, long year, bool pIsLocked)
        {
            mDataManager = dataManager;
            mBeneficiaryId = beneficiaryId;
            mYear = year;
            this.IsLocked = pIsLocked;
        }

		public PrintBusiness(DataManager dataManager, long beneficiaryId, long year, long startDay, long toDay)
		{
			mDataManager			= dataManager;
			mBeneficiaryId			= beneficiaryId;
			mYear					= year;
			mFromDay				= startDay;
			mToDay					= toDay;
		}

		/// <summary>
		/// This is the only constructor that sets the account name that the accountname and
		/// accounttransactionsummary tags read.
		/// </summary>
		public PrintBusiness(DataManager dataManager, long beneficiaryId, long year, long startDay, long toDay, string accountName)
		{
			mDataManager			= dataManager;
			mBeneficiaryId			= beneficiaryId;
			mYear					= year;
			mFromDay				= startDay;
			mToDay					= toDay;
			mAccountName			= accountName;
		}

        public PrintBusiness(DataManager dataManager, long beneficiaryId, long year, long startDay, long toDay, bool pIsLocked)
		{
			mDataManager			= dataManager;
			mBeneficiaryId			= beneficiaryId;
			mYear					= year;
			mFromDay				= startDay;
			mToDay					= toDay;
            this.IsLocked = pIsLocked;
		}

		/// <summary>
		/// Copies the template and replaces each tag with escaped data. cutFrom marks the first
		/// template character not yet copied. For example, "A &lt;year:year&gt; B" with year 2023
		/// becomes "A 2023 B". A tablerow block is expanded to the whole enclosing RTF table row,
		/// repeated once per data row.
		/// </summary>
		public string PrepareRTFDocument(string template)
		{
			// Group 1 is a leading slash (end tag), 2 is the prefix, 3 is the name and 4 is a
			// trailing slash (empty tag).
			Regex			regex	= new Regex(@"<(/)?(\w*)\:(\w*)(/)?>");
			MatchCollection	matches	= regex.Matches(template);
			StringBuilder	stb		= new StringBuilder();

			int				cutFrom	= 0;
			bool			inTableRow	= false;
			bool			wasInRow	= false;
			string			rowName		= "";
			ArrayList		cutText	= null;

			
			foreach (Match match in matches)
			{
				try
				{
					// A tag with a trailing slash is neither start nor end. It is substituted like
					// any other tag, and inside a row it becomes a placeholder.
					bool			hasStartTag		= match.Groups[1].ToString().Length == 0 && match.Groups[4].ToString().Length == 0;
					bool			hasEndTag		= match.Groups[1].ToString().Length > 0 && match.Groups[4].ToString().Length == 0;
					string			prefix			= match.Groups[2].ToString();
					string			name			= match.Groups[3].ToString();

					int				matchStart		= match.Index;
					int				matchEnd		= matchStart + match.Length;


					if (prefix == "tablerow")
					{
						if (hasStartTag)
						{
							if (inTableRow)
								throw new Exception("Är redan inom en tabellrad.");
							
							inTableRow			= true;
							// The block is widened back to the nearest \trowd so the repeated text
							// includes the row's cell definitions. The text before that point is
							// copied out now.
							int rtfRowStart		= template.LastIndexOf(@"\trowd", matchStart);
							if (rtfRowStart < 0)
								throw new Exception("Kunde inte hitta start på tabellrad.");
							
							rowName				= name;
							cutText				= new ArrayList(5);

							// cutText alternates literal strings with RowTagInfo placeholders, and
							// its order is the order of the output.
							cutText.Add(template.Substring(rtfRowStart, matchStart - rtfRowStart));
							stb.Append(template.Substring(cutFrom, rtfRowStart - cutFrom));
						}
						else if (hasEndTag)
						{
							if (name != rowName)
								throw new Exception("Namn på tabellrad överensstämmer inte i start- och sluttagg.");
							
							inTableRow			= false;
							// The repeat runs up to and including the next \row after the end tag.
							// The +4 skips the four characters of "\row".
							int rtfRowEnd		= template.IndexOf(@"\row", matchEnd) + 4;
				
							cutText.Add(template.Substring(cutFrom, matchStart - cutFrom));
							cutText.Add(template.Substring(matchEnd, rtfRowEnd - matchEnd));

							DataRowCollection	rows	= GetDataRows(name);

							// The saved row is emitted once per data row, with placeholders filled
							// from that row. With no data rows the whole RTF row disappears.
							foreach (DataRow row in rows)
							{
								foreach (object o in cutText)
								{
									if (o is RowTagInfo)
									{
										RowTagInfo rowTagInfo	= (RowTagInfo) o;
										stb.Append(GetEscapedText(GetData(rowTagInfo.prefix, rowTagInfo.name, row)));
									}
									else
									{
										stb.Append(o);
									}
								}
							}

							// Moves cutFrom past the \row so that row's original text is not
							// copied a second time.
							matchEnd			= rtfRowEnd;
						}
					}
					else if (inTableRow)
					{
						// Tags inside a row are only recorded here. They are resolved later, for
						// each data row, when the end tag is reached.
						cutText.Add(template.Substring(cutFrom, matchStart - cutFrom));
						cutText.Add(new RowTagInfo(prefix, name));
					}

					// wasInRow is still true at the tablerow end tag, so the end tag is not also
					// looked up as an ordinary tag. The start tag is skipped because inTableRow is
					// already true.
					if (!inTableRow && !wasInRow)
					{
						stb.Append(template.Substring(cutFrom, matchStart - cutFrom));
						stb.Append(GetEscapedText(GetData(prefix, name)));
					}

					cutFrom				= matchEnd;
					wasInRow			= inTableRow;
				}
				catch (Exception e)
				{
					// Any failure stops the fill. The cached rows are then left as they were,
					// because Reset is not reached.
					throw new BusinessException("Förbered utskriftsdokument", e);
				}
			}

			// Copies the text after the last tag.
			stb.Append(template.Substring(cutFrom));
			Reset();

			return stb.ToString();
		}


		/// <summary>
		/// Marked obsolete with error set to true, so any call to this method fails to compile.
		/// </summary>
		[Obsolete("Används inte", true)]
		public string PrepareRTFDocument2(string template)
		{
			Regex				regex		= new Regex(@"<(/)?(\w*)\:(\w*)(/)?>");
			MatchCollection		matches		= regex.Matches(template);
			StringBuilder		stb			= new StringBuilder();

			int				cutFrom		= 0;
			bool			inTableRow	= false;
			bool			wasInRow	= false;
			string			rowName		= "";
			ArrayList		cutText		= null;

			
			foreach (Match match in matches)
			{
				try
				{
					bool			hasStartTag		= match.Groups[1].ToString().Length == 0 && match.Groups[4].ToString().Length == 0;
					bool			hasEndTag		= match.Groups[1].ToString().Length > 0 && match.Groups[4].ToString().Length == 0;
					string			prefix			= match.Groups[2].ToString();
					string			name			= match.Groups[3].ToString();
					bool			hasSlash		= match.Groups[4].ToString().Length > 0;

					System.Console.WriteLine("Prefix: " + prefix + "\r\nName: " + name + "\r\nEnd-tag: " + hasEndTag + "\r\nEmpty-tag: " + hasSlash);

					int				matchStart		= match.Index;
					int				matchEnd		= matchStart + match.Length;


					if (prefix == "tablerow")
					{
						if (hasStartTag)
						{
							if (inTableRow)
								throw new Exception("Är redan inom en tabellrad.");
							
							inTableRow			= true;
							int rtfRowStart		= template.LastIndexOf(@"\trowd", matchStart);
							if (rtfRowStart < 0)
								throw new Exception("Kunde inte hitta start på tabellrad.");
							
							rowName				= name;
							cutText				= new ArrayList(5);

							cutText.Add(template.Substring(rtfRowStart, matchStart - rtfRowStart));
							stb.Append(template.Substring(cutFrom, rtfRowStart - cutFrom));
						}
						else if (hasEndTag)
						{
							if (name != rowName)
								throw new Exception("Namn på tabellrad överensstämmer inte i start- och sluttag.");
							
							inTableRow			= false;
							int rtfRowEnd		= template.IndexOf(@"\row", matchEnd) + 4;
				
							cutText.Add(template.Substring(cutFrom, matchStart - cutFrom));
							cutText.Add(template.Substring(matchEnd, rtfRowEnd - matchEnd));

							DataRowCollection	rows	= GetDataRows(name);

							foreach (DataRow row in rows)
							{
								foreach (object o in cutText)
								{
									if (o is RowTagInfo)
									{
										RowTagInfo rowTagInfo	= (RowTagInfo) o;
										stb.Append(GetEscapedText(GetData(rowTagInfo.prefix, rowTagInfo.name, row)));
									}
									else
									{
										stb.Append(o);
									}
								}
							}

							matchEnd			= rtfRowEnd;
						}
					}
					else if (inTableRow)
					{
						cutText.Add(template.Substring(cutFrom, matchStart - cutFrom));
						cutText.Add(new RowTagInfo(prefix, name));
					}

					if (!inTableRow && !wasInRow)
					{
						stb.Append(template.Substring(cutFrom, matchStart - cutFrom));
						stb.Append(GetEscapedText(GetData(prefix, name)));
					}

					cutFrom				= matchEnd;
					wasInRow			= inTableRow;
				}
				catch (Exception e)
				{
					throw new BusinessException("Förbered utskriftsdokument", e);
				}
			}

			stb.Append(template.Substring(cutFrom));
			Reset();

			return stb.ToString();
		}


		/// <summary>
		/// Works like PrepareRTFDocument but for plain text. A row block is just the text between
		/// its start and end tags, and values are inserted without RTF escaping.
		/// </summary>
		public string PrepareTextDocument(string template)
		{
			Regex					regex		= new Regex(@"<(/)?(\w*)\:(\w*)(/)?>");
			MatchCollection			matches		= regex.Matches(template);
			StringBuilder			stb			= new StringBuilder();

			int						cutFrom		= 0;
			bool					inTableRow	= false;
			bool					wasInRow	= false;
			string					rowName		= "";
			ArrayList				cutText		= null;

			
			foreach (Match match in matches)
			{
				try
				{
					bool			hasStartTag		= match.Groups[1].ToString().Length == 0 && match.Groups[4].ToString().Length == 0;
					bool			hasEndTag		= match.Groups[1].ToString().Length > 0 && match.Groups[4].ToString().Length == 0;
					string			prefix			= match.Groups[2].ToString();
					string			name			= match.Groups[3].ToString();


					int				matchStart		= match.Index;
					int				matchEnd		= matchStart + match.Length;


					if (prefix == "tablerow")
					{
						if (hasStartTag)
						{
							if (inTableRow)
								throw new Exception("Är redan inom en tabellrad.");
							
							inTableRow			= true;
							// The row starts at the tag itself, so the first cutText piece is
							// empty.
							int						textRowStart		= matchStart;

							if (textRowStart < 0)
								throw new Exception("Kunde inte hitta start på tabellrad.");
							
							rowName				= name;
							cutText				= new ArrayList(5);

							cutText.Add(template.Substring(textRowStart, matchStart - textRowStart));
							stb.Append(template.Substring(cutFrom, textRowStart - cutFrom));
						}
						else if (hasEndTag)
						{
							if (name != rowName)
								throw new Exception("Namn på tabellrad överensstämmer inte i start- och sluttagg.");
							
							inTableRow				= false;
							// The row ends at the end tag, so the piece added after the row text
							// is empty and copying resumes right after the tag.
							int textRowEnd		= matchEnd;
				
							cutText.Add(template.Substring(cutFrom, matchStart - cutFrom));
							cutText.Add(template.Substring(matchEnd, textRowEnd - matchEnd));

							DataRowCollection	rows	= GetDataRows(name);

							foreach (DataRow row in rows)
							{
								foreach (object o in cutText)
								{
									if (o is RowTagInfo)
									{
										RowTagInfo			rowTagInfo	= (RowTagInfo) o;
										stb.Append(GetData(rowTagInfo.prefix, rowTagInfo.name, row));
									}
									else
									{
										stb.Append(o);
									}
								}
							}

							matchEnd			= textRowEnd;
						}
					}
					else if (inTableRow)
					{
						cutText.Add(template.Substring(cutFrom, matchStart - cutFrom));
						cutText.Add(new RowTagInfo(prefix, name));
					}

					if (!inTableRow && !wasInRow)
					{
						stb.Append(template.Substring(cutFrom, matchStart - cutFrom));
						stb.Append(GetData(prefix, name));
					}

					cutFrom				= matchEnd;
					wasInRow			= inTableRow;
				}
				catch (Exception e)
				{
					throw new BusinessException("Förbered utskriftsdokument", e);
				}
			}

			stb.Append(template.Substring(cutFrom));
			Reset();

			return stb.ToString();
		}

		#endregion
	}




	/// <summary>
	/// Loads or creates one dependant of a beneficiary and saves edits through the data manager.
	/// </summary>
	public class DependantBusiness
	{
		readonly long						mDependantId;
		readonly DataManager				mDataManager;
		readonly long						mBeneficiaryId;

		public DependantBusiness(DataManager pDataManager, long pDependantId, long pBeneficiaryId)
		{
			mDataManager						= pDataManager;
			mDependantId						= pDependantId;
			mBeneficiaryId						= pBeneficiaryId;
		}


		public long UpdateDependant(DataRow pRow)
		{
			try
			{
				return mDataManager.UpdateDependant(pRow);
			}
			catch (Exception e)
			{
				throw new BusinessException("Uppdatera anhörig", e);
			}
		}


		public DataRow Data
		{
			get
			{
				try
				{
					// The NEW_ID sentinel gives a new, unsaved row that is already linked to the
					// beneficiary, ready for UpdateDependant.
					if (mDependantId == BusinessManager.NEW_ID)
					{
						DataRow				row	= mDataManager.CreateDependant();

						row.BeginEdit();
						row["beneficiaryid"]	= mBeneficiaryId;
						row.EndEdit();

						return row;
					}
					else
						return mDataManager.SelectDependant(mDependantId, "*");
				}
				catch (Exception e)
				{
					throw new BusinessException("Hämta anhörig", e);
				}
			}
		}
	}




	/// <summary>
	/// Prefixes every message with a Swedish "error during action" heading, so callers can show it
	/// directly.
	/// </summary>
	public class BusinessException : ApplicationException
	{
		public BusinessException(string message)
			: base("Fel vid åtgärd:\r\n" + message + ".")
		{
		}

		/// <summary>
		/// The inner message is appended after a blank line. For example, the label "Ta bort
		/// bilaga" followed by an inner "x" gives the heading, the label, two line breaks, then
		/// "x".
		/// </summary>
		public BusinessException(string message, Exception innerException)
			: base("Fel vid åtgärd: " + message + "\r\n\r\n" + innerException.Message, innerException)
		{
		}
	}




	/// <summary>
	/// Lists and deletes the attachments of one beneficiary and year.
	/// </summary>
	public class AttachmentsBusiness
	{
		readonly long						mBeneficiaryId;
		readonly DataManager				mDataManager;
		readonly long						mYear;


		public AttachmentsBusiness(DataManager pDataManager, long pBeneficiaryId, long pYear)
		{
			mDataManager					= pDataManager;
			mBeneficiaryId					= pBeneficiaryId;
			mYear							= pYear;
		}


		public void DeleteAttachment(long pAttachmentId)
		{
			try
			{
				mDataManager.DeleteAttachment(pAttachmentId);
			}
			catch (Exception e)
			{
				throw new BusinessException("Ta bort bilaga", e);
			}
		}


		public DataRowCollection Attachments
		{
			get
			{
				try
				{
					return mDataManager.SelectAttachments(mBeneficiaryId, mYear, "*");
				}
				catch (Exception e)
				{
					throw new BusinessException("Hämta bilagor", e);
				}
			}
		}
	}




	/// <summary>
	/// Placeholder for a tag inside a table row, kept in cutText until each data row is filled in.
	/// </summary>
	public struct RowTagInfo
	{
		public readonly string prefix;
		public readonly string name;


		public RowTagInfo(string prefix, string name)
		{
			this.prefix				= prefix;
			this.name				= name;
		}
	}




	/// <summary>
	/// Counts, lists and deletes income entries. The count and one list overload are not limited to
	/// one beneficiary.
	/// </summary>
	public class IncomesBusiness
	{
		readonly DataManager			mDataManager;


		public IncomesBusiness(DataManager dataManager)
		{
			mDataManager				= dataManager;
		}


		public void DeleteIncome(long pIncomeId)
		{
			try
			{
				mDataManager.DeleteIncome(pIncomeId);
			}
			catch (Exception e)
			{
				throw new BusinessException("Ta bort inkomstspost", e);
			}
		}


		public long IncomeCount
		{
			get
			{
				try
				{
					// Returns the COUNT(*) of income entries.
					return mDataManager.SelectIncomeScalar("COUNT(*)");
				}
				catch (Exception e)
				{
					throw new BusinessException("Räkna inkomstposter", e);
				}
			}
		}


		public DataRowCollection Incomes()
		{
			try
			{
				return mDataManager.SelectIncomes();
			}
			catch (Exception e)
			{
				throw new BusinessException("Hämta inkomstposter", e);
			}
		}


		public DataRowCollection Incomes(long pBeneficiaryId)
		{
			try
			{
				return mDataManager.SelectIncomes(pBeneficiaryId);
			}
			catch (Exception e)
			{
				throw new BusinessException("Hämta inkomstposter", e);
			}
		}
	}




	/// <summary>
	/// Works with the transactions on one side of the book for a beneficiary and year.
	/// </summary>
	public class BookBusiness
	{
		readonly string						mAmountCondition;
		readonly long						mBeneficiaryId;
		readonly DataManager				mDataManager;
		readonly long						mYear;


		public BookBusiness(DataManager pDataManager, long pBeneficiaryId, long pYear, long pAmountSign)
		{
			mDataManager						= pDataManager;
			mBeneficiaryId						= pBeneficiaryId;
			mYear								= pYear;
			// The sign chooses the side: 5 or 0 gives ">=0" (incomes), and -3 gives "<0"
			// (expenses).
			mAmountCondition					= pAmountSign >= 0 ? ">=0" : "<0";
		}


		public void DeleteTransaction(long pTransactionId)
		{
			try
			{
				mDataManager.DeleteTransaction(pTransactionId);
			}
			catch (Exception e)
			{
				throw new BusinessException("Ta bort transaktion", e);
			}
		}


		/// <summary>
		/// Keeps the transaction but sets inbook to 0 on each of its account transactions and saves
		/// each one. The income and expense sums in the print totals only count rows where inbook
		/// is 1.
		/// </summary>
		public void RemoveFromBook(long pTransactionId)
		{
			try
			{
				DataRowCollection		rows	= mDataManager.SelectAccountTransactions(pTransactionId, "*");

				foreach (DataRow row in rows)
				{
					row.BeginEdit();
					row["inbook"]			= 0;
					row.EndEdit();
					mDataManager.UpdateAccountTransaction(row);
				}
			}
			catch (Exception e)
			{
				throw new BusinessException("Ta bort transaktion (inte från likvid)", e);
			}
		}


		public DataRowCollection AccountTransactions
		{
			get
			{
				try
				{
					// Lists account transactions joined with their transactions on the side chosen
					// in the constructor.
					return mDataManager.SelectAccountTransactionsAndTransactions(	mBeneficiaryId, mYear, mAmountCondition,
																					"_t.id AS id, _t.dayofyear AS dayofyear, _t.name AS name,_t.note AS note, _t.verificationno AS verificationno, _at.amount AS amount, _at.inbook AS inbook, _at.accountid AS accountid");
				}
				catch (Exception e)
				{
					throw new BusinessException("Hämta kontotransaktioner med transaktioner", e);
				}
			}
		}

	}




	/// <summary>
	/// Loads and saves the annual note for one beneficiary and year.
	/// </summary>
	public class AnnualNoteBusiness
	{
		readonly long mBeneficiaryId;
		readonly DataManager mDataManager;
		readonly long mYear;

		public AnnualNoteBusiness(DataManager pDataManager, long pBeneficiaryId, long pYear)
		{
			mDataManager							= pDataManager;
			mBeneficiaryId							= pBeneficiaryId;
			mYear									= pYear;
		}

		public long UpdateAnnualNote(DataRow pRow)
		{
			try
			{
				return mDataManager.UpdateAnnualNote(pRow);
			}
			catch (Exception e)
			{
				throw new BusinessException("Uppdatera övrig upplysning", e);
			}
		}


		public DataRow Data
		{
			get
			{
				try
				{
					DataRowCollection		rows	= mDataManager.SelectAnnualNotes(mBeneficiaryId, mYear, "*");

					// With no stored note, a new row already keyed by beneficiary and year is
					// returned, so saving it through UpdateAnnualNote stores it under that key.
					if (rows.Count == 0)
					{
						DataRow				row		= mDataManager.CreateAnnualNote();

						row.BeginEdit();
						row["beneficiaryid"]	= mBeneficiaryId;
						row["year"]				= mYear;
						row.EndEdit();

						return row;
					}
					else
						return rows[0];
				}
				catch (Exception e)
				{
					throw new BusinessException("Hämta övrig upplysning", e);
				}
			}
		}
	}
}
