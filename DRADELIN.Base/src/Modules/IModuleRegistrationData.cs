using DRADELIN.Base.Common.BaseObjects;

namespace DRADELIN.Base.Modules
{
    /// <summary>
    /// Registration data for one module.
    /// </summary>
    public interface IModuleRegistrationData
    {
        /// <summary>Данные о модуле скрыты</summary>
        bool IsInvisible { get; set; }
        /// <summary>Класс данных расширяет один из заранее известных минимальных модулей в базе: по ним задается столбец для данных расширяющих мадулей</summary>
        bool UseAsBaseTypeModule { get; set; }
        /// <summary>Тип объекта миниального модуля к которым относится данный модуль</summary>
        BaseObjectTypes BaseObjectType { get; set; }
        /// <summary>Регистрация модуля в статических полях</summary>
        void Register();
    }
}
