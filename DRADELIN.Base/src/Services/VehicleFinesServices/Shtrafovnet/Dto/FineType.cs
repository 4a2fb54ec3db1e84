/*
 * Untyped is -1, so the zero default of FineType is Fine and not Untyped.
 */
namespace DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto
{
    /// <summary>
    /// Тип штрафа
    /// </summary>
    public enum FineType
    {
        Untyped = -1,
        Fine = 0,

        Ckad = 1,

        Sdkp = 2
    }
}
