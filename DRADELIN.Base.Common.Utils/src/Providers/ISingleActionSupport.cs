/*
 * Contract reporting whether an operation may currently be performed.
 */
namespace DRADELIN.Base.Common.Utils.Providers
{
    public interface ISingleActionSupport
    {
        bool CanOperate { get; }
    }
}
