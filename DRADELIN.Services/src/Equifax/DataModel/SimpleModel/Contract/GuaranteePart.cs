/*
 * Memberless class; InfoPart omits the guarantee element whenever this is null.
 */
namespace DRADELIN.Services.Equifax.DataModel.SimpleModel.Contract
{
    public class GuaranteePart
    {
    }
}
