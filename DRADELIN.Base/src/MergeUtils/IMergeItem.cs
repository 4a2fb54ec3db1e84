namespace DRADELIN.Base.MergeUtils
{
    /// <summary>
    /// One row of a merge, carrying the source and target values and a selection flag.
    /// </summary>
    public interface IMergeItem
    {
        /// <summary>Только для чтения</summary>
        bool Readonly { get; set; }
        
        /// <summary>Значение данного пункта объенинения</summary>
        bool Checked { get; set; }
        
        /// <summary>Объекта из источника не существует</summary>
        bool NotExistsSource { get; set; }

        /// <summary>Объекта из приёмника не существует </summary>
        bool NotExistsTarget { get; set; }

        /// <summary>Наименование пункта объединения</summary>
        string Name { get; set; }

        /// <summary>Значение данного пункта объенинения из источника</summary>
        object Source { get; set; }

        /// <summary>Значение данного пункта объенинения из приёмника</summary>
        object Target { get; set; }

        /// <summary>
        /// Converts the row into a transport object.
        /// </summary>
        MergeItemDto ToDto();
    }
}
