/*
 * Memberless class; it declares no fields, properties or methods at all.
 */
namespace DRADELIN.Services.Equifax.DataModel.SimpleModel.Contract
{
    public class OfficialPart 
    {
    }
}
