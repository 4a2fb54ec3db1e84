namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// Marks property types whose values are text, so a LIKE condition may be applied to them.
    /// </summary>
    public interface ILikable
    {
    }
}
