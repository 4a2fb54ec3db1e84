/*
 * Memberless class; instances carry no data and expose no behaviour.
 */
namespace DRADELIN.Services.Equifax.DataModel.SimpleModel
{
    public class InnPart
    {
    }
}
