using sellenor.business;
using sellenor.Data;

namespace sellenor.Business
{
  /// <summary>
  /// Hanterar all komunikation med business lagret
  /// </summary>
  public class BusinessManager
  {
    /// <summary>
    /// Id value meaning "not yet stored". The Data getters of the business classes check for 0 and
    /// create an empty row instead of selecting one.
    /// </summary>
    public const int NEW_ID = 0;
    /// <summary>
    /// This one DataManager is shared by every business object created here, so they all use the
    /// same connection and transaction state.
    /// </summary>
    private readonly DataManager mDataManager;

    /// <summary>
    /// Konstruktor
    /// </summary>
    /// <param name="dataManager">DataManager</param>
    public BusinessManager(DataManager dataManager)
    {
      mDataManager = dataManager;
    }

    /// <summary>
    /// Hämta datahanteringsinformation.
    /// </summary>
    /// <returns>DataBusiness</returns>
    public DataBusiness GetData()
    {
      // Each Get method creates a new, stateless wrapper on every call, so callers may create them
      // freely and nothing is cached between calls.
      return new DataBusiness(mDataManager);
    }

    /// <summary>
    /// Hämta information om vårt godmanskap
    /// </summary>
    /// <returns>BeneficiariesBusiness</returns>
    public BeneficiariesBusiness GetBeneficiaries()
    {
      return new BeneficiariesBusiness(mDataManager);
    }

    /// <summary>
    /// Hämta information om vårt godmanskap
    /// </summary>
    /// <returns>BeneficiaryBusiness</returns>
    public BeneficiaryBusiness GetBeneficiary(long pBeneficiaryId)
    {
      return new BeneficiaryBusiness(mDataManager, pBeneficiaryId);
    }

    /// <summary>
    /// Hämta information god man
    /// </summary>
    /// <returns>TrusteeBusiness</returns>
    public TrusteeBusiness GetTrustee()
    {
      return new TrusteeBusiness(mDataManager);
    }

    /// <summary>
    /// Hämta alla år.
    /// </summary>
    /// <returns>YearsBusiness</returns>
    public YearsBusiness GetYears(long beneficiaryId)
    {
      return new YearsBusiness(mDataManager, beneficiaryId);
    }

    /// <summary>
    /// Hämta alla pengars rörelsekonton. Aktuell huvudman och år.
    /// </summary>
    /// <returns>AccountsBusiness</returns>
    public AccountsBusiness GetMonetaryAccounts(long beneficiaryId, long year)
    {
      // The monetary, asset and debt factories differ only in the AccountType they pass, which
      // decides both the list query and the type set on new account rows.
      return new AccountsBusiness(mDataManager, beneficiaryId, year, AccountType.Monetary);
    }

    /// <summary>
    /// Hämta ett pengars rörelsekonto. Aktuell huvudman och år.
    /// </summary>
    /// <returns>AccountBusiness</returns>
    public AccountBusiness GetMonetaryAccount(long beneficiaryId, long year, long accountId)
    {
      // Passing accountId 0 gives an AccountBusiness whose Data is a new row already set to this
      // beneficiary, year and type.
      return new AccountBusiness(mDataManager, beneficiaryId, year, AccountType.Monetary, accountId);
    }

    /// <summary>
    /// Hämta alla nuvarande värden konton. Aktuell huvudman och år.
    /// </summary>
    /// <returns>AccountsBusiness</returns>
    public AccountsBusiness GetAssetAccounts(long beneficiaryId, long year)
    {
      return new AccountsBusiness(mDataManager, beneficiaryId, year, AccountType.Asset);
    }

    /// <summary>
    /// Hämta ett nuvarande värden konto. Aktuell huvudman och år.
    /// </summary>
    /// <returns>AccountBusiness</returns>
    public AccountBusiness GetAssetAccount(long beneficiaryId, long year, long accountId)
    {
      return new AccountBusiness(mDataManager, beneficiaryId, year, AccountType.Asset, accountId);
    }

    /// <summary>
    /// Hämta alla skulkostonton. Aktuell huvudman och år.
    /// </summary>
    /// <returns>AccountsBusiness</returns>
    public AccountsBusiness GetDebtAccounts(long beneficiaryId, long year)
    {
      return new AccountsBusiness(mDataManager, beneficiaryId, year, AccountType.Debt);
    }

    /// <summary>
    /// Hämta ett skuldkonto. Aktuell huvudman och år.
    /// </summary>
    /// <returns>AccountBusiness</returns>
    public AccountBusiness GetDebtAccount(long beneficiaryId, long year, long accountId)
    {
      return new AccountBusiness(mDataManager, beneficiaryId, year, AccountType.Debt, accountId);
    }

    /// <summary>
    /// Hämta alla kontotransaktioner för angivet konto
    /// </summary>
    /// <returns>AccountTransactionsBusiness</returns>
    public AccountTransactionsBusiness GetAccountTransactions(long accountId)
    {
      return new AccountTransactionsBusiness(mDataManager, accountId);
    }

    /// <summary>
    /// Hämta en kontotransaktion för angivet konto
    /// </summary>
    /// <returns>AccountTransactionBusiness</returns>
    public AccountTransactionBusiness GetAccountTransaction(long beneficiaryId, long year, long accountId, long transactionId)
    {
      // A transactionId of 0 makes the returned object prepare a new transaction with the next
      // voucher number and a default day.
      return new AccountTransactionBusiness(mDataManager, beneficiaryId, year, accountId, transactionId);
    }

    /// <summary>
    /// Hämta inkomster givet angiven huvudman och år.
    /// </summary>
    /// <param name="beneficiaryId">Huvudman ID</param>
    /// <param name="year">År</param>
    /// <returns>Samling av inkomstposter</returns>
    public BookBusiness GetIncome(long beneficiaryId, long year)
    {
      // Income and expense share BookBusiness; the last argument is 1 here and -1 for expenses,
      // and that is the only difference between them.
      return new BookBusiness(mDataManager, beneficiaryId, year, 1);
    }

    /// <summary>
    /// Hämta utgifter givet angiven huvudman och år.
    /// </summary>
    /// <param name="beneficiaryId">Huvudman ID</param>
    /// <param name="year">År</param>
    /// <returns>Samling av utgiftsposter</returns>
    public BookBusiness GetExpense(long beneficiaryId, long year)
    {
      // Same as GetIncome except for the -1 passed as the last argument.
      return new BookBusiness(mDataManager, beneficiaryId, year, -1);
    }

    /// <summary>
    /// Hämta information som rör årsberättelseposten som har angivet huvudman och år.
    /// </summary>
    /// <param name="beneficiaryId">Huvudman ID</param>
    /// <param name="year">År</param>
    /// <returns>Årsberättelsen för angiven huvudman och år</returns>
    public AnnualNoteBusiness GetAnnualNote(long beneficiaryId, long year)
    {
      return new AnnualNoteBusiness(mDataManager, beneficiaryId, year);
    }

    /// <summary>
    /// Hämta information som rör utskriften som har angivet huvudman och år.
    /// </summary>
    /// <param name="beneficiaryId">Huvudman ID</param>
    /// <param name="year">År</param>
    /// <returns>Utskrften för angiven huvudman och år</returns>
    public PrintBusiness GetPrint(long beneficiaryId, long year)
    {
      return new PrintBusiness(mDataManager, beneficiaryId, year);
    }

    /// <summary>
    /// Hämta information som rör utskriften som har angivet huvudman och år.
    /// </summary>
    /// <param name="beneficiaryId">Huvudman ID</param>
    /// <param name="year">År</param>
    /// <returns>Utskrften för angiven huvudman och år</returns>
    public PrintBusiness GetPrint(long beneficiaryId, long year, bool isLocked)
    {
      // The GetPrint overloads only forward their arguments; the optional day range, account name
      // and lock flag are handled by PrintBusiness.
      return new PrintBusiness(mDataManager, beneficiaryId, year, isLocked);
    }

    /// <summary>
    /// Hämta information som rör utskriften som har angivet huvudman och år.
    /// </summary>
    /// <param name="beneficiaryId">Huvudman ID</param>
    /// <param name="year">År</param>
    /// <returns>Utskrften för angiven huvudman och år</returns>
    public PrintBusiness GetPrint(long beneficiaryId, long year, long dayFrom, long dayTo)
    {
      return new PrintBusiness(mDataManager, beneficiaryId, year, dayFrom, dayTo);
    }

    /// <summary>
    /// Hämta information som rör utskriften som har angivet huvudman och år.
    /// </summary>
    /// <param name="beneficiaryId">Huvudman ID</param>
    /// <param name="year">År</param>
    /// <returns>Utskrften för angiven huvudman och år</returns>
    public PrintBusiness GetPrint(long beneficiaryId, long year, long dayFrom, long dayTo, string accountName)
    {
      return new PrintBusiness(mDataManager, beneficiaryId, year, dayFrom, dayTo, accountName);
    }

    /// <summary>
    /// Hämta information som rör utskriften som har angivet huvudman och år.
    /// </summary>
    /// <param name="beneficiaryId">Huvudman ID</param>
    /// <param name="year">År</param>
    /// <returns>Utskrften för angiven huvudman och år</returns>
    public PrintBusiness GetPrint(long beneficiaryId, long year, long dayFrom, long dayTo, bool isLocked)
    {
      return new PrintBusiness(mDataManager, beneficiaryId, year, dayFrom, dayTo, isLocked);
    }

    /// <summary>
    /// Hämta informationen som rör alla utgiftsposter
    /// </summary>
    /// <returns>ExpensesBusiness</returns>
    public ExpensesBusiness GetExpenseValues()
    {
      return new ExpensesBusiness(mDataManager);
    }

    /// <summary>
    /// Hämta informationen som rör given utglift.
    /// </summary>
    /// <param name="pExpenseId">Given id</param>
    /// <returns>ExpenseBusiness</returns>
    public ExpenseBusiness GetExpenseValue(long pExpenseId)
    {
      return new ExpenseBusiness(mDataManager, pExpenseId);
    }

    /// <summary>
    /// Hämta informationen som rörn alla inkomstposter
    /// </summary>
    /// <returns>IncomesBusiness</returns>
    public IncomesBusiness GetIncomesValues()
    {
      return new IncomesBusiness(mDataManager);
    }

    /// <summary>
    /// Hämta informationen som rör given inkomstpost
    /// </summary>
    /// <param name="pIncomeId">Given inkomstposts id</param>
    /// <returns>IncomeBusiness</returns>
    public IncomeBusiness GetIncomeValue(long pIncomeId)
    {
      // An id of 0 gives an IncomeBusiness whose Data is a new empty income row.
      return new IncomeBusiness(mDataManager, pIncomeId);
    }

    /// <summary>
    /// Hämta alla bilagorkollektion.
    /// </summary>
    /// <param name="pBeneficiaryId">Given huvudmans bilagor</param>
    /// <param name="pYear">Given årsbilagor</param>
    /// <returns>AttachmentsBusiness</returns>
    public AttachmentsBusiness GetAttachments(long pBeneficiaryId, long pYear)
    {
      return new AttachmentsBusiness(mDataManager, pBeneficiaryId, pYear);
    }

    /// <summary>
    /// Hämta bilaga med angiven id
    /// </summary>
    /// <param name="pAttachmentId">Bilagans id</param>
    /// <returns>AttachmentBusiness</returns>
    public AttachmentBusiness GetAttachment(long pAttachmentId, long pBeneficiaryId, long pYear)
    {
      // The beneficiary and year are needed so that a new attachment (id 0) gets them set and
      // receives the next attachment number in that year.
      return new AttachmentBusiness(mDataManager, pAttachmentId, pBeneficiaryId, pYear);
    }

    /// <summary>
    /// Hämta alla anhöriga
    /// </summary>
    /// <param name="pBeneficiaryId">Anhöriga från angiven huvudman</param>
    /// <returns>DependantsBusiness</returns>
    public DependantsBusiness GetDependants(long pBeneficiaryId)
    {
      return new DependantsBusiness(mDataManager, pBeneficiaryId);
    }

    /// <summary>
    /// Hämta anhörig med angiven id
    /// </summary>
    /// <param name="pDependantId">Anhörigs id</param>
    /// <returns>DependantBusiness</returns>
    public DependantBusiness GetDependant(long pDependantId, long pBeneficiaryId)
    {
      // The beneficiary id is passed with the dependant id so DependantBusiness knows which
      // beneficiary the dependant belongs to.
      return new DependantBusiness(mDataManager, pDependantId, pBeneficiaryId);
    }

    /// <summary>
    /// CommonBusiness sits in the lower-case sellenor.business namespace, which is why that
    /// namespace is imported above.
    /// </summary>
    public CommonBusiness GetCommonBusiness()
    {
      return new CommonBusiness(mDataManager);
    }
  }
}
