/*
 * Contract mapping one input value to an output of another type.
 */
namespace DRADELIN.Base.Common.Utils.Mapping
{
    public interface IMapper<out TOut, in TIn>
    {
        TOut Map(TIn value);
    }
}
