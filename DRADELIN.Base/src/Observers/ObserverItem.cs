using System;
using Newtonsoft.Json;
using OBBELOR.Libs;
using DRADELIN.Base.Dogovors;

namespace DRADELIN.Base.Observers
{
    /// <summary>
    /// Маяк спутникового контроля
    /// </summary>
    public class ObserverItem
    {
        /// <summary>
        /// Всегда уникальный ID
        /// </summary>
        public string Id
        {
	        // Null by default, unlike the other string members, unless the object comes from
	        // CreateObserver.
	        get; set;
        }
        /// <summary>
		/// Уникальный ID у провайдера, отличный от Id
		/// </summary>
        public string ExternalID
        {
	        // Null by default.
	        get; set;
        }
        /// <summary>
		/// Серийный номер
		/// </summary>
        public string SerialNumber { get; set; } = "";
        /// <summary>
		/// Модель
		/// </summary>
        public string Model { get; set; } = "";
        /// <summary>
		/// IMEI
		/// </summary>
        public string IMEI { get; set; } = "";
        private string _identifier = "";
        /// <summary>
		/// Идентификатор
		/// </summary>
        public string Identifier {
	        // Takes the first non-empty value of IMEI, phone and serial, in that order. Once a
	        // value is non-empty it is cached, so later changes to those fields have no effect
	        // until the setter is used. When all three are empty, it is recomputed on each read.
	        get
	        {
		        if (string.IsNullOrEmpty(_identifier))
		        {
			        if (!string.IsNullOrEmpty(IMEI))
			        {
				        _identifier = IMEI;
			        }
			        else if (!string.IsNullOrEmpty(PhoneNumber))
			        {
				        _identifier = PhoneNumber;
			        }
			        else if (!string.IsNullOrEmpty(SerialNumber))
			        {
				        _identifier = SerialNumber;
			        }
		        }

		        return _identifier;
	        }
	        set { _identifier = value; }
        }
		/// <summary>
		/// Номер телефона, на который привязан терминал
		/// </summary>
        public string PhoneNumber { get; set; } = "";
		/// <summary>
		/// Артикул
		/// </summary>
        public string VendorCode { get; set; } = "";
		/// <summary>
		/// Дата добавления маяка в Диспетчера
		/// </summary>
		public DateTime ConnectedTime { get; set; } = DateTime2.MinSystemDate;
		/// <summary>
		/// Идентификатор сотрудника, добавившего терминал
		/// </summary>
		public long ConnectedUserId { get; set; } = -1;
		/// <summary>
		/// ФИО сотрудника, добавившего терминал
		/// </summary>
		public string ConnectedUserName { get; set; } = "";
		/// <summary>
		/// Идентификатор сотрудника, снявшего терминал
		/// </summary>
		public long TakeOffUserId { get; set; } = -1;
		/// <summary>
		/// ФИО сотрудника, снявшего терминал
		/// </summary>
		public string TakeOffUserName { get; set; } = "";
		/// <summary>
		/// Дата снятия маяка из Диспетчера
		/// </summary>
		public DateTime TakeOffTime { get; set; } = DateTime2.MinSystemDate;
		/// <summary>
		/// Идентификатор провайдера в Диспетчере
		/// </summary>
		public string Provider { get; set; } = "";
		/// <summary>
		/// Отправлять команды на маяк по смс/сокетам
		/// </summary>
		public bool SendComandBySms { get; set; }
        /// <summary>
		/// Состояние маяка
		/// </summary>
        public ObserverState OState { get; set; }
        /// <summary>
        /// Комментарии к маяку
        /// </summary>
        public string Comment { get; set; } = "";
        /// <summary>
        /// Состояние местоположения маяка
        /// </summary>
        public ObserverLocationStates LocationState { get; set; }

        /// <summary>
        /// Данные о местоположении маяка
        /// </summary>
        public ObserverLocation ObserverLocation { get; set; }

        /// <summary>
        /// Joins the ids with "-" for text search, and the property is left out of JSON.
        /// </summary>
        [JsonIgnore]
        public string SearchPattern
        {
	        get { return Id + "-" + SerialNumber + "-" + IMEI + "-" + PhoneNumber; }
        }

        /// <summary>
        /// Создать обьект с основными свойствами
        /// </summary>
        public static ObserverItem CreateObserver()
        {
            // Gives the observer a new GUID Id. The parameterless constructor leaves Id null.
            return new ObserverItem
            {
                Id = Guid.NewGuid().ToString()
            };
        }

        public ObserverItem()
		{
			
		}

        /// <summary>
        /// Идентификатор оборудования в базе программы учёта, технический каталог  - наборы оборудования - устройства контроля ТС - оборудование
        /// </summary>
        public long NomenclatureId { get; set; }

        /// <summary>
        /// Идентификатор склада-источника в базе программы учёта, справочники-склады
        /// </summary>
        public long WarehouseSourceId { get; set; }

        /// <summary>
        /// Идентификатор склада-назначения в базе программы учёта, справочники-склады
        /// </summary>
        public long WarehouseDestinationId { get; set; }

        /// <summary>
        /// Идентификатор складского документа (перемещение, приход) в базе программы учёта, складской учёт - склад - складские документы
        /// </summary>
        public long WarehouseDocId { get; set; }

    }
}
