namespace DRADELIN.Base.Contracts
{
    /// <summary>
    /// Виды номера договора (значение настройки dogNumberType, Dogovors.Config.DogNumberType)
    /// </summary>
    public static class DogovorNumberTypes
    {
        /// <summary>
        /// числовой индекс
        /// </summary>
        public const string TYPE_0_NUM = "0";

        /// <summary>
        /// дата и числовой суффикс
        /// </summary>
        public const string TYPE_1_SYMBOL = "1";

        /// <summary>
        /// дата и буквенный суффикс
        /// </summary>
        public const string TYPE_2_SYMBOL_STR = "2";

        /// <summary>
        /// VIN
        /// </summary>
        public const string TYPE_3_VIN = "3";
    }

    /// <summary>
    /// Показ префикса в номере договора (значение настройки viewIndexInDogNumber, Dogovors.Config.ViewPrefixInDogNumber)
    /// </summary>
    public static class DogovorNumberPrefixViewTypes
    {
        /// <summary>
        /// префикс пакета документов перед номером
        /// </summary>
        public const string PREFIX_VIEW_1_DOGNUMBER = "1";
    }

    /// <summary>
    /// Сквозная нумерация договоров (значение настройки indexType, Dogovors.Config.IndexType)
    /// </summary>
    public static class IndexTypeNames
    {
        /// <summary>
        /// по всем договорам
        /// </summary>
        public const string INDEX_TYPE_0_ALL_DOG = "0";

        /// <summary>
        /// салонные семейства отдельно от остальных
        /// </summary>
        public const string INDEX_TYPE_1_ONLY_ONE_FAMILY = "1";

        /// <summary>
        /// по одному семейству
        /// </summary>
        public const string INDEX_TYPE_2_ONLY_ONE_FAMILY = "2";

        /// <summary>
        /// по пакету документов
        /// </summary>
        public const string INDEX_TYPE_3_BY_DOGPACK = "3";
    }
}
