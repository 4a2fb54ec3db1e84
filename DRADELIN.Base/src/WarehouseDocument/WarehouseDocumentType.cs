namespace DRADELIN.Base.WarehouseDocument
{
    /// <summary>
    ///     Тип документа со склада
    /// </summary>
    public enum WarehouseDocumentType : long
    {
        // Ничего не выбрано
        None = 0,

        // Отгрузка со склада(ТН)
        Admission = 1,

        // Перемещение(МВ)
        Moving = 2,

        // Списание со склада(СН)
        Writeoff = 3,

        // Продажа(РН)
        Selling = 4
    }
}
