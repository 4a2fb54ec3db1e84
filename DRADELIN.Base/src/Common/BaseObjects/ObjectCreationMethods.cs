namespace DRADELIN.Base.Common.BaseObjects
{
    /// <summary>
    /// Способы создания объекта
    /// </summary>
    public enum ObjectCreationMethods
    {
        /// <summary>
        /// Неизвестно
        /// </summary>
        Unknown = 0,
        
        /// <summary>
        /// Создано вручную
        /// </summary>
        Manual = 1,
        
        /// <summary>
        /// Создано из АПИ
        /// </summary>
        FromApi = 2,
        
        /// <summary>
        /// Создано по звонку авто
        /// </summary>
        FromCallAuto = 3,
        
        /// <summary>
        /// Созадно по звонку вручную
        /// </summary>
        FromCallManual = 4,
        
        /// <summary>
        /// Создано из счёта партнёра
        /// </summary>
        FromPartherAccount = 5,
        
        /// <summary>
        /// Создано из счёта клиента
        /// </summary>
        ClientAccount = 6,
        
        /// <summary>
        /// Создано в диалоге
        /// </summary>
        FromDialogs = 7,
        
        /// <summary>
        /// Создано через сервис
        /// </summary>
        FromService = 8
        
    }
}
