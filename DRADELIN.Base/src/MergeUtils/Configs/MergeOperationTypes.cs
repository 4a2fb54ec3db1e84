namespace DRADELIN.Base.MergeUtils.Configs
{
    /// <summary>Типы операций Объединения в конфигурации</summary>
    public enum MergeOperationTypes 
    {
        /// <summary>Не меняется</summary>
        Auto = 0,
        /// <summary>Рекомендуем</summary>
        Recomended = 50000, 
        /// <summary>Вручную</summary>
        Manual = (int)Recomended * 2
    }
}
