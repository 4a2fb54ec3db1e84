/*
 * A contract that turns one string into another through a single Translate call.
 */
namespace Tortalor.Aquilon2.Core
{
    public interface ITranslit
    {
        string Translate(string from);
    }
}
