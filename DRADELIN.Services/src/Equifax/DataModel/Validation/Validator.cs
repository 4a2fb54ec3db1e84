
/*
 * Memberless internal class, visible only within its own assembly.
 */
namespace DRADELIN.Services.Equifax.DataModel.Validation
{
    internal class Validator 
    {
    }
}
