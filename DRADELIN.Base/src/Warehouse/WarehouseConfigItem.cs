namespace DRADELIN.Base.Warehouse
{
    using Tortalor.Aquilon2.Core;
    using Common.CoreLink;

    /// <summary>
    /// Экземпляр конфигурации склада
    /// </summary>
    public class WarehouseConfigItem : CoreValues
    {
        #region Init
        /// <summary>
        /// Инициализирует экземпляр класса
        /// </summary>
        /// <param name="item">Экземпляр <see cref="Item"/></param>
        public WarehouseConfigItem(Item item)
            : base(item)
        {
        }
        #endregion

        #region Свойства

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            // Reads the alias column directly. A missing alias throws instead of giving null.
            get { return _item.AliasProperties["strValue0"].StringValue; }
            // Null is stored as an empty string, so reading back never gives null for a set value.
            // Address and Description follow the same rule.
            set { _item.AliasProperties["strValue0"].StringValue = value == null ? string.Empty : value; }
        }

        /// <summary>
        /// Gets or sets the is virtual.
        /// </summary>
        /// <value>
        /// The is virtual.
        /// </value>
        public bool IsVirtualType
        {
            get { return GetBoolPropertyValue("boolValue0"); }
            set { SetProperty("boolValue0", value); }
        }

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>
        /// The address.
        /// </value>
        public string Address
        {
            get { return _item.AliasProperties["strValue1"].StringValue; }
            set { _item.AliasProperties["strValue1"].StringValue = value == null ? string.Empty : value; }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description
        {
            get { return _item.AliasProperties["strValue2"].StringValue; }
            set { _item.AliasProperties["strValue2"].StringValue = value == null ? string.Empty : value; }
        }

        /// <summary>
        /// зачение, разрешающее(true)/запрещающее(false) использовать склад для документов приемки (перемещения).
        /// </summary>
        public bool IsAdmissionNomenclatureAccept
        {
            get { return GetBoolPropertyValue("boolValue1"); }
            set { SetProperty("boolValue1", value); }
        }

        /// <summary>
        /// Склад по умолчанию для документов типа перемещение (конечный склад).
        /// Если значение True, то склад будет автоматически устанавливаться на склад документа типа перемещение, при выборе исходного склада.
        /// </summary>
        public bool IsMoveByDefault
        {
            get { return GetBoolPropertyValue("boolValue2"); }
            set { SetProperty("boolValue2", value); }
        }

        /// <summary>
        /// Есть ли использование склада (не используется, используется)
        /// </summary>
        public bool IsNotUse
        {
            get { return GetBoolPropertyValue("boolValue3"); }
            set { SetProperty("boolValue3", value); }
        }

        #endregion

        #region Методы расширения

        /// <summary>
        /// Формирует строковое представление конфигурации склада
        /// </summary>
        /// <returns>Строковое представление склада</returns>
        public override string ToString()
        {
            // Used as the display text, so it shows the name or an empty string.
            return Name;
        }

        #endregion
    }
}
