/*
 * Parser contract for phone strings, with options and a default option set.
 */
namespace DRADELIN.Base.Common.Utils.Parsing
{
    public interface IParser<out TVal, TOpt>
    {
        TVal ParsePhone(string phone, TOpt options);

        TOpt DefaultOptions { get; }
    }
}
