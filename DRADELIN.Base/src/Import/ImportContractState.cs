namespace DRADELIN.Base.Import
{
    public enum ImportContractState
    {
        /// <summary> Только загружен </summary>
        Load = 0,

        /// <summary> Успешно распознан </summary>
        Success = 1,

        /// <summary>
        /// NotFound and Error come after Success; the value 2 means no match was found.
        /// </summary>
        NotFound = 2,

        Error = 3
    }
}
