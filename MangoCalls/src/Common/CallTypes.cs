/*
 * Call category, where Undefined is the zero value for unset fields.
 */
namespace MangoCalls.Common
{
    public enum CallTypes
    {
        Undefined,
        Internal,
        External
    }
}
