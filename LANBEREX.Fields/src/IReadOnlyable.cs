/*
 * Contract for objects whose read-only mode can be read and switched.
 */
namespace LANBEREX.Fields
{
    public interface IReadOnlyable
    {
        bool ReadOnly { get; set; }
    }
}
