namespace DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto
{
    /// <summary>
    /// Статус Т.С. Используется при запросе на список Т.С, для получения Т.С. определенных категорий.
    /// </summary>
    public enum CarStatus
    {
        /// <summary>
        /// Numbered by position, so New is 0.
        /// </summary>
        New,
        Active,
        Archived,
        Inactive,
        Checking
    }
}
