using Newtonsoft.Json;
using System;
using OBBELOR.Libs;
namespace DRADELIN.Base.Observers
{
    /// <summary>
    /// Класс для работы с местоположением маяков
    /// </summary>
    public class ObserverLocation
    {

        /// <summary>
        /// Дата последней проверки местоположения
        /// </summary>
        public DateTime LastTimeCheckLocation { get; set; } = DateTime2.MinSystemDate;

        /// <summary>
        /// Предыдущие координаты широты
        /// </summary>
        public decimal PreviousLatitude { get; set; }

        /// <summary>
        /// Предыдущие координаты долготы
        /// </summary>
        public decimal PreviousLongitude { get; set; }

        /// <summary>
        /// Последний известный код ОКАТО
        /// </summary>
        public long CurrentCodeOkato { get; set; }

        /// <summary>
        /// Описывает наличие территориального окато на которую заведён договор сотрудника к которому привязан маяк
        /// </summary>
        public ObserverLocationUsingTerritory ObserverLocationUsingTerritory { get; set; }
    }
}
