/*
 * Contract producing a string of a requested length.
 */
namespace DRADELIN.Base.Common.Utils.String
{
    public interface IStringGenerator
    {
        string CreateString(int length);
    }
}
