using System;
using Newtonsoft.Json;

namespace DRADELIN.Services.Ascort
{
    /// <summary>
    /// Заложенное имущество
    /// </summary>
    public class LoanerPawnObject
    {
        /// <summary>
        /// Код предмета залога
        /// </summary>
        public string ID { get; set; } = "";

        /// <summary>
        /// Наименование предмета залога
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// Тип предмета залога
        /// </summary>
        public string PawnObjectType { get; set; } = "";

        /// <summary>
        /// Код контрагента
        /// </summary>
        public string Client { get; set; } = "";

        /// <summary>
        /// Краткая информация имущества
        /// </summary>
        [JsonIgnore]
        public LoanerPawnObjectSImpleInfo SimpleInfo { get; set; } = new LoanerPawnObjectSImpleInfo();
    }

    /// <summary>
    /// Краткое описание заложенного имущества (для договора)
    /// </summary>
    public class LoanerPawnObjectSImpleInfo
    {
        /// <summary>
        /// Код предмета залога
        /// </summary>
        public string ID { get; set; } = "";

        /// <summary>
        /// Оценочная-залоговая стоимость
        /// </summary>
        public Double Amount { get; set; }
    }

    /// <summary>
    /// Командный объект сообщения "LoanerPawnObject"
    /// </summary>
    public class LoanerPawnObjectMsg : BasicMsg<LoanerPawnObject>
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public LoanerPawnObjectMsg() => MsgType = nameof(LoanerPawnObject);

        /// <summary>
        /// Формат сообщения для записи в csv
        /// </summary>
        /// <returns>Формат сообщения для записи в csv</returns>
        public override string ToCsvFormat()
        {
            // MsgType is "LoanerPawnObject" through nameof. SimpleInfo is not printed here and
            // carries JsonIgnore, so JSON output leaves it out as well.
            var res = MsgType + ";";
            if (MsgData != null)
            {
                res += "ID: " + MsgData.ID + ";";
                res += "Name: " + MsgData.Name + ";";
                res += "PawnObjectType: " + MsgData.PawnObjectType + ";";
                res += "Client: " + MsgData.Client + ";";
            }
            return res;
        }
    }
}
