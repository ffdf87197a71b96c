/*
 * Three int-backed choices, Income, Expense and All; All's value 3 is the sum 1 + 2.
 */
namespace sellenor.Data
{
    public enum PrintTypeOfAccount : int
    {
        Income = 1,
        Expense = 2,
        All = 3
    }
}
