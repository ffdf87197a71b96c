/*
 * Three account kinds stored as long values; 0, 1 and 2 are the accounts.type filters the sums
 * query uses for monetary assets, other assets and debt.
 */
namespace sellenor.Data
{
    public enum AccountType : long
    {
        Monetary = 0,
        Asset = 1,
        Debt = 2
    }
}
