namespace DRADELIN.Base.Common.BaseObjects.Contracts
{
    /// <summary>
    /// Обрабатывает пользовательские коды
    /// </summary>
    public interface ICustomCodesHolder
    {
        /// <summary>
        /// Two free user-defined codes.
        /// </summary>
        string CustomCode1 { get;  set; }
        string CustomCode2 { get; set; }
    }
}
