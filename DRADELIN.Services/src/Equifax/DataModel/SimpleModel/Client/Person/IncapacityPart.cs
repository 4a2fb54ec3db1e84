/*
 * Memberless class declaring no fields, properties, methods or constructors of its own.
 */
namespace DRADELIN.Services.Equifax.DataModel.SimpleModel.Client.Person 
{
    public class IncapacityPart
    {
    }
}
