namespace DRADELIN.Common.Smses
{
    /// <summary>Авторассылка смс-сообщений</summary>
    public class SmsesAutoProcessor : DRADELIN.Base.Smses.Tasks.SmsesAutoProcessor
    {
        /// <summary>Создает экземпляр класса</summary>
        public SmsesAutoProcessor() : base()
        { }
    }
}
