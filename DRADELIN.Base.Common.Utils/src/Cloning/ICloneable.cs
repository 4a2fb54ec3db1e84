/*
 * Cloning contract exposing a typed copy through a read-only property.
 */
namespace DRADELIN.Base.Common.Utils.Cloning
{
    public interface ICloneable<out T>
    {
        T Clone { get; }
    }
}
