using System.ComponentModel;

namespace DRADELIN.Base.Common.BaseObjects
{
    /// <summary>
    /// Тип Базового Обьекта.
    /// </summary>
    public enum BaseObjectTypes
    {
        /// <summary>
        /// Не определен
        /// Старайся не допускать появления допустимых записей со значением этого enum.
        /// </summary>
        [Description("None")]
        None = 0,
        
        /// <summary>
        /// "Заявка" 
        /// Обьект типа "Заявка".
        /// </summary>
        [Description("Request")]
        Request = 1,
        
        /// <summary>
        /// "Договор" 
        /// Обьект типа "Договор".
        /// </summary>
        [Description("Dogovor")]
        Contract = 2,
        
        /// <summary>
        /// "Задание" 
        /// Обьект типа "Задание".
        /// </summary>
        [Description("Task")]
        Task = 3,
        
        /// <summary>
        /// "Клиент" 
        /// Обьект типа "Клиент".
        /// </summary>
        [Description("Client")]
        Client = 4,
        
        /// <summary>
        /// "Платеж" 
        /// Обьект типа "Платеж".
        /// </summary>
        [Description("Payment")]
        Payment = 5,
        
        /// <summary>
        /// "Операция"
        /// </summary>
        [Description("Operation")]
        Operation = 6,
        
        /// <summary>
        /// "Call" 
        /// Обьект типа "Call".
        /// </summary>
        [Description("Call")]
        Call = 7,

        /// <summary>
        /// "Collateral"
        /// Обьект типа "Залоговый предмет".
        /// </summary>
        [Description("Collateral")]
        Collateral = 8,
        
        /// <summary>
        /// "Auto"
        /// Обьект типа "Auto".
        /// </summary>
        [Description("Auto")]
        Auto = 9,
        
        /// <summary>
        /// "VehicleFine" 
        /// Обьект типа "VehicleFine".
        /// </summary>
        [Description("VehicleFine")]
        VehicleFine = 10,

        /// <summary>
        /// "BusinessTask" 
        /// Обьект типа "BusinessTask".
        /// </summary>
        [Description("BusinessTask")]
        BusinessTask = 11,

        /// <summary>
        /// "SmsTask" 
        /// Обьект типа "SmsTask".
        /// </summary>
        [Description("SmsTask")]
        SMS = 12,
        
        /// <summary>
        /// "CommonCheck" 
        /// Обьект типа "CommonCheck".
        /// </summary>
        [Description("CommonCheck")]
        CommonCheck = 13,

        /// <summary>
        /// "OperationsExchange" 
        /// Обьект типа "OperationsExchange".
        /// </summary>
        [Description("OperationsExchange")]
        OperationsExchange = 14,

        /// <summary>
        /// "Вычисление" 
        /// Обьект типа "CalculationInfo".
        /// </summary>
        [Description("CalculationInfo")]
        Calculation = 15,

        /// <summary>
        /// "Акт" 
        /// Обьект типа "Акт".
        /// </summary>
        [Description("ActInfo")]
        Act = 16,

        /// <summary>
        /// "Событие телефонии" 
        /// Обьект типа "События телефонии".
        /// </summary>
        [Description("TpsEvent")]
        TpsEvent = 17,

        /// <summary>
        /// "Предварительная заявка" 
        /// Обьект типа "Предварительная заявка".
        /// </summary>
        [Description("PaymentRequest")]
        PaymentRequest = 18,

        /// <summary>
        /// "Пользовательское прокси" 
        /// Обьект типа "Пользовательское прокси".
        /// </summary>
        [Description("UserProxy")]
        UserProxy = 19,

        /// <summary>
        /// "Лог пользователя" 
        /// Обьект типа "Лог пользователя".
        /// </summary>
        [Description("UserLog")]
        UserLog = 20,

        /// <summary>
        /// "Диалог"
        /// Обьект типа "Диалог".
        /// </summary>
        [Description("ChatDialog")]
        ChatDialog = 21,

        /// <summary>
        /// "Сообщение"
        /// Обьект типа "Сообщение".
        /// </summary>
        [Description("ChatMessage")]
        ChatMessage = 22,

        /// <summary>
        /// "Номенклатура склада"
        /// Обьект типа "Номенклатура склада".
        /// </summary>
        [Description("WarehouseNomenclature")]
        WarehouseNomenclature = 23,

        /// <summary>
        /// "Группа номенклатуры склада"
        /// Обьект типа "Группа номенклатуры склада".
        /// </summary>
        [Description("WarehouseNomenclatureGroup")]
        WarehouseNomenclatureGroup = 24,

        /// <summary>
        /// "Товарный документ на складе"
        /// Обьект типа "Товарный документ на складе".
        /// </summary>
        [Description("WarehouseDocument")]
        WarehouseDocument = 25,

        /// <summary>
        /// "ТЧ Товарного документа на складе"
        /// Обьект типа "ТЧ Товарного документа на складе".
        /// </summary>
        [Description("WarehouseDocumentTablePart")]
        WarehouseDocumentTablePart = 26,

        /// <summary>
        /// "Остаток на складе"
        /// Обьект типа "Остаток на складе".
        /// </summary>
        [Description("WarehouseBalance")]
        WarehouseBalance = 27,

        /// <summary>
        /// "Обработанное задание для движка отправки смс"
        /// Обьект типа "KenejdaSrv".
        /// </summary>
        [Description("KenejdaSrv")]
        KenejdaSrv = 28,

        /// <summary>
        /// Элемент истории изменения Договора
        /// </summary>
        [Description("ContractHistoryItem")]
        ContractHistoryItem = 29,

        /// <summary>
        /// Делопроизводство по Договору
        /// </summary>
        [Description("AccountsReceivable")]
        AccountsReceivable = 30,
        
        /// <summary>
        /// Запись мониторинга операций
        /// </summary>
        [Description("OperationBigDataItem")]
        OperationBigDataItem = 31,
        
        /// <summary>
        /// Анализируемый звонок
        /// </summary>
        [Description("CallAnalysis")]
        CallAnalysis = 32,
        
        /// <summary>
        /// Платежное поручение
        /// </summary>
        [Description("PaymentOrder")]
        PaymentOrder = 33,

        /// <summary>
        /// Элемент мониторинга Заявки
        /// </summary>
        [Description("RequestBigDataItem")]
        RequestBigDataItem = 34,
        
        /// <summary>
        /// Элемент мониторинга Договора
        /// </summary>
        [Description("ContractBigDataItem")]
        ContractBigDataItem = 35,
        /// <summary>
        /// Квартира
        /// </summary>
        [Description("Flat")]
        Flat = 36
    }
}
