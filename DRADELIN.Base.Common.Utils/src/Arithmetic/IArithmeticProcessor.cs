/*
 * Contract for adding and subtracting two operands into one result.
 */
namespace DRADELIN.Base.Common.Utils.Arithmetic
{
    public interface IArithmeticProcessor<in T1, in T2, out TResult>
    {
        TResult Sum(T1 item1, T2 item2);

        TResult Substraction(T1 item1, T2 item2);
    }
}
