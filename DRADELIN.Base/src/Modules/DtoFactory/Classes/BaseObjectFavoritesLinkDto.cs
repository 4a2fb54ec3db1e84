using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100;

namespace DRADELIN.Base.Modules.DtoFactory.Classes
{
    /// <summary>
    /// Ссылка для избранного >>> Связь базового объекта с модулем
    /// </summary>
    public class BaseObjectFavoritesLinkDto
    {
        /// <summary>
        /// Ссылка на данные базового объекта
        /// </summary>
        public BaseObjectDto Object { get; set; }

        /// <summary>
        /// Идентификатор модуля
        /// </summary>
        public string ModuleId { get; set; } = "";
    }
}
