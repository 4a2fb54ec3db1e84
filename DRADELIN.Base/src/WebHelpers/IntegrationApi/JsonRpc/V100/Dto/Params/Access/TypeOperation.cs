/*
 * None is 0, and implicit numbering then gives Add 1, Modify 2, Drop 3 and Read 4.
 */
namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Access
{
    public enum TypeOperation
    {
        None = 0,
        Add,
        Modify,
        Drop,
        Read
    }
}
